/* Stands in for Unity's 2D physics components as data holders: bodies, colliders, the spring joint
 * and the collision data a script receives. No physics runs; the host builds a Collision2D and
 * sends OnCollisionEnter2D itself. An impulse changes a dynamic body's velocity at once. */
namespace UnityEngine
{
    public enum ForceMode2D { Force = 0, Impulse = 1 }
    public enum RigidbodyType2D { Dynamic = 0, Kinematic = 1, Static = 2 }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity { get; set; }
        public float angularVelocity { get; set; }
        public RigidbodyType2D bodyType { get; set; }
        public float mass { get; set; } = 1f;

        /// <summary>Impulse adds force / mass to velocity; a continuous force is not simulated.</summary>
        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            if (mode == ForceMode2D.Impulse && bodyType == RigidbodyType2D.Dynamic) velocity += force / mass;
        }
    }

    public class PhysicsMaterial2D : Object
    {
        public float bounciness { get; set; }
    }

    public class Collider2D : Behaviour
    {
        public Vector2 offset { get; set; }
        public bool isTrigger { get; set; }
        public PhysicsMaterial2D sharedMaterial { get; set; }
    }

    public class BoxCollider2D : Collider2D { }
    public class CircleCollider2D : Collider2D { }
    public class CapsuleCollider2D : Collider2D { }

    public abstract class Joint2D : Behaviour
    {
        public Rigidbody2D connectedBody { get; set; }
    }

    public abstract class AnchoredJoint2D : Joint2D
    {
        public Vector2 anchor { get; set; }
    }

    public class SpringJoint2D : AnchoredJoint2D
    {
        public bool autoConfigureDistance { get; set; } = true;
        public float distance { get; set; } = 1f;
    }

    public struct ContactPoint2D
    {
        public Vector2 point { get; set; }
        public Vector2 normal { get; set; }
    }

    /// <summary>What a collision message carries; built by the host: the other object and the
    /// contact points.</summary>
    public class Collision2D
    {
        public Collision2D() { }
        public Collision2D(GameObject gameObject, params ContactPoint2D[] contacts) { this.gameObject = gameObject; this.contacts = contacts; }
        public GameObject gameObject { get; set; }
        public Transform transform => gameObject != null ? gameObject.transform : null;
        public ContactPoint2D[] contacts { get; set; } = new ContactPoint2D[0];
    }
}
