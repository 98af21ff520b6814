// Stand-in for UnityEngine's Rigidbody2D (unless kinematic, moves its object by its velocity each
// fixed step, axis by axis, stopping short of solid colliders, then sends its object the contact
// messages; no other dynamics) and the Collision2D/ContactPoint2D types of those messages.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public bool isKinematic;
        public bool fixedAngle;

        HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();

        internal static void StepAll(float dt)
        {
            foreach (Rigidbody2D body in Object.FindObjectsOfType<Rigidbody2D>())
                if (!body.isKinematic)
                {
                    Collider2D[] own = body.GetComponents<Collider2D>();
                    foreach (Vector2 axis in new Vector2[] { Vector2.right, Vector2.up })
                    {
                        float d = Vector2.Dot(body.velocity * dt, axis);
                        if (d != 0f)
                            body.transform.position += (Vector3)(axis * Mathf.Sign(d) * Physics2D.Sweep(own, axis * Mathf.Sign(d), Mathf.Abs(d), 0.005f));
                    }
                    body.SendContacts();
                }
        }

        // Each pair (own collider, other object's collider) in contact sends OnCollisionEnter2D on its
        // first step, OnCollisionStay2D after, and OnCollisionExit2D once apart.
        void SendContacts()
        {
            HashSet<(Collider2D, Collider2D)> now = new HashSet<(Collider2D, Collider2D)>();
            foreach (Collider2D own in GetComponents<Collider2D>())
                foreach (Collider2D other in Object.FindObjectsOfType<Collider2D>())
                {
                    ContactPoint2D contact;
                    if (other.gameObject == gameObject || !Physics2D.Contact(own, other, out contact))
                        continue;
                    now.Add((own, other));
                    Collision2D collision = new Collision2D { collider = other, contacts = new ContactPoint2D[] { contact } };
                    gameObject.SendMessage(touching.Contains((own, other)) ? "OnCollisionStay2D" : "OnCollisionEnter2D", collision, SendMessageOptions.DontRequireReceiver);
                }
            foreach ((Collider2D, Collider2D) pair in touching)
                if (!now.Contains(pair))
                    gameObject.SendMessage("OnCollisionExit2D", new Collision2D { collider = pair.Item2, contacts = new ContactPoint2D[0] }, SendMessageOptions.DontRequireReceiver);
            touching = now;
        }
    }

    public class Collision2D
    {
        public Collider2D collider;
        public ContactPoint2D[] contacts;
    }

    public struct ContactPoint2D
    {
        public Vector2 point;
        public Vector2 normal;
        public Collider2D otherCollider;
    }
}
