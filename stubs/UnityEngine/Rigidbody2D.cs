// Stand-in for UnityEngine's Rigidbody2D (moves its object by its velocity each fixed step unless
// kinematic; no other dynamics) and the Collision2D/ContactPoint2D types of the contact messages,
// which the stand-in never sends.
namespace UnityEngine
{
    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public bool isKinematic;
        public bool fixedAngle;

        internal static void StepAll(float dt)
        {
            foreach (Rigidbody2D body in Object.FindObjectsOfType<Rigidbody2D>())
                if (!body.isKinematic)
                    body.transform.position += (Vector3)(body.velocity * dt);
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
