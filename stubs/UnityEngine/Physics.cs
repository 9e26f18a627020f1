// Stand-in for the Unity engine's 2D physics: colliders that a point can hit (for taps on the
// map) and a body that forces move. There is no collision solver: where the game waits for a
// collision or trigger message, a test calls it.
using System.Linq;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        internal virtual bool OverlapPoint(Vector2 point) { return false; }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;

        internal override bool OverlapPoint(Vector2 point)
        {
            return Vector2.Distance(point, transform.position) <= radius * System.Math.Abs(transform.localScale.x);
        }
    }

    public class Collision2D
    {
        internal Collision2D(GameObject gameObject) { this.gameObject = gameObject; }

        public GameObject gameObject { get; private set; }
    }

    public class Rigidbody2D : Component
    {
        Vector2 velocity;

        public float mass { get; set; } = 1f;
        public float drag { get; set; }

        // Integrates the force over this frame and moves the body.
        public void AddForce(Vector2 force)
        {
            velocity += force * (Time.deltaTime / (mass > 0 ? mass : 1e-3f));
            velocity *= 1f / (1f + drag * Time.deltaTime);
            transform.position += (Vector3)(velocity * Time.deltaTime);
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Vector2 point { get; set; }
    }

    public static class Physics2D
    {
        // A ray from inside a collider hits it; of several, the one whose centre is nearest.
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction)
        {
            var hit = Engine.liveObjects.Where(go => go.activeInHierarchy)
                .SelectMany(go => go.components.OfType<Collider2D>())
                .Where(c => c.enabled && c.OverlapPoint(origin))
                .OrderBy(c => Vector2.Distance(origin, c.transform.position))
                .FirstOrDefault();
            return new RaycastHit2D { collider = hit, point = origin };
        }
    }
}
