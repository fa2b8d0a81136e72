// A plain stand-in for the Unity engine, not the engine: box colliders, bodies that move by velocity
// and are stopped by walls, trigger messages and rays.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
    }

    /// <summary>A box of size centred on its object.</summary>
    public class Collider2D : Component
    {
        public Vector2 size = new Vector2(1, 1);
        public bool isTrigger;

        internal bool Overlaps(Collider2D other, Vector3 at)
        {
            Vector3 o = other.transform.position;
            return System.Math.Abs(at.x - o.x) * 2 < size.x + other.size.x && System.Math.Abs(at.y - o.y) * 2 < size.y + other.size.y;
        }

        /// <summary>How far along the ray the box starts: 0 when it holds the origin, MaxValue when missed.</summary>
        internal float RayEnter(Vector2 origin, Vector2 direction)
        {
            Vector3 c = transform.position;
            float enter = 0, exit = float.MaxValue;
            float[] o = { origin.x, origin.y }, d = { direction.x, direction.y }, lo = { c.x - size.x / 2, c.y - size.y / 2 }, hi = { c.x + size.x / 2, c.y + size.y / 2 };
            for (int i = 0; i < 2; i++)
            {
                if (d[i] == 0)
                {
                    if (o[i] < lo[i] || o[i] > hi[i]) return float.MaxValue;
                    continue;
                }
                float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
                enter = System.Math.Max(enter, System.Math.Min(t1, t2));
                exit = System.Math.Min(exit, System.Math.Max(t1, t2));
            }
            return enter <= exit ? enter : float.MaxValue;
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;

        public Transform transform { get { return collider is null ? null : collider.transform; } }
    }

    public static class Physics2D
    {
        static HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();

        /// <summary>The nearest collider along the ray within distance; layer 2 ("Ignore Raycast") is passed over.</summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance)
        {
            var hit = new RaycastHit2D();
            float nearest = float.MaxValue;
            foreach (Collider2D c in Object.FindObjectsOfType<Collider2D>())
            {
                float t = c.gameObject.layer == 2 ? float.MaxValue : c.RayEnter(origin, direction);
                if (t <= distance && t < nearest)
                {
                    nearest = t;
                    hit.collider = c;
                }
            }
            return hit;
        }

        /// <summary>
        /// Moves each body by velocity × dt, axis by axis: a body with a solid collider does not move
        /// on an axis into a solid collider that has no body (a wall). Then sends OnTriggerEnter2D to
        /// both sides of each trigger that starts to overlap another collider.
        /// </summary>
        internal static void Step(float dt)
        {
            Collider2D[] all = Object.FindObjectsOfType<Collider2D>();
            Collider2D[] walls = all.Where(c => !c.isTrigger && c.gameObject.GetComponent<Rigidbody2D>() == null).ToArray();
            foreach (Rigidbody2D body in Object.FindObjectsOfType<Rigidbody2D>())
            {
                Collider2D own = body.gameObject.GetComponent<Collider2D>();
                bool solid = own != null && !own.isTrigger;
                Vector3 p = body.transform.position;
                Vector3 step = new Vector3(p.x + body.velocity.x * dt, p.y, p.z);
                if (!solid || !walls.Any(w => own.Overlaps(w, step) && !own.Overlaps(w, p))) p = step;
                step = new Vector3(p.x, p.y + body.velocity.y * dt, p.z);
                if (!solid || !walls.Any(w => own.Overlaps(w, step) && !own.Overlaps(w, p))) p = step;
                body.transform.position = p;
            }

            var now = new HashSet<(Collider2D, Collider2D)>();
            foreach (Collider2D trigger in all.Where(c => c.isTrigger))
                foreach (Collider2D other in all)
                    if (other != trigger && trigger.Overlaps(other, trigger.transform.position) && now.Add((trigger, other)) && now.Add((other, trigger)) && !touching.Contains((trigger, other)))
                    {
                        Send(trigger, other);
                        Send(other, trigger);
                    }
            touching = now;
        }

        static void Send(Collider2D to, Collider2D other)
        {
            foreach (MonoBehaviour script in to.gameObject.components.OfType<MonoBehaviour>().ToArray())
                Host.Call(script, "OnTriggerEnter2D", other);
        }
    }
}
