// Stand-in for Unity Standard Assets' ImageEffectBase: a camera effect with a public shader and a
// material made from it on first use.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    [RequireComponent(typeof(Camera))]
    public class ImageEffectBase : MonoBehaviour
    {
        public Shader shader;
        Material m_Material;

        // Protected in Unity; public here so a test can read the values an effect set.
        public Material material
        {
            get
            {
                if (m_Material == null)
                {
                    m_Material = new Material(shader);
                    m_Material.hideFlags = HideFlags.DontSave;
                }
                return m_Material;
            }
        }
    }
}
