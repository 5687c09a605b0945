using UnityEngine;

namespace GalnoVo
{
    /// <summary>
    /// One instance per scene, reached through I. I finds the instance, or creates one on a new
    /// GameObject, the first time it is asked, so it can be used while other objects run Awake.
    /// A second instance destroys itself in Awake.
    /// </summary>
    public class LocalSingletonBehaviour<T> : MonoBehaviour where T : LocalSingletonBehaviour<T>
    {
        private static T instance;

        public static T I
        {
            get
            {
                if (instance == null)
                {
                    instance = FindObjectOfType<T>();
                    if (instance == null)
                    {
                        instance = new GameObject(typeof(T).Name).AddComponent<T>();
                    }
                }
                return instance;
            }
        }

        protected virtual void Awake()
        {
            if (instance != null && instance != this)
            {
                Destroy(this);
                return;
            }
            instance = (T)this;
            DoAwake();
        }

        private void OnDestroy()
        {
            if (instance == this)
            {
                instance = null;
                DoDestroy();
            }
        }

        public virtual void DoAwake()
        {
        }

        public virtual void DoDestroy()
        {
        }
    }
}
