// Stand-in for Unity's physics and navigation, plain: bodies move by their velocity each fixed step,
// box colliders are world-space boxes, queries skip triggers, and the walkable area is the plane y = 0.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum RigidbodyConstraints { FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezePosition = 14, FreezeRotation = 112 }

    public class Rigidbody : Component
    {
        public Vector3 velocity, angularVelocity;
        public float drag;
        public bool useGravity = true, isKinematic;
        public RigidbodyConstraints constraints;

        public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }
        public Vector3 position { get { return transform.position; } }

        /// <summary>
        /// Every body counts as mass 1 here; Unity's default ForceMode.Force divides the force by
        /// the body's mass.
        /// </summary>
        public void AddForce(Vector3 force) { velocity += force * Time.fixedDeltaTime; }
        public void MoveRotation(Quaternion rot) { rotation = rot; }
        public void Sleep() { velocity = angularVelocity = Vector3.zero; }

        internal void Step(float dt)
        {
            if (isKinematic) return;
            if (useGravity) velocity.y -= 9.81f * dt;
            velocity *= 1 / (1 + drag * dt);
            if ((constraints & RigidbodyConstraints.FreezePositionX) != 0) velocity.x = 0;
            if ((constraints & RigidbodyConstraints.FreezePositionY) != 0) velocity.y = 0;
            if ((constraints & RigidbodyConstraints.FreezePositionZ) != 0) velocity.z = 0;
            // Bodies pass through colliders and angularVelocity never turns them; Unity resolves
            // contacts and applies angular motion.
            transform.position += velocity * dt;
        }
    }

    public class Collider : Component
    {
        public bool enabled = true, isTrigger;
        public Rigidbody attachedRigidbody { get { return gameObject.GetComponentInParent<Rigidbody>(); } }
        internal bool active { get { return enabled && gameObject.live; } }
        internal virtual void Bounds(out Vector3 min, out Vector3 max) { min = max = transform.position; }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center, size = Vector3.one;

        /// <summary>
        /// The result is the world axis-aligned box around the rotated box, so a box turned 45
        /// degrees tests larger than it is; Unity tests the oriented box itself.
        /// </summary>
        internal override void Bounds(out Vector3 min, out Vector3 max)
        {
            var c = transform.TransformPoint(center);
            var half = Vector3.Scale(transform.lossyScale, size) / 2;
            var q = transform.rotation;
            Vector3 ax = q * new Vector3(half.x, 0, 0), ay = q * new Vector3(0, half.y, 0), az = q * new Vector3(0, 0, half.z);
            var ext = new Vector3(Mathf.Abs(ax.x) + Mathf.Abs(ay.x) + Mathf.Abs(az.x), Mathf.Abs(ax.y) + Mathf.Abs(ay.y) + Mathf.Abs(az.y), Mathf.Abs(ax.z) + Mathf.Abs(ay.z) + Mathf.Abs(az.z));
            min = c - ext;
            max = c + ext;
        }
    }

    public struct RaycastHit
    {
        public Collider collider;
        public Rigidbody rigidbody { get { return collider.attachedRigidbody; } }
    }

    public static class Physics
    {
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        static IEnumerable<Collider> Solid(int mask)
        {
            return Engine.colliders.Where(c => c.active && !c.isTrigger && (mask & (1 << c.gameObject.layer)) != 0).ToArray();
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = -1)
        {
            return Solid(layerMask).Where(c =>
            {
                Vector3 min, max;
                c.Bounds(out min, out max);
                var d = new Vector3(Mathf.Clamp(position.x, min.x, max.x), Mathf.Clamp(position.y, min.y, max.y), Mathf.Clamp(position.z, min.z, max.z)) - position;
                return d.sqrMagnitude <= radius * radius;
            }).ToArray();
        }

        // The nearest collider the segment crosses; a collider holding the start point is ignored.
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = -1)
        {
            hitInfo = new RaycastHit();
            float best = float.MaxValue;
            var dir = end - start;
            foreach (var c in Solid(layerMask))
            {
                Vector3 min, max;
                c.Bounds(out min, out max);
                float t0 = 0, t1 = 1;
                if (!Slab(start.x, dir.x, min.x, max.x, ref t0, ref t1) || !Slab(start.y, dir.y, min.y, max.y, ref t0, ref t1)
                    || !Slab(start.z, dir.z, min.z, max.z, ref t0, ref t1) || t0 <= 0 || t0 >= best) continue;
                best = t0;
                hitInfo = new RaycastHit { collider = c };
            }
            return hitInfo.collider != null;
        }

        static bool Slab(float s, float d, float min, float max, ref float t0, ref float t1)
        {
            if (Mathf.Abs(d) < 1e-6f) return s >= min && s <= max;
            float a = (min - s) / d, b = (max - s) / d;
            t0 = Mathf.Max(t0, Mathf.Min(a, b));
            t1 = Mathf.Min(t1, Mathf.Max(a, b));
            return t0 <= t1;
        }

        internal static void Step(float dt)
        {
            foreach (var b in Engine.bodies.ToArray()) if (b.gameObject.live) b.Step(dt);
            // Each collider's bounds, taken once a step.
            var all = Engine.colliders.Where(c => c.active).Select(c => { Vector3 min, max; c.Bounds(out min, out max); return (c, min, max); }).ToArray();
            var now = new HashSet<(Collider, Collider)>();
            foreach (var (t, a0, a1) in all.Where(x => x.c.isTrigger))
                foreach (var (o, b0, b1) in all.Where(x => !x.c.isTrigger && x.c.gameObject != t.gameObject))
                {
                    if (a0.x > b1.x || b0.x > a1.x || a0.y > b1.y || b0.y > a1.y || a0.z > b1.z || b0.z > a1.z) continue;
                    now.Add((t, o));
                    if (touching.Contains((t, o))) continue;
                    // Only OnTriggerEnter is sent, and neither side needs a Rigidbody; Unity also
                    // sends OnTriggerStay and OnTriggerExit and needs a Rigidbody on one of the
                    // two.
                    t.gameObject.SendMessage("OnTriggerEnter", o);
                    o.gameObject.SendMessage("OnTriggerEnter", t);
                }
            touching = now;
        }
    }

    public class NavMeshPath
    {
        public Vector3[] corners = new Vector3[0];
    }

    public struct NavMeshHit
    {
        public Vector3 position;
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = new Vector3(sourcePosition.x, 0, sourcePosition.z) };
            return Mathf.Abs(sourcePosition.y) <= maxDistance;
        }

        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            // The path is the straight segment between the two points, while Unity's path bends
            // around obstacles.
            path.corners = new[] { sourcePosition, targetPosition };
            return true;
        }
    }
}
