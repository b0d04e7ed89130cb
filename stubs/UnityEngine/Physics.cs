// Stand-in for Unity's 2D physics: circle colliders, bodies moved by their velocity, overlap queries and trigger
// messages, with no collision response.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode2D { Force, Impulse }

    public struct ContactFilter2D { }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float mass = 1f;
        public bool isKinematic;
        public bool simulated = true;

        /// <summary>
        /// Kinematic bodies take the force here too, whereas Unity's kinematic Rigidbody2D ignores
        /// AddForce.
        /// </summary>
        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            velocity += force / mass * (mode == ForceMode2D.Impulse ? 1f : Time.fixedDeltaTime);
        }
    }

    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger;

        internal abstract float Radius { get; }
        internal Vector2 Center => transform.position;

        internal bool Active
        {
            get
            {
                Rigidbody2D body = GetComponent<Rigidbody2D>();
                return enabled && gameObject.activeInHierarchy && (body == null || body.simulated);
            }
        }

        internal bool Holds(Vector2 point) => Vector2.Distance(point, Center) <= Radius;
        internal bool Overlaps(Collider2D other) => Vector2.Distance(Center, other.Center) < Radius + other.Radius;

        /// <summary>
        /// The filter is ignored here; in Unity a ContactFilter2D can narrow the results by layer,
        /// depth and whether triggers count.
        /// </summary>
        public int OverlapCollider(ContactFilter2D filter, List<Collider2D> results)
        {
            results.Clear();
            if (Active) results.AddRange(Physics2D.Colliders().Where(c => c != this && Overlaps(c)));
            return results.Count;
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        internal override float Radius => radius;
    }

    public static class Physics2D
    {
        static HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();

        internal static void Reset() => touching = new HashSet<(Collider2D, Collider2D)>();

        internal static List<Collider2D> Colliders()
            => Object.FindObjectsOfType<Collider2D>().Where(c => c.Active).ToList();

        public static Collider2D OverlapPoint(Vector2 point)
            => Colliders().FirstOrDefault(c => c.Holds(point));

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = -1)
            => Colliders().Where(c => (layerMask & (1 << c.gameObject.layer)) != 0
                && Vector2.Distance(point, c.Center) <= radius + c.Radius).ToArray();

        /// <summary>Moves the simulated bodies, then sends OnTriggerEnter2D for the trigger pairs that begin to overlap.</summary>
        internal static void Step()
        {
            // Bodies move by velocity alone, with no gravity or drag, whereas Unity pulls dynamic
            // bodies down by default.
            foreach (Rigidbody2D body in Object.FindObjectsOfType<Rigidbody2D>().Where(b => b.simulated))
                body.transform.position += (Vector3)(body.velocity * Time.fixedDeltaTime);

            List<Collider2D> colliders = Colliders();
            var now = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < colliders.Count; i++)
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider2D a = colliders[i], b = colliders[j];
                    if ((a.isTrigger || b.isTrigger) && a.gameObject != b.gameObject && a.Overlaps(b)
                        && (a.GetComponent<Rigidbody2D>() != null || b.GetComponent<Rigidbody2D>() != null))
                        now.Add((a, b));
                }
            // Only enter messages are sent here; Unity also sends OnTriggerStay2D and
            // OnTriggerExit2D.
            foreach (var (a, b) in now.Where(p => !touching.Contains(p)).ToList())
            {
                Enter(a.gameObject, b);
                Enter(b.gameObject, a);
            }
            touching = now;
        }

        static void Enter(GameObject go, Collider2D other)
        {
            foreach (MonoBehaviour b in go.components.OfType<MonoBehaviour>().ToList())
                if (go.activeInHierarchy && b.isActiveAndEnabled) Engine.Send(b, "OnTriggerEnter2D", other);
        }
    }
}
