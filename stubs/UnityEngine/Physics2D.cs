// Stand-in for UnityEngine's Physics2D queries, RaycastHit2D and CollisionFlags: real overlap tests
// and swept casts against the enabled colliders of active objects (triggers included).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity's RaycastHit2D, this struct has no conversion to bool, so a miss has to be
    /// tested as collider == null.
    /// </summary>
    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public float distance { get; internal set; }
        public Vector2 point { get; internal set; }
        public Vector2 normal { get; internal set; }
        public Vector2 centroid { get; internal set; }
    }

    public enum CollisionFlags
    {
        None = 0,
        Sides = 1,
        Above = 2,
        Below = 4,
        CollidedSides = 1
    }

    public static class Physics2D
    {
        const int DefaultRaycastLayers = ~(1 << 2);
        static readonly bool[,] ignored = new bool[32, 32];

        /// <summary>
        /// The value is fixed at Unity's default and has no setter, whereas Unity's
        /// Physics2D.gravity can be set.
        /// </summary>
        public static Vector2 gravity { get { return new Vector2(0f, -9.81f); } }

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            ignored[layer1, layer2] = ignore;
            ignored[layer2, layer1] = ignore;
        }

        public static bool GetIgnoreLayerCollision(int layer1, int layer2)
        {
            return ignored[layer1, layer2];
        }

        // Host part: resets the layer collision matrix (between tests).
        internal static void Clear()
        {
            Array.Clear(ignored);
        }

        public static bool IsTouching(Collider2D collider1, Collider2D collider2)
        {
            if (!Live(collider1) || !Live(collider2))
                return false;
            // The colliders are tested for overlap at the moment of the call, ignoring the layer
            // collision matrix, whereas Unity answers from the contacts of the last physics step.
            return Overlaps(collider2, collider1.WorldCenter, collider1.WorldHalf, collider1.WorldRadius);
        }

        // Host part of Rigidbody2D's motion: how far, up to distance, the solid colliders own can move
        // along direction before coming within gap of another object's solid collider.
        internal static float Sweep(Collider2D[] own, Vector2 direction, float distance, float gap)
        {
            foreach (Collider2D a in own)
            {
                if (a.isTrigger || !Live(a))
                    continue;
                foreach (RaycastHit2D hit in Cast(a.WorldCenter, a.WorldHalf, a.WorldRadius, direction, distance + gap, -1))
                {
                    if (!hit.collider.isTrigger && hit.collider.gameObject != a.gameObject && !GetIgnoreLayerCollision(a.gameObject.layer, hit.collider.gameObject.layer))
                    {
                        distance = Math.Max(0f, Math.Min(distance, hit.distance - gap));
                        break;
                    }
                }
            }
            return distance;
        }

        // Host part of Rigidbody2D's contact messages: where solid collider a comes within 0.01 (the
        // contact offset) of solid collider b (layers not ignored); the normal points from b to a,
        // the point lies on b.
        internal static bool Contact(Collider2D a, Collider2D b, out ContactPoint2D contact)
        {
            contact = new ContactPoint2D();
            if (!Live(a) || !Live(b) || a.isTrigger || b.isTrigger || !Overlaps(b, a.WorldCenter, a.WorldHalf, a.WorldRadius + 0.01f) || GetIgnoreLayerCollision(a.gameObject.layer, b.gameObject.layer))
                return false;
            Vector2 c = a.WorldCenter, k = b.WorldCenter, h = a.WorldHalf + b.WorldHalf, bh = b.WorldHalf;
            Vector2 n = c - new Vector2(Mathf.Clamp(c.x, k.x - h.x, k.x + h.x), Mathf.Clamp(c.y, k.y - h.y, k.y + h.y));
            if (n.sqrMagnitude == 0f)
                n = h.x - Math.Abs(c.x - k.x) < h.y - Math.Abs(c.y - k.y) ? new Vector2(Mathf.Sign(c.x - k.x), 0f) : new Vector2(0f, Mathf.Sign(c.y - k.y));
            contact.normal = n.normalized;
            contact.point = new Vector2(Mathf.Clamp(c.x, k.x - bh.x, k.x + bh.x), Mathf.Clamp(c.y, k.y - bh.y, k.y + bh.y)) + contact.normal * b.WorldRadius;
            contact.otherCollider = a;
            return true;
        }

        public static Collider2D[] OverlapPointAll(Vector2 point)
        {
            return OverlapAll(point, new Vector2(0f, 0f), 0f);
        }

        public static Collider2D[] OverlapAreaAll(Vector2 pointA, Vector2 pointB)
        {
            return OverlapAll((pointA + pointB) / 2f, new Vector2(Math.Abs(pointA.x - pointB.x) / 2f, Math.Abs(pointA.y - pointB.y) / 2f), 0f);
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius)
        {
            return OverlapAll(point, new Vector2(0f, 0f), radius);
        }

        public static RaycastHit2D[] LinecastAll(Vector2 start, Vector2 end, int layerMask)
        {
            Vector2 d = end - start;
            return Cast(start, new Vector2(0f, 0f), 0f, d, d.magnitude, layerMask);
        }

        public static RaycastHit2D BoxCast(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance, int layerMask)
        {
            RaycastHit2D[] hits = BoxCastAll(origin, size, angle, direction, distance, layerMask);
            return hits.Length > 0 ? hits[0] : new RaycastHit2D();
        }

        // angle is ignored: boxes stay axis-aligned.
        public static RaycastHit2D[] BoxCastAll(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance, int layerMask)
        {
            return Cast(origin, new Vector2(Math.Abs(size.x) / 2f, Math.Abs(size.y) / 2f), 0f, direction, distance, layerMask);
        }

        public static RaycastHit2D[] CircleCastAll(Vector2 origin, float radius, Vector2 direction, float distance, int layerMask)
        {
            return Cast(origin, new Vector2(0f, 0f), radius, direction, distance, layerMask);
        }

        static bool Live(Collider2D c)
        {
            return c != null && c.isActiveAndEnabled;
        }

        static List<Collider2D> Colliders(int layerMask)
        {
            List<Collider2D> list = new List<Collider2D>();
            foreach (Collider2D c in Object.FindObjectsOfType<Collider2D>())
                if (Live(c) && (layerMask & (1 << c.gameObject.layer)) != 0)
                    list.Add(c);
            return list;
        }

        // Distance from p to the box (c, h); 0 inside it.
        static float DistToBox(Vector2 p, Vector2 c, Vector2 h)
        {
            float qx = Math.Max(Math.Abs(p.x - c.x) - h.x, 0f);
            float qy = Math.Max(Math.Abs(p.y - c.y) - h.y, 0f);
            return (float)Math.Sqrt(qx * qx + qy * qy);
        }

        // Does collider c overlap or touch the rounded box (center, half, radius)?
        static bool Overlaps(Collider2D c, Vector2 center, Vector2 half, float radius)
        {
            return DistToBox(center, c.WorldCenter, half + c.WorldHalf) <= radius + c.WorldRadius;
        }

        static Collider2D[] OverlapAll(Vector2 center, Vector2 half, float radius)
        {
            List<Collider2D> result = new List<Collider2D>();
            foreach (Collider2D c in Colliders(DefaultRaycastLayers))
                if (Overlaps(c, center, half, radius))
                    result.Add(c);
            return result.ToArray();
        }

        // Sweeps the rounded box (origin, half, radius) along direction: each collider is hit where
        // the shape enters it, i.e. where the ray from origin enters the Minkowski sum
        // (rounded box around the collider's centre). Colliders overlapped at the start are skipped.
        static RaycastHit2D[] Cast(Vector2 origin, Vector2 half, float radius, Vector2 direction, float distance, int layerMask)
        {
            List<RaycastHit2D> hits = new List<RaycastHit2D>();
            float len = direction.magnitude;
            if (len == 0f)
                return hits.ToArray();
            Vector2 d = direction / len;
            foreach (Collider2D c in Colliders(layerMask))
            {
                Vector2 k = c.WorldCenter;
                Vector2 ch = c.WorldHalf;
                Vector2 H = half + ch;
                float R = radius + c.WorldRadius;
                float qx = Math.Abs(origin.x - k.x) - H.x, qy = Math.Abs(origin.y - k.y) - H.y;
                float sd = (float)Math.Sqrt(Math.Max(qx, 0f) * Math.Max(qx, 0f) + Math.Max(qy, 0f) * Math.Max(qy, 0f)) + Math.Min(Math.Max(qx, qy), 0f);
                // Unity, which by default lets queries start inside colliders, instead reports
                // such a collider as a hit at distance 0.
                if (sd < R)
                    continue;

                float t = float.PositiveInfinity;
                Vector2 n = new Vector2(0f, 0f);
                if (R == 0f)
                {
                    RaySlab(origin, d, k, H, ref t, ref n);
                }
                else
                {
                    RaySlab(origin, d, k, new Vector2(H.x + R, H.y), ref t, ref n);
                    RaySlab(origin, d, k, new Vector2(H.x, H.y + R), ref t, ref n);
                    for (int i = 0; i < 4; i++)
                        RayCircle(origin, d, k + new Vector2(i % 2 == 0 ? H.x : -H.x, i < 2 ? H.y : -H.y), R, ref t, ref n);
                }
                if (t > distance)
                    continue;

                Vector2 centroid = origin + d * t;
                Vector2 point;
                if (ch.x == 0f && ch.y == 0f)
                    point = k + n * c.WorldRadius;
                else if (half.x == 0f && half.y == 0f)
                    point = centroid - n * radius;
                else if (n.x != 0f)
                    point = new Vector2(centroid.x - n.x * half.x, Mid(centroid.y, half.y, k.y, ch.y));
                else
                    point = new Vector2(Mid(centroid.x, half.x, k.x, ch.x), centroid.y - n.y * half.y);

                RaycastHit2D hit = new RaycastHit2D();
                hit.collider = c;
                hit.distance = t;
                hit.point = point;
                hit.normal = n;
                hit.centroid = centroid;
                hits.Add(hit);
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }

        // Middle of the overlap of the intervals [a - ha, a + ha] and [b - hb, b + hb].
        static float Mid(float a, float ha, float b, float hb)
        {
            return (Math.Max(a - ha, b - hb) + Math.Min(a + ha, b + hb)) / 2f;
        }

        // Where the ray enters the interior of the box (c, h), if earlier than t.
        static void RaySlab(Vector2 o, Vector2 d, Vector2 c, Vector2 h, ref float t, ref Vector2 n)
        {
            float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
            Vector2 normal = new Vector2(0f, 0f);
            for (int axis = 0; axis < 2; axis++)
            {
                float oa = axis == 0 ? o.x : o.y, da = axis == 0 ? d.x : d.y;
                float lo = (axis == 0 ? c.x - h.x : c.y - h.y), hi = (axis == 0 ? c.x + h.x : c.y + h.y);
                if (da == 0f)
                {
                    if (!(oa > lo && oa < hi))
                        return;
                    continue;
                }
                float t1 = (lo - oa) / da, t2 = (hi - oa) / da;
                float near = Math.Min(t1, t2), far = Math.Max(t1, t2);
                if (near > enter)
                {
                    enter = near;
                    normal = axis == 0 ? new Vector2(-Math.Sign(da), 0f) : new Vector2(0f, -Math.Sign(da));
                }
                exit = Math.Min(exit, far);
            }
            if (enter >= 0f && enter < exit && enter < t)
            {
                t = enter;
                n = normal;
            }
        }

        // Where the ray enters the circle (k, r), if earlier than t.
        static void RayCircle(Vector2 o, Vector2 d, Vector2 k, float r, ref float t, ref Vector2 n)
        {
            Vector2 m = o - k;
            float b = m.x * d.x + m.y * d.y;
            float disc = b * b - (m.x * m.x + m.y * m.y - r * r);
            if (disc <= 0f)
                return;
            float enter = -b - (float)Math.Sqrt(disc);
            if (enter >= 0f && enter < t)
            {
                t = enter;
                n = (o + d * enter - k) / r;
            }
        }
    }
}
