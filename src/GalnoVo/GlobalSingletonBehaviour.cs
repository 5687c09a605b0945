using UnityEngine;

namespace GalnoVo
{
    /// <summary>
    /// Like LocalSingletonBehaviour, but the one instance outlives scene loads.
    /// </summary>
    public class GlobalSingletonBehaviour<T> : LocalSingletonBehaviour<T> where T : GlobalSingletonBehaviour<T>
    {
        protected override void Awake()
        {
            base.Awake();
            DontDestroyOnLoad(gameObject);
        }
    }
}
