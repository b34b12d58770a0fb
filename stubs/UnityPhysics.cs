// Stand-in for the Unity engine's physics: Rigidbody, Collider (a sphere of the radius the scene
// sets), PhysicsMaterial, Physics.OverlapSphere and OnCollisionEnter. The step moves bodies by
// their velocity and gravity; it does not resolve contacts.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Any collider counts as a sphere of its radius around its transform's position in this stub,
    /// while Unity's OverlapSphere tests each collider's real shape.
    /// </summary>
    public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic, ContinuousSpeculative }
    public enum PhysicsMaterialCombine { Average, Minimum, Multiply, Maximum }

    public class PhysicsMaterial
    {
        public float bounciness, dynamicFriction, staticFriction;
        public PhysicsMaterialCombine bounceCombine, frictionCombine;
    }

    public class Collider : Behaviour
    {
        public PhysicsMaterial material;
        public float radius = 0.5f;
    }

    public class Rigidbody : Component
    {
        public Vector3 linearVelocity;
        public bool useGravity = true;
        public bool isKinematic;
        public CollisionDetectionMode collisionDetectionMode;
    }

    public class Collision
    {
        public GameObject gameObject { get; internal set; }
    }

    public static class Physics
    {
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        static Collider[] Colliders() => Engine.objects.Where(g => g.activeInHierarchy)
            .SelectMany(g => g.components.OfType<Collider>()).Where(c => c.enabled).ToArray();

        public static Collider[] OverlapSphere(Vector3 position, float radius) =>
            Colliders().Where(c => Vector3.Distance(c.transform.position, position) <= radius + c.radius).ToArray();

        static bool Moving(Collider c)
        {
            Rigidbody rb = c.GetComponent<Rigidbody>();
            return rb != null && !rb.isKinematic && rb.linearVelocity != Vector3.zero;
        }

        internal static void Step()
        {
            foreach (Rigidbody rb in Engine.objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<Rigidbody>()).ToArray())
            {
                if (rb.isKinematic) continue;
                if (rb.useGravity) rb.linearVelocity += new Vector3(0, -9.81f, 0) * Engine.dt;
                rb.transform.position += rb.linearVelocity * Engine.dt;
            }
            Collider[] all = Colliders();
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < all.Length; i++)
                for (int j = i + 1; j < all.Length; j++)
                {
                    Collider a = all[i], b = all[j];
                    if (a.gameObject == b.gameObject || Vector3.Distance(a.transform.position, b.transform.position) > a.radius + b.radius) continue;
                    now.Add((a, b));
                    // Contacts fire only for a pair that was apart in the last step and has a
                    // non-kinematic body with nonzero velocity, while Unity needs only a
                    // non-kinematic body on one side, moving or not.
                    if (touching.Contains((a, b)) || !(Moving(a) || Moving(b))) continue;
                    Hit(a.gameObject, b.gameObject);
                    Hit(b.gameObject, a.gameObject);
                }
            touching = now;
        }

        // Reaches every script on the object, disabled ones too, as in the engine.
        static void Hit(GameObject target, GameObject other)
        {
            foreach (MonoBehaviour m in target.components.OfType<MonoBehaviour>().ToArray())
                if (!m.destroyed) Engine.Send(m, "OnCollisionEnter", new Collision { gameObject = other });
        }
    }
}
