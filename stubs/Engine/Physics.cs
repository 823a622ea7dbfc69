// Stand-in for the engine's physics (UnityEngine): rigidbodies integrated each fixed step, sphere
// and box colliders (boxes world axis-aligned), contacts pushed out with their inward velocity
// removed (no friction, no bounce: the game's code does that), collision and trigger messages,
// raycasts and overlap queries.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }

    public class PhysicsMaterial : Object { }

    public class Rigidbody : Component
    {
        public float mass { get; set; } = 1f;
        public Vector3 linearVelocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;

        /// <summary>
        /// Velocity changes at once here, so linearVelocity shows the new value before the next
        /// step, whereas Unity applies added forces during the next simulation step.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            linearVelocity += mode switch
            {
                ForceMode.Force => force * (Time.fixedDeltaTime / mass),
                ForceMode.Acceleration => force * Time.fixedDeltaTime,
                ForceMode.Impulse => force / mass,
                _ => force,
            };
        }

        /// <summary>
        /// Force mode divides by mass and every other mode adds the torque unchanged, whereas Unity
        /// scales torque by the inertia tensor and multiplies Acceleration by the step time.
        /// </summary>
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            angularVelocity += mode == ForceMode.Force ? torque * (Time.fixedDeltaTime / mass) : torque;
        }
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }
        public Vector3 GetPoint(float distance) => origin + direction * distance;
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;
        /// <summary>
        /// This gives the collider's own transform, whereas Unity gives the transform of the
        /// attached rigidbody when there is one.
        /// </summary>
        public Transform transform => collider?.transform;
    }

    public struct ContactPoint
    {
        public Vector3 point, normal;
    }

    public class Collision
    {
        public Collider collider { get; internal set; }
        public GameObject gameObject => collider.gameObject;
        public Transform transform => collider.transform;
        public ContactPoint[] contacts { get; internal set; }
    }

    public abstract class Collider : Component
    {
        public bool isTrigger { get; set; }
        public bool enabled { get; set; } = true;
        public PhysicsMaterial material { get; set; }
        /// <summary>
        /// Only a rigidbody on the collider's own game object is found, whereas Unity also returns
        /// one on a parent.
        /// </summary>
        public Rigidbody attachedRigidbody => GetComponent<Rigidbody>();
        internal bool Live => enabled && !destroyed && gameObject.activeInHierarchy;

        public abstract Vector3 ClosestPoint(Vector3 point);
        internal abstract bool Cast(Vector3 origin, Vector3 direction, float inflate, out float distance, out Vector3 normal);
        internal abstract Vector3 Centre { get; }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override Vector3 Centre => transform.TransformPoint(center);
        Vector3 Half
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return new Vector3(Math.Abs(s.x * size.x), Math.Abs(s.y * size.y), Math.Abs(s.z * size.z)) * 0.5f;
            }
        }

        public override Vector3 ClosestPoint(Vector3 p)
        {
            Vector3 c = Centre, h = Half;
            return new Vector3(Mathf.Clamp(p.x, c.x - h.x, c.x + h.x), Mathf.Clamp(p.y, c.y - h.y, c.y + h.y), Mathf.Clamp(p.z, c.z - h.z, c.z + h.z));
        }

        // Slab test against the box grown by inflate on every side.
        internal override bool Cast(Vector3 origin, Vector3 direction, float inflate, out float distance, out Vector3 normal)
        {
            Vector3 c = Centre, h = Half;
            float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
            normal = Vector3.zero;
            distance = 0;
            for (int axis = 0; axis < 3; axis++)
            {
                float o = Axis(origin, axis), d = Axis(direction, axis);
                float lo = Axis(c, axis) - Axis(h, axis) - inflate, hi = Axis(c, axis) + Axis(h, axis) + inflate;
                if (Math.Abs(d) < 1e-9f)
                {
                    if (o < lo || o > hi) return false;
                    continue;
                }
                float t1 = (lo - o) / d, t2 = (hi - o) / d;
                Vector3 n = Unit(axis, d > 0 ? -1 : 1);
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > enter) { enter = t1; normal = n; }
                exit = Math.Min(exit, t2);
                if (enter > exit) return false;
            }
            if (exit < 0) return false;
            distance = Math.Max(enter, 0);
            return true;
        }

        static float Axis(Vector3 v, int i) => i == 0 ? v.x : i == 1 ? v.y : v.z;
        static Vector3 Unit(int i, float sign) => i == 0 ? new Vector3(sign, 0, 0) : i == 1 ? new Vector3(0, sign, 0) : new Vector3(0, 0, sign);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        internal override Vector3 Centre => transform.TransformPoint(center);
        internal float WorldRadius
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            }
        }

        public override Vector3 ClosestPoint(Vector3 p)
        {
            Vector3 c = Centre, d = p - c;
            return d.magnitude <= WorldRadius ? p : c + d.normalized * WorldRadius;
        }

        internal override bool Cast(Vector3 origin, Vector3 direction, float inflate, out float distance, out Vector3 normal)
        {
            Vector3 c = Centre, m = origin - c;
            float r = WorldRadius + inflate, b = Vector3.Dot(m, direction), q = Vector3.Dot(m, m) - r * r;
            distance = 0;
            normal = Vector3.zero;
            if (q > 0 && b > 0) return false;
            float disc = b * b - q;
            if (disc < 0) return false;
            distance = Math.Max(-b - (float)Math.Sqrt(disc), 0);
            normal = (origin + direction * distance - c).normalized;
            return true;
        }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~4;
        public const int AllLayers = ~0;
        public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);
        public static float defaultContactOffset { get; set; } = 0.01f;
        static readonly HashSet<(Collider, Collider)> ignored = new HashSet<(Collider, Collider)>();
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();
        static HashSet<(Collider, Collider)> inTrigger = new HashSet<(Collider, Collider)>();

        internal static void Clear()
        {
            ignored.Clear();
            touching.Clear();
            inTrigger.Clear();
        }

        public static void IgnoreCollision(Collider a, Collider b, bool ignore = true)
        {
            if (ignore) { ignored.Add((a, b)); ignored.Add((b, a)); }
            else { ignored.Remove((a, b)); ignored.Remove((b, a)); }
        }

        static Collider[] Colliders() => Object.FindObjectsOfType<Collider>().Where(c => c.enabled).ToArray();

        internal static void Simulate(float dt)
        {
            Collider[] all = Colliders();
            var nowTouching = new HashSet<(Collider, Collider)>();
            var nowInTrigger = new HashSet<(Collider, Collider)>();
            var contacts = new List<(Collider self, Collider other, Vector3 normal)>();
            foreach (Rigidbody rb in Object.FindObjectsOfType<Rigidbody>())
            {
                // Only a sphere collider on the body's own object takes part in contacts, so a
                // body with just a box collider is never pushed out of anything, unlike Unity.
                SphereCollider ball = rb.GetComponent<SphereCollider>();
                Vector3 from = rb.transform.position;
                if (!rb.isKinematic)
                {
                    if (rb.useGravity) rb.linearVelocity += gravity * dt;
                    Vector3 w = rb.angularVelocity;
                    if (w.magnitude > 0) rb.transform.rotation = Quaternion.AngleAxis(w.magnitude * dt * Mathf.Rad2Deg, w.normalized) * rb.transform.rotation;
                    rb.transform.position = from + rb.linearVelocity * dt;
                }
                if (ball == null || !ball.Live) continue;
                // Only the ball is pushed out and only its velocity changes, and the other
                // collider stays put even when it has a rigidbody, whereas Unity responds on both
                // bodies.
                foreach (Collider other in all)
                {
                    if (other == ball || other.gameObject == ball.gameObject || ignored.Contains((ball, other))) continue;
                    if (ball.isTrigger || other.isTrigger)
                    {
                        if (Overlap(ball, other)) nowInTrigger.Add((ball, other));
                    }
                    else if (!rb.isKinematic && Resolve(rb, ball, other, from, out Vector3 normal))
                    {
                        nowTouching.Add((ball, other));
                        contacts.Add((ball, other, normal));
                    }
                }
            }
            foreach (var (self, other, normal) in contacts)
            {
                string message = touching.Contains((self, other)) ? "OnCollisionStay" : "OnCollisionEnter";
                var contact = new ContactPoint { normal = normal, point = self.Centre - normal * ((SphereCollider)self).WorldRadius };
                FrameLoop.SendToObject(self.gameObject, message, new Collision { collider = other, contacts = new[] { contact } });
                FrameLoop.SendToObject(other.gameObject, message, new Collision { collider = self, contacts = new[] { new ContactPoint { normal = normal * -1f, point = contact.point } } });
            }
            foreach (var (self, other) in touching.Where(p => !nowTouching.Contains(p) && p.Item1.Live && p.Item2.Live))
            {
                FrameLoop.SendToObject(self.gameObject, "OnCollisionExit", new Collision { collider = other, contacts = new ContactPoint[0] });
                FrameLoop.SendToObject(other.gameObject, "OnCollisionExit", new Collision { collider = self, contacts = new ContactPoint[0] });
            }
            foreach (var (self, other) in nowInTrigger.Where(p => !inTrigger.Contains(p)))
            {
                FrameLoop.SendToObject(self.gameObject, "OnTriggerEnter", other);
                FrameLoop.SendToObject(other.gameObject, "OnTriggerEnter", self);
            }
            foreach (var (self, other) in inTrigger.Where(p => !nowInTrigger.Contains(p) && p.Item1.Live && p.Item2.Live))
            {
                FrameLoop.SendToObject(self.gameObject, "OnTriggerExit", other);
                FrameLoop.SendToObject(other.gameObject, "OnTriggerExit", self);
            }
            touching = nowTouching;
            inTrigger = nowInTrigger;
        }

        static bool Overlap(SphereCollider ball, Collider other) =>
            (other.ClosestPoint(ball.Centre) - ball.Centre).magnitude <= ball.WorldRadius;

        // Moves the ball out of the other collider (along its path if it passed into it this step)
        // and removes the velocity into it. True while the two touch.
        static bool Resolve(Rigidbody rb, SphereCollider ball, Collider other, Vector3 from, out Vector3 normal)
        {
            float r = ball.WorldRadius;
            Vector3 centre = ball.Centre, offset = centre - rb.transform.position;
            Vector3 fromCentre = from + offset, path = centre - fromCentre;
            normal = Vector3.zero;
            bool swept = false;
            if (path.magnitude > 1e-6f && (other.ClosestPoint(fromCentre) - fromCentre).magnitude > r
                && other.Cast(fromCentre, path.normalized, r, out float distance, out normal) && distance <= path.magnitude)
            {
                // The grown box has square edges; the ball touches only where it is within r.
                Vector3 hit = fromCentre + path.normalized * distance, touch = hit - other.ClosestPoint(hit);
                swept = touch.magnitude <= r + defaultContactOffset;
                if (swept)
                {
                    centre = hit;
                    normal = touch.magnitude > 1e-6f ? touch.normalized : normal;
                }
            }
            if (!swept)
            {
                Vector3 closest = other.ClosestPoint(centre), away = centre - closest;
                if (away.magnitude > r + defaultContactOffset) return false;
                normal = away.magnitude > 1e-6f ? away.normalized : Vector3.up;
                if (away.magnitude < r) centre = closest + normal * r;
            }
            rb.transform.position = centre - offset;
            float into = Vector3.Dot(rb.linearVelocity, normal);
            if (into < 0) rb.linearVelocity -= normal * into;
            return true;
        }

        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            hit = default;
            float best = maxDistance;
            bool found = false;
            foreach (Collider c in Colliders())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                // A ray starting inside a collider hits it at distance 0 here, because Cast clamps
                // a negative entry to 0, whereas Unity's raycasts do not detect colliders that
                // contain their origin.
                if (c.Cast(ray.origin, ray.direction, 0, out float d, out Vector3 n) && d <= best)
                {
                    best = d;
                    found = true;
                    hit = new RaycastHit { collider = c, distance = d, point = ray.GetPoint(d), normal = n };
                }
            }
            return found;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
            Raycast(new Ray(origin, direction), out hit, maxDistance, layerMask);

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
            Raycast(new Ray(origin, direction), out _, maxDistance, layerMask);

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers) =>
            Colliders().Where(c => (layerMask & (1 << c.gameObject.layer)) != 0 && (c.ClosestPoint(position) - position).magnitude <= radius).ToArray();
    }
}
