// Stand-in for UnityEngine's Material and Shader: a material keeps the shader values set on it;
// nothing is compiled or drawn. Shader.Find hands out one shader object per name.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        Dictionary<string, object> values = new Dictionary<string, object>();

        public Material(Shader shader) { }

        public void SetFloat(string name, float value) { values[name] = value; }
        public void SetColor(string name, Color value) { values[name] = value; }
        public void SetVector(string name, Vector4 value) { values[name] = value; }
        public void SetTexture(string name, Texture value) { values[name] = value; }
        public float GetFloat(string name) { return MaterialPropertyBlock.Get<float>(values, name); }
        public Color GetColor(string name) { return MaterialPropertyBlock.Get<Color>(values, name); }
        public Vector4 GetVector(string name) { return MaterialPropertyBlock.Get<Vector4>(values, name); }
    }

    public class Shader : Object
    {
        static Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

        Shader() { }

        public static Shader Find(string name)
        {
            Shader shader;
            if (!shaders.TryGetValue(name, out shader) || shader == null)
            {
                shader = new Shader();
                shader.name = name;
                shaders[name] = shader;
            }
            return shader;
        }
    }
}
