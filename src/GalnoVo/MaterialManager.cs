using UnityEngine;

namespace GalnoVo
{
    /// <summary>
    /// The physics materials offered by the "Material" property. "None" comes first and stands for
    /// no material.
    /// </summary>
    public class MaterialManager : LocalSingletonBehaviour<MaterialManager>
    {
        public string[] MaterialNames = new string[] { "None", "Bouncy", "Ice", "Rubber", "Wood" };

        private readonly float[] friction = new float[] { 0f, 0.4f, 0.02f, 1f, 0.5f };
        private readonly float[] bounciness = new float[] { 0f, 0.9f, 0f, 0.5f, 0.1f };

        private PhysicsMaterial2D[] materials;

        /// <summary>
        /// Returns null for "None" and for names not in MaterialNames.
        /// </summary>
        public PhysicsMaterial2D GetMaterialByName(string materialName)
        {
            if (materials == null)
            {
                materials = new PhysicsMaterial2D[MaterialNames.Length];
                for (int i = 1; i < MaterialNames.Length; i++)
                {
                    materials[i] = new PhysicsMaterial2D();
                    materials[i].name = MaterialNames[i];
                    materials[i].friction = friction[i];
                    materials[i].bounciness = bounciness[i];
                }
            }

            for (int i = 1; i < MaterialNames.Length; i++)
            {
                if (MaterialNames[i] == materialName)
                {
                    return materials[i];
                }
            }
            return null;
        }
    }
}
