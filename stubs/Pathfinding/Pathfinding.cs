// Stand-in for the A* Pathfinding Project: no graph and no obstacles, the agent goes straight to its destination.
// On an object with a simulated Rigidbody2D it moves through the body's velocity, as an agent driving a body does.
// Stopped (canMove false), it takes back the velocity it gave the body, unless something else has set the body's
// velocity since (an impulse), which lasts.
using UnityEngine;

namespace Pathfinding
{
    public class AIPath : MonoBehaviour
    {
        public float maxSpeed = 1f;
        public bool canMove = true;
        public Vector3 destination = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);

        /// <summary>This frame's movement, per second.</summary>
        public Vector3 velocity { get; private set; }

        Vector2 given;

        void Update()
        {
            velocity = Vector3.zero;
            Rigidbody2D body = GetComponent<Rigidbody2D>();
            if (!canMove)
            {
                if (body != null && body.velocity == given) body.velocity = Vector2.zero;
                given = Vector2.zero;
                return;
            }
            if (float.IsInfinity(destination.x)) return;
            Vector3 toGo = destination - transform.position;
            float step = Mathf.Clamp(toGo.magnitude, 0f, maxSpeed * Time.deltaTime);
            velocity = toGo.normalized * (step / Time.deltaTime);
            if (body != null && body.simulated) body.velocity = given = velocity;
            else transform.position += toGo.normalized * step;
        }
    }

    public class AIDestinationSetter : MonoBehaviour
    {
        public Transform target;
        AIPath ai;

        void Awake()
        {
            ai = GetComponent<AIPath>();
        }

        void Update()
        {
            if (target != null && ai != null) ai.destination = target.position;
        }
    }
}
