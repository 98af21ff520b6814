// Stand-in for UnityEngine's Collider2D, BoxCollider2D, CircleCollider2D (and the 3D Collider type):
// shapes in the world, axis-aligned boxes and round circles scaled by the transform; rotation ignored.
using System;

namespace UnityEngine
{
    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;

        // World shape as a rounded box: centre, half extents and corner radius
        // (a box has radius 0, a circle has half extents 0).
        internal Vector2 WorldCenter { get { return transform.TransformPoint(offset); } }
        internal abstract Vector2 WorldHalf { get; }
        internal abstract float WorldRadius { get; }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1f, 1f);

        internal override Vector2 WorldHalf
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return new Vector2(Math.Abs(size.x * s.x) / 2f, Math.Abs(size.y * s.y) / 2f);
            }
        }

        internal override float WorldRadius { get { return 0f; } }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        internal override Vector2 WorldHalf { get { return new Vector2(0f, 0f); } }

        internal override float WorldRadius
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return Math.Abs(radius) * Math.Max(Math.Abs(s.x), Math.Abs(s.y));
            }
        }
    }

    // The 3D collider: src only looks it up to remove it.
    public class Collider : Component
    {
    }
}
