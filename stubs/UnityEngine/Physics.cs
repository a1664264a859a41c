// Stand-in for Unity physics, kept plain: box, sphere and character-controller colliders in world
// space, raycasts and sphere checks against them, rigidbodies that fall under gravity and come to
// rest on a collider below (a box tips onto a face), and trigger enter/stay/exit messages.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction
    {
        UseGlobal,
        Ignore,
        Collide
    }

    [System.Flags]
    public enum CollisionFlags
    {
        None = 0,
        Sides = 1,
        Above = 2,
        Below = 4
    }

    public enum ForceMode
    {
        Force,
        Acceleration,
        Impulse
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }

        public Vector3 point { get; internal set; }

        public Vector3 normal { get; internal set; }

        public float distance { get; internal set; }
    }

    public abstract class Collider : Component
    {
        private bool enabledFlag = true;

        public bool enabled
        {
            get => enabledFlag;
            set => enabledFlag = value;
        }

        public bool isTrigger { get; set; }

        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>(true);

        internal bool Live => enabledFlag && !destroyed && gameObject.activeInHierarchy;

        /// <summary>The world-space box around the collider.</summary>
        public abstract Bounds bounds { get; }

        /// <summary>The point of the collider nearest to a world position (the position itself when inside).</summary>
        public abstract Vector3 ClosestPoint(Vector3 position);

        /// <summary>Spheres and capsules report their core segment and radius; boxes report false.</summary>
        internal virtual bool GetCapsule(out Vector3 a, out Vector3 b, out float radius)
        {
            a = b = Vector3.zero;
            radius = 0f;
            return false;
        }

        internal abstract bool RaycastShape(Ray ray, out float distance, out Vector3 normal);

        /// <summary>Ray test for round shapes: a sphere of the radius swept along the core segment.</summary>
        protected bool RaycastCapsule(Ray ray, out float distance, out Vector3 normal)
        {
            GetCapsule(out Vector3 a, out Vector3 b, out float r);
            distance = float.MaxValue;
            normal = Vector3.up;
            bool hit = false;
            // A capsule is tested as eight spheres along its core, and their union lies inside the
            // true capsule. So a hit can land later than Unity's exact capsule test would give,
            // and a grazing ray can miss.
            int samples = a == b ? 1 : 8;
            for (int i = 0; i < samples; i++)
            {
                Vector3 c = samples == 1 ? a : Vector3.Lerp(a, b, i / (samples - 1f));
                Vector3 oc = ray.origin - c;
                float bq = Vector3.Dot(oc, ray.direction);
                float cq = oc.sqrMagnitude - r * r;
                if (cq <= 0f)
                {
                    // A ray that starts inside a collider does not hit it.
                    return false;
                }

                float disc = bq * bq - cq;
                if (disc < 0f)
                {
                    continue;
                }

                float t = -bq - Mathf.Sqrt(disc);
                if (t >= 0f && t < distance)
                {
                    distance = t;
                    normal = (ray.GetPoint(t) - c).normalized;
                    hit = true;
                }
            }

            return hit;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }

        public Vector3 size { get; set; } = Vector3.one;

        public override Bounds bounds
        {
            get
            {
                Matrix4x4 m = transform.localToWorldMatrix;
                Vector3 half = size * 0.5f;
                var b = new Bounds(m.MultiplyPoint3x4(center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                {
                    var corner = new Vector3((i & 1) == 0 ? -half.x : half.x, (i & 2) == 0 ? -half.y : half.y,
                        (i & 4) == 0 ? -half.z : half.z);
                    b.Encapsulate(m.MultiplyPoint3x4(center + corner));
                }

                return b;
            }
        }

        public override Vector3 ClosestPoint(Vector3 position)
        {
            Vector3 local = transform.InverseTransformPoint(position) - center;
            Vector3 half = size * 0.5f;
            var clamped = new Vector3(Mathf.Clamp(local.x, -half.x, half.x), Mathf.Clamp(local.y, -half.y, half.y),
                Mathf.Clamp(local.z, -half.z, half.z));
            return clamped == local ? position : transform.TransformPoint(clamped + center);
        }

        /// <summary>The shortest world-space push that moves a point inside the box out of it.</summary>
        internal Vector3 ExitVector(Vector3 position)
        {
            Vector3 local = transform.InverseTransformPoint(position) - center;
            Vector3 half = size * 0.5f;
            Vector3 best = Vector3.zero;
            float bestLength = float.MaxValue;
            for (int axis = 0; axis < 3; axis++)
            {
                for (int sign = -1; sign <= 1; sign += 2)
                {
                    Vector3 exit = local;
                    exit[axis] = sign * half[axis];
                    Vector3 world = transform.TransformPoint(exit + center) - position;
                    if (world.magnitude < bestLength)
                    {
                        bestLength = world.magnitude;
                        best = world;
                    }
                }
            }

            return best;
        }

        internal override bool RaycastShape(Ray ray, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.up;
            Vector3 o = transform.InverseTransformPoint(ray.origin) - center;
            Vector3 d = transform.InverseTransformVector(ray.direction);
            Vector3 half = size * 0.5f;
            float tMin = float.MinValue;
            float tMax = float.MaxValue;
            int hitAxis = 0;
            float hitSign = 1f;
            for (int axis = 0; axis < 3; axis++)
            {
                if (Mathf.Abs(d[axis]) < 1e-8f)
                {
                    if (o[axis] < -half[axis] || o[axis] > half[axis])
                    {
                        return false;
                    }

                    continue;
                }

                float t1 = (-half[axis] - o[axis]) / d[axis];
                float t2 = (half[axis] - o[axis]) / d[axis];
                float sign = -1f;
                if (t1 > t2)
                {
                    (t1, t2) = (t2, t1);
                    sign = 1f;
                }

                if (t1 > tMin)
                {
                    tMin = t1;
                    hitAxis = axis;
                    hitSign = sign;
                }

                tMax = Mathf.Min(tMax, t2);
            }

            if (tMin > tMax || tMin < 0f)
            {
                return false;
            }

            distance = tMin;
            Vector3 localNormal = Vector3.zero;
            localNormal[hitAxis] = hitSign;
            normal = transform.TransformDirection(localNormal);
            return true;
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }

        public float radius { get; set; } = 0.5f;

        private float WorldRadius
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
            }
        }

        public override Bounds bounds => new Bounds(transform.TransformPoint(center), Vector3.one * WorldRadius * 2f);

        public override Vector3 ClosestPoint(Vector3 position)
        {
            Vector3 c = transform.TransformPoint(center);
            Vector3 offset = position - c;
            return offset.magnitude <= WorldRadius ? position : c + offset.normalized * WorldRadius;
        }

        internal override bool GetCapsule(out Vector3 a, out Vector3 b, out float r)
        {
            a = b = transform.TransformPoint(center);
            r = WorldRadius;
            return true;
        }

        internal override bool RaycastShape(Ray ray, out float distance, out Vector3 normal)
        {
            return RaycastCapsule(ray, out distance, out normal);
        }
    }

    /// <summary>An upright capsule that moves by Move and stops against non-trigger colliders.</summary>
    public class CharacterController : Collider
    {
        public Vector3 center { get; set; }

        public float height { get; set; } = 2f;

        public float radius { get; set; } = 0.5f;

        public bool isGrounded { get; private set; }

        public Vector3 velocity { get; private set; }

        public CollisionFlags collisionFlags { get; private set; }

        public override Bounds bounds =>
            new Bounds(transform.TransformPoint(center), new Vector3(radius * 2f, height, radius * 2f));

        internal override bool GetCapsule(out Vector3 a, out Vector3 b, out float r)
        {
            Vector3 c = transform.TransformPoint(center);
            float half = Mathf.Max(0f, height * 0.5f - radius);
            a = c - Vector3.up * half;
            b = c + Vector3.up * half;
            r = radius;
            return true;
        }

        public override Vector3 ClosestPoint(Vector3 position)
        {
            GetCapsule(out Vector3 a, out Vector3 b, out float r);
            Vector3 core = Physics.ClosestOnSegment(a, b, position);
            Vector3 offset = position - core;
            return offset.magnitude <= r ? position : core + offset.normalized * r;
        }

        internal override bool RaycastShape(Ray ray, out float distance, out Vector3 normal)
        {
            return RaycastCapsule(ray, out distance, out normal);
        }

        public CollisionFlags Move(Vector3 motion)
        {
            if (!Live)
            {
                return CollisionFlags.None;
            }

            Vector3 start = transform.position;
            // The controller jumps the whole motion at once and is then pushed out of overlaps,
            // with no sweep, slope limit or step offset. So a long move can pass through a thin
            // collider that Unity's controller would stop at.
            transform.position = start + motion;
            CollisionFlags flags = CollisionFlags.None;
            for (int pass = 0; pass < 3; pass++)
            {
                bool pushed = false;
                foreach (Collider other in Physics.LiveColliders())
                {
                    if (other == this || other.isTrigger || other is CharacterController)
                    {
                        continue;
                    }

                    Vector3 push = Physics.Penetration(this, other);
                    if (push.sqrMagnitude <= 1e-10f)
                    {
                        continue;
                    }

                    transform.position += push;
                    pushed = true;
                    Vector3 n = push.normalized;
                    flags |= n.y > 0.5f ? CollisionFlags.Below : n.y < -0.5f ? CollisionFlags.Above : CollisionFlags.Sides;
                }

                if (!pushed)
                {
                    break;
                }
            }

            collisionFlags = flags;
            isGrounded = (flags & CollisionFlags.Below) != 0;
            velocity = (transform.position - start) / Mathf.Max(Time.deltaTime, 1e-6f);
            return flags;
        }
    }

    public class Rigidbody : Component
    {
        private int restFrames;

        public bool isKinematic { get; set; }

        public bool useGravity { get; set; } = true;

        public float mass { get; set; } = 1f;

        public float drag { get; set; }

        public float angularDrag { get; set; } = 0.05f;

        public Vector3 velocity { get; set; }

        public Vector3 angularVelocity { get; set; }

        public bool IsSleeping()
        {
            // A body here sleeps once it has stayed grounded and nearly still for more than 30
            // steps; Unity puts it to sleep when its mass-normalised kinetic energy stays under
            // sleepThreshold.
            return restFrames > 30;
        }

        public void WakeUp()
        {
            restFrames = 0;
        }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            WakeUp();
            velocity += Scaled(force, mode);
        }

        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            WakeUp();
            // Torque is divided by mass here, not by the inertia tensor Unity uses, so the body's
            // shape and size do not change how fast it spins up.
            angularVelocity += Scaled(torque, mode);
        }

        private Vector3 Scaled(Vector3 v, ForceMode mode)
        {
            switch (mode)
            {
                case ForceMode.Force:
                    // Force and Acceleration modes scale by Time.deltaTime and change velocity at
                    // once here; Unity applies them during the next physics step using
                    // Time.fixedDeltaTime.
                    return v * (Time.deltaTime / Mathf.Max(mass, 1e-4f));
                case ForceMode.Acceleration:
                    return v * Time.deltaTime;
                case ForceMode.Impulse:
                    return v / Mathf.Max(mass, 1e-4f);
                default:
                    return v;
            }
        }

        /// <summary>
        /// Gravity tips a box that rests on an edge or corner onto the face whose side its centre
        /// of mass lies over: the box axis nearest to down, weighed by the box's size along it.
        /// The result turns that face toward down; its length is the sine of the angle left.
        /// </summary>
        private Vector3 TippingAxis(BoxCollider box)
        {
            Vector3 down = Physics.gravity.normalized;
            Vector3 face = down;
            float best = -1f;
            for (int axis = 0; axis < 3; axis++)
            {
                Vector3 local = Vector3.zero;
                local[axis] = 1f;
                Vector3 world = transform.TransformDirection(local);
                float extent = Mathf.Max(Mathf.Abs(box.size[axis] * transform.lossyScale[axis]), 1e-4f);
                float along = Vector3.Dot(world, down);
                if (Mathf.Abs(along) / extent > best)
                {
                    best = Mathf.Abs(along) / extent;
                    face = along < 0f ? -world : world;
                }
            }

            return Vector3.Cross(face, down);
        }

        internal void Integrate(float dt)
        {
            if (isKinematic || IsSleeping())
            {
                return;
            }

            if (useGravity)
            {
                velocity += Physics.gravity * dt;
            }

            velocity *= Mathf.Max(0f, 1f - drag * dt);
            angularVelocity *= Mathf.Max(0f, 1f - angularDrag * dt);
            transform.position += velocity * dt;
            if (angularVelocity.sqrMagnitude > 0f)
            {
                transform.rotation = Quaternion.AngleAxis(angularVelocity.magnitude * Mathf.Rad2Deg * dt,
                    angularVelocity.normalized) * transform.rotation;
            }

            bool grounded = false;
            // Only the first collider found on the body or its children takes part in contacts
            // here; Unity treats all colliders under a Rigidbody as one compound shape.
            Collider own = GetComponentInChildren<Collider>();
            if (own != null && !own.isTrigger)
            {
                foreach (Collider other in Physics.LiveColliders())
                {
                    if (other.isTrigger || other.attachedRigidbody == this)
                    {
                        continue;
                    }

                    Vector3 push = Physics.Penetration(own, other);
                    if (push.sqrMagnitude <= 1e-10f)
                    {
                        continue;
                    }

                    // Contacts are resolved only by pushing out and cancelling inward velocity. No
                    // OnCollisionEnter, OnCollisionStay or OnCollisionExit message is sent, unlike
                    // in Unity.
                    transform.position += push;
                    Vector3 n = push.normalized;
                    float into = Vector3.Dot(velocity, n);
                    if (into < 0f)
                    {
                        velocity -= n * into;
                    }

                    grounded |= n.y > 0.5f;
                }
            }

            if (grounded)
            {
                // Contact friction: sliding and spinning die out while the body rests on something.
                float keep = Mathf.Max(0f, 1f - 6f * dt);
                velocity = new Vector3(velocity.x * keep, velocity.y, velocity.z * keep);
                angularVelocity *= keep;
                if (own is BoxCollider box)
                {
                    angularVelocity += TippingAxis(box) * (2f * Physics.gravity.magnitude * dt);
                }
            }

            bool still = grounded && velocity.sqrMagnitude < 0.0025f && angularVelocity.sqrMagnitude < 0.0025f;
            restFrames = still ? restFrames + 1 : 0;
            if (IsSleeping())
            {
                velocity = Vector3.zero;
                angularVelocity = Vector3.zero;
            }
        }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 4;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

        private static readonly HashSet<(Collider, Collider)> TouchingPairs = new HashSet<(Collider, Collider)>();

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        public static bool queriesHitTriggers { get; set; } = true;

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default;
            float best = maxDistance;
            bool hit = false;
            foreach (Collider c in LiveColliders())
            {
                if (!Accepts(c, layerMask, queryTriggerInteraction) || !c.RaycastShape(ray, out float d, out Vector3 n)
                    || d > best)
                {
                    continue;
                }

                best = d;
                hit = true;
                hitInfo = new RaycastHit { collider = c, distance = d, point = ray.GetPoint(d), normal = n };
            }

            return hit;
        }

        public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            foreach (Collider c in LiveColliders())
            {
                if (Accepts(c, layerMask, queryTriggerInteraction) &&
                    (c.ClosestPoint(position) - position).sqrMagnitude <= radius * radius)
                {
                    return true;
                }
            }

            return false;
        }

        private static bool Accepts(Collider c, int layerMask, QueryTriggerInteraction q)
        {
            if ((layerMask & (1 << c.gameObject.layer)) == 0)
            {
                return false;
            }

            return !c.isTrigger || q == QueryTriggerInteraction.Collide ||
                   (q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
        }

        internal static List<Collider> LiveColliders()
        {
            var list = new List<Collider>();
            foreach (GameObject go in Engine.AllObjects)
            {
                if (go.destroyed || !go.activeInHierarchy)
                {
                    continue;
                }

                foreach (Component c in go.components)
                {
                    if (c is Collider col && col.Live)
                    {
                        list.Add(col);
                    }
                }
            }

            return list;
        }

        internal static Vector3 ClosestOnSegment(Vector3 a, Vector3 b, Vector3 p)
        {
            Vector3 ab = b - a;
            float len = ab.sqrMagnitude;
            if (len < 1e-12f)
            {
                return a;
            }

            return a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / len);
        }

        /// <summary>The push that separates collider a from collider b (zero when apart).</summary>
        internal static Vector3 Penetration(Collider a, Collider b)
        {
            if (a.GetCapsule(out Vector3 a0, out Vector3 a1, out float ar))
            {
                Vector3 p = Vector3.Lerp(a0, a1, 0.5f);
                Vector3 q = p;
                for (int i = 0; i < 4; i++)
                {
                    q = b.ClosestPoint(p);
                    p = ClosestOnSegment(a0, a1, q);
                }

                q = b.ClosestPoint(p);
                if (b.GetCapsule(out Vector3 b0, out Vector3 b1, out float br))
                {
                    Vector3 core = ClosestOnSegment(b0, b1, p);
                    Vector3 offset = p - core;
                    float d = offset.magnitude;
                    return d >= ar + br ? Vector3.zero : (d > 1e-6f ? offset / d : Vector3.up) * (ar + br - d);
                }

                Vector3 away = p - q;
                float dist = away.magnitude;
                if (dist > 1e-6f)
                {
                    return dist >= ar ? Vector3.zero : away / dist * (ar - dist);
                }

                if (b is BoxCollider box)
                {
                    Vector3 exit = box.ExitVector(p);
                    return exit + exit.normalized * ar;
                }

                return Vector3.zero;
            }

            // Two boxes are separated along world axes using their world-aligned bounds, so a
            // rotated box collides as its enclosing box; Unity tests the oriented shapes.
            Bounds ba = a.bounds;
            Bounds bb = b.bounds;
            if (!ba.Intersects(bb))
            {
                return Vector3.zero;
            }

            Vector3 best = Vector3.zero;
            float bestLength = float.MaxValue;
            for (int axis = 0; axis < 3; axis++)
            {
                float up = bb.max[axis] - ba.min[axis];
                float down = ba.max[axis] - bb.min[axis];
                float length = Mathf.Min(up, down);
                if (length < bestLength)
                {
                    bestLength = length;
                    best = Vector3.zero;
                    best[axis] = up < down ? up : -down;
                }
            }

            return best;
        }

        private static bool Overlaps(Collider a, Collider b)
        {
            if (!a.GetCapsule(out _, out _, out _) && b.GetCapsule(out _, out _, out _))
            {
                (a, b) = (b, a);
            }

            if (a.GetCapsule(out _, out _, out _))
            {
                Vector3 push = Penetration(a, b);
                return push.sqrMagnitude > 0f || TouchesExactly(a, b);
            }

            // Box-against-box trigger overlap also uses world-aligned bounds here, so it can
            // report a touch that Unity's oriented test would not.
            return a.bounds.Intersects(b.bounds);
        }

        private static bool TouchesExactly(Collider a, Collider b)
        {
            a.GetCapsule(out Vector3 a0, out Vector3 a1, out float r);
            Vector3 p = ClosestOnSegment(a0, a1, b.ClosestPoint(Vector3.Lerp(a0, a1, 0.5f)));
            return (b.ClosestPoint(p) - p).sqrMagnitude <= r * r;
        }

        /// <summary>Steps rigidbodies, then sends trigger messages for pairs that began, stayed or ended.</summary>
        internal static void Simulate()
        {
            foreach (GameObject go in Engine.AllObjects.ToArray())
            {
                if (!go.destroyed && go.activeInHierarchy && go.GetComponent<Rigidbody>() is Rigidbody rb)
                {
                    // Bodies advance by Time.deltaTime in a single step here; Unity steps physics
                    // in increments of Time.fixedDeltaTime, which can mean several steps or none
                    // in a frame.
                    rb.Integrate(Time.deltaTime);
                }
            }

            List<Collider> colliders = LiveColliders();
            var now = new HashSet<(Collider, Collider)>();
            foreach (Collider trigger in colliders)
            {
                if (!trigger.isTrigger)
                {
                    continue;
                }

                foreach (Collider other in colliders)
                {
                    if (other == trigger || (other.attachedRigidbody != null && other.attachedRigidbody == trigger.attachedRigidbody))
                    {
                        continue;
                    }

                    bool moving = other is CharacterController || other.attachedRigidbody != null ||
                                  trigger.attachedRigidbody != null;
                    if (!moving || (other.isTrigger && other.GetInstanceID() < trigger.GetInstanceID()))
                    {
                        continue;
                    }

                    if (Overlaps(trigger, other))
                    {
                        now.Add((trigger, other));
                    }
                }
            }

            foreach ((Collider, Collider) pair in now)
            {
                Send(pair, TouchingPairs.Contains(pair) ? "OnTriggerStay" : "OnTriggerEnter");
            }

            foreach ((Collider, Collider) pair in TouchingPairs)
            {
                if (!now.Contains(pair) && pair.Item1 && pair.Item2)
                {
                    Send(pair, "OnTriggerExit");
                }
            }

            TouchingPairs.Clear();
            TouchingPairs.UnionWith(now);
        }

        private static void Send((Collider, Collider) pair, string message)
        {
            SendTo(pair.Item1, pair.Item2, message);
            SendTo(pair.Item2, pair.Item1, message);
        }

        private static void SendTo(Collider self, Collider other, string message)
        {
            var targets = new List<GameObject> { self.gameObject };
            Rigidbody rb = self.attachedRigidbody;
            if (rb != null && rb.gameObject != self.gameObject)
            {
                targets.Add(rb.gameObject);
            }

            foreach (GameObject go in targets)
            {
                if (!go || !go.activeInHierarchy)
                {
                    continue;
                }

                foreach (Component c in go.components.ToArray())
                {
                    if (c is MonoBehaviour mb && !mb.destroyed)
                    {
                        mb.SendMessageIfExists(message, other);
                    }
                }
            }
        }

        internal static void Reset()
        {
            TouchingPairs.Clear();
            gravity = new Vector3(0f, -9.81f, 0f);
        }
    }
}
