// Stand-in for UnityEngine's Renderer, SpriteRenderer and MaterialPropertyBlock: sorting, materials,
// per-renderer shader values kept in a property block, and world bounds from the sprite's size.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        public string sortingLayerName { get; set; } = "Default";
        public int sortingOrder { get; set; }
        public Material sharedMaterial { get; set; }
        MaterialPropertyBlock properties = new MaterialPropertyBlock();

        public Material material
        {
            set { sharedMaterial = value; }
        }

        public virtual Bounds bounds
        {
            get { return new Bounds(transform.position, Vector3.zero); }
        }

        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            dest.values = new Dictionary<string, object>(properties.values);
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            this.properties.values = properties == null ? new Dictionary<string, object>() : new Dictionary<string, object>(properties.values);
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;

        public override Bounds bounds
        {
            get
            {
                if (sprite == null)
                {
                    return base.bounds;
                }
                Bounds local = sprite.bounds;
                Bounds world = new Bounds(transform.TransformPoint(local.min), Vector3.zero);
                for (int i = 1; i < 4; i++)
                {
                    Vector3 corner = local.center + Vector3.Scale(local.extents, new Vector3(i % 2 == 0 ? -1 : 1, i < 2 ? -1 : 1, 0));
                    world.Encapsulate(transform.TransformPoint(corner));
                }
                return world;
            }
        }
    }

    public class MaterialPropertyBlock
    {
        internal Dictionary<string, object> values = new Dictionary<string, object>();

        public void Clear() { values.Clear(); }
        public void SetFloat(string name, float value) { values[name] = value; }
        public void SetColor(string name, Color value) { values[name] = value; }
        public void SetVector(string name, Vector4 value) { values[name] = value; }
        public void SetTexture(string name, Texture value) { values[name] = value; }
        public float GetFloat(string name) { return Get<float>(values, name); }
        public Color GetColor(string name) { return Get<Color>(values, name); }
        public Vector4 GetVector(string name) { return Get<Vector4>(values, name); }
        public Texture GetTexture(string name) { return Get<Texture>(values, name); }

        internal static T Get<T>(Dictionary<string, object> values, string name)
        {
            object v;
            return values.TryGetValue(name, out v) && v is T ? (T)v : default(T);
        }
    }
}
