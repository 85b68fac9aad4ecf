// Stand-in for the DynamicLight2D asset's light: holds its material, draws nothing.
using UnityEngine;

namespace DynamicLight2D
{
    public class DynamicLight : MonoBehaviour
    {
        [SerializeField]
        Material lightMaterial;

        // Counts Rebuild calls (the stand-in draws nothing).
        public int RebuildCount;

        public Material LightMaterial
        {
            get { return lightMaterial ? lightMaterial : (lightMaterial = new Material(Shader.Find("Sprites/Default"))); }
            set { lightMaterial = value; }
        }

        public void Rebuild(bool forceRebuild)
        {
            RebuildCount++;
        }
    }
}
