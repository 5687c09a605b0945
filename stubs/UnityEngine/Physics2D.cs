// Plain stand-in for the Unity engine's 2D physics: bodies, box/circle/polygon colliders as axis-aligned bounds, contact and trigger messages, ray and circle queries; joints and effectors only hold their settings.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Integrate moves every body with a fixed gravity of (0, -9.81) scaled by gravityScale,
    /// because this stub has no settable Physics2D.gravity. Torque is divided by mass here, whereas
    /// Unity divides it by the body's rotational inertia.
    /// </summary>
    public sealed class Rigidbody2D : Component
    {
        Vector2 force, movePosition;
        float torque, bodyMass = 1f;
        bool moving;
        internal Vector2 stepVelocity;

        public Vector2 velocity { get; set; }
        public float angularVelocity { get; set; }
        public float mass { get { return bodyMass; } set { bodyMass = Math.Max(value, 0.0001f); } }
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public float gravityScale { get; set; } = 1f;
        public bool isKinematic { get; set; }
        public RigidbodyConstraints2D constraints { get; set; }
        public bool freezeRotation
        {
            get { return (constraints & RigidbodyConstraints2D.FreezeRotation) != 0; }
            set { constraints = value ? constraints | RigidbodyConstraints2D.FreezeRotation : constraints & ~RigidbodyConstraints2D.FreezeRotation; }
        }

        public void AddForce(Vector2 f) { force += f; }
        public void AddRelativeForce(Vector2 f) { force += (Vector2)(transform.rotation * (Vector3)f); }
        public void AddTorque(float t) { torque += t; }
        public void MovePosition(Vector2 position) { movePosition = position; moving = true; }

        internal void Integrate(float dt)
        {
            if (!isKinematic)
            {
                Vector2 v = velocity + (new Vector2(0f, -9.81f) * gravityScale + force * (1f / mass)) * dt;
                velocity = v * (1f / (1f + drag * dt));
                angularVelocity = (angularVelocity + torque / mass * Mathf.Rad2Deg * dt) / (1f + angularDrag * dt);
            }
            force = Vector2.zero;
            torque = 0f;
            if ((constraints & RigidbodyConstraints2D.FreezePositionX) != 0) velocity = new Vector2(0f, velocity.y);
            if ((constraints & RigidbodyConstraints2D.FreezePositionY) != 0) velocity = new Vector2(velocity.x, 0f);
            if (freezeRotation) angularVelocity = 0f;

            Vector3 p = transform.position;
            Vector2 to = moving ? movePosition : new Vector2(p.x + velocity.x * dt, p.y + velocity.y * dt);
            moving = false;
            stepVelocity = new Vector2((to.x - p.x) / dt, (to.y - p.y) / dt);
            if (to.x != p.x || to.y != p.y) transform.position = new Vector3(to.x, to.y, p.z);
            if (angularVelocity != 0f)
            {
                Vector3 e = transform.eulerAngles;
                transform.rotation = Quaternion.Euler(e.x, e.y, e.z + angularVelocity * dt);
            }
        }
    }

    public class PhysicsMaterial2D : Object
    {
        public PhysicsMaterial2D() { }
        public PhysicsMaterial2D(string name) { this.name = name; }
        public float bounciness { get; set; }
        public float friction { get; set; } = 0.4f;
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
        public PhysicsMaterial2D sharedMaterial { get; set; }
        public Vector2 offset { get; set; }
        public bool usedByEffector { get; set; }

        public Bounds bounds
        {
            get
            {
                Vector2 min, max;
                GetBox(out min, out max);
                return new Bounds(new Vector3((min.x + max.x) / 2f, (min.y + max.y) / 2f, transform.position.z),
                    new Vector3(max.x - min.x, max.y - min.y, 0f));
            }
        }

        internal Rigidbody2D attachedBody { get { return GetComponentInParent<Rigidbody2D>(); } }

        internal virtual Vector2[] LocalPoints() { return new Vector2[0]; }

        /// <summary>
        /// Contacts, raycasts and circle overlaps all use this axis-aligned box of the collider's
        /// transformed points. Box, circle and polygon shapes therefore collide as boxes, while
        /// Unity tests their true shapes.
        /// </summary>
        internal virtual void GetBox(out Vector2 min, out Vector2 max)
        {
            Vector2[] points = LocalPoints();
            if (points.Length == 0) points = new[] { Vector2.zero };
            Bounds.Enclose(points.Select(p => transform.TransformPoint(p + offset)), out Vector3 low, out Vector3 high);
            min = low;
            max = high;
        }
    }

    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = new Vector2(1f, 1f);

        internal override Vector2[] LocalPoints()
        {
            return Bounds.Corners(size * -0.5f, size * 0.5f);
        }
    }

    public sealed class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;

        internal override void GetBox(out Vector2 min, out Vector2 max)
        {
            Vector3 c = transform.TransformPoint(new Vector3(offset.x, offset.y, 0f));
            Vector3 s = transform.lossyScale;
            float r = radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y));
            min = new Vector2(c.x - r, c.y - r);
            max = new Vector2(c.x + r, c.y + r);
        }
    }

    public sealed class PolygonCollider2D : Collider2D
    {
        List<Vector2[]> paths;

        List<Vector2[]> Paths
        {
            get
            {
                // The default path is built lazily on first use: the sprite's bounding rectangle,
                // or a unit square when there is no sprite. Unity traces the sprite's outline when
                // the collider is added.
                if (paths == null) paths = new List<Vector2[]> { SpriteOutline() };
                return paths;
            }
        }

        public int pathCount
        {
            get { return Paths.Count; }
            set
            {
                while (Paths.Count < value) Paths.Add(new Vector2[0]);
                if (Paths.Count > value) Paths.RemoveRange(value, Paths.Count - value);
            }
        }

        public Vector2[] GetPath(int index) { return (Vector2[])Paths[index].Clone(); }
        public void SetPath(int index, Vector2[] points) { Paths[index] = (Vector2[])points.Clone(); }

        internal override Vector2[] LocalPoints() { return Paths.SelectMany(p => p).ToArray(); }

        Vector2[] SpriteOutline()
        {
            SpriteRenderer sr = GetComponent<SpriteRenderer>();
            if (sr == null || sr.sprite == null) return Bounds.Corners(new Vector2(-0.5f, -0.5f), new Vector2(0.5f, 0.5f));
            Bounds b = sr.sprite.bounds;
            return Bounds.Corners(b.min, b.max);
        }
    }

    /// <summary>
    /// Only a normal is carried, and a Collision2D holds exactly one such contact. Unity's contact
    /// points also give the position, separation and impulse.
    /// </summary>
    public struct ContactPoint2D
    {
        internal ContactPoint2D(Vector2 normal) { this.normal = normal; }
        public Vector2 normal { get; }
    }

    public class Collision2D
    {
        internal Collision2D(GameObject other, Vector2 normal, Vector2 relativeVelocity)
        {
            gameObject = other;
            contacts = new[] { new ContactPoint2D(normal) };
            this.relativeVelocity = relativeVelocity;
        }
        public GameObject gameObject { get; }
        public ContactPoint2D[] contacts { get; }
        public Vector2 relativeVelocity { get; }
    }

    public struct RaycastHit2D
    {
        internal float distance;
        internal RaycastHit2D(Collider2D collider, float distance) { this.collider = collider; this.distance = distance; }
        public Collider2D collider { get; }
    }

    public struct JointMotor2D
    {
        public float motorSpeed { get; set; }
    }

    public class Joint2D : Behaviour
    {
        Rigidbody2D connected;
        public Rigidbody2D connectedBody { get { return connected; } set { connected = value; OnConnected(); } }
        public bool enableCollision { get; set; }
        internal virtual void OnConnected() { }
    }

    public class AnchoredJoint2D : Joint2D
    {
        public Vector2 connectedAnchor { get; set; }
        public bool autoConfigureConnectedAnchor { get; set; } = true;
    }

    public sealed class HingeJoint2D : AnchoredJoint2D
    {
        float referenceAngle;
        public JointMotor2D motor { get; set; }
        public bool useMotor { get; set; }
        public float jointAngle
        {
            get
            {
                float a = RelativeAngle() - referenceAngle;
                return a - 360f * (float)Math.Round(a / 360f);
            }
        }
        float RelativeAngle() { return (connectedBody != null ? connectedBody.transform.eulerAngles.z : 0f) - transform.eulerAngles.z; }
        internal override void OnConnected() { referenceAngle = RelativeAngle(); }
    }

    public sealed class SpringJoint2D : AnchoredJoint2D
    {
        public bool autoConfigureDistance { get; set; } = true;
        public float distance { get; set; } = 1f;
        public float dampingRatio { get; set; }
        public float frequency { get; set; } = 1f;
    }

    public class Effector2D : Behaviour { }
    public sealed class PlatformEffector2D : Effector2D { }

    public static class Physics2D
    {
        class Contact
        {
            public Collider2D a, b;
            public bool trigger;
            public Vector2 normal, velocityA, velocityB;
        }

        static readonly HashSet<long> ignored = new HashSet<long>();
        static Dictionary<long, Contact> contacts = new Dictionary<long, Contact>();

        internal static void ResetState()
        {
            ignored.Clear();
            contacts.Clear();
        }

        public static void IgnoreCollision(Collider2D collider1, Collider2D collider2, bool ignore = true)
        {
            if (ignore) ignored.Add(Key(collider1, collider2));
            else ignored.Remove(Key(collider1, collider2));
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance)
        {
            RaycastHit2D[] hits = RaycastAll(origin, direction, distance);
            return hits.Length > 0 ? hits[0] : new RaycastHit2D();
        }

        /// <summary>
        /// No layer mask is taken, so every enabled collider of an active object is tested. This
        /// includes triggers and any collider containing the origin, which is reported at distance
        /// 0.
        /// </summary>
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance)
        {
            float len = direction.magnitude;
            if (len == 0f) return new RaycastHit2D[0];
            float dx = direction.x / len, dy = direction.y / len;
            var hits = new List<RaycastHit2D>();
            foreach (Collider2D c in LiveColliders())
            {
                Vector2 min, max;
                c.GetBox(out min, out max);
                float t0 = 0f, t1 = distance;
                if (Slab(origin.x, dx, min.x, max.x, ref t0, ref t1) && Slab(origin.y, dy, min.y, max.y, ref t0, ref t1))
                    hits.Add(new RaycastHit2D(c, t0));
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius)
        {
            var found = new List<Collider2D>();
            foreach (Collider2D c in LiveColliders())
            {
                Vector2 min, max;
                c.GetBox(out min, out max);
                float x = point.x - Math.Max(min.x, Math.Min(point.x, max.x));
                float y = point.y - Math.Max(min.y, Math.Min(point.y, max.y));
                if (x * x + y * y <= radius * radius) found.Add(c);
            }
            return found.ToArray();
        }

        internal static void Step(float dt)
        {
            foreach (GameObject go in GameObject.SceneObjects())
                if (go.activeInHierarchy)
                    foreach (Rigidbody2D body in go.GetComponents<Rigidbody2D>()) body.Integrate(dt);

            List<Collider2D> cols = LiveColliders();
            Rigidbody2D[] bodies = cols.Select(c => c.attachedBody).ToArray();
            var now = new Dictionary<long, Contact>();
            for (int i = 0; i < cols.Count; i++)
                for (int j = i + 1; j < cols.Count; j++)
                {
                    Collider2D a = cols[i], b = cols[j];
                    Rigidbody2D ra = bodies[i], rb = bodies[j];
                    bool trigger = a.isTrigger || b.isTrigger;
                    if ((ra == null && rb == null) || ra == rb || a.gameObject == b.gameObject) continue;
                    if (!trigger && !Dynamic(ra) && !Dynamic(rb)) continue;
                    Vector2 amin, amax, bmin, bmax;
                    a.GetBox(out amin, out amax);
                    b.GetBox(out bmin, out bmax);
                    if (amin.x > bmax.x || bmin.x > amax.x || amin.y > bmax.y || bmin.y > amax.y) continue;
                    long key = Key(a, b);
                    if (ignored.Contains(key) || Joined(ra, rb)) continue;
                    if (!trigger && (PassesOneWay(a, amax, bmin, bmax, rb) || PassesOneWay(b, bmax, amin, amax, ra))) continue;
                    var c = new Contact { a = a, b = b, trigger = trigger };
                    if (!trigger)
                    {
                        c.velocityA = ra != null ? ra.stepVelocity : Vector2.zero;
                        c.velocityB = rb != null ? rb.stepVelocity : Vector2.zero;
                        c.normal = Separate(a, ra, amin, amax, b, rb, bmin, bmax);
                    }
                    now[key] = c;
                }

            Dictionary<long, Contact> before = contacts;
            contacts = now;
            foreach (var pair in before)
            {
                Contact old;
                if (!now.TryGetValue(pair.Key, out old) || old.trigger != pair.Value.trigger) Report(pair.Value, "Exit");
            }
            foreach (var pair in now)
            {
                Contact old;
                bool stays = before.TryGetValue(pair.Key, out old) && old.trigger == pair.Value.trigger;
                Report(pair.Value, stays ? "Stay" : "Enter");
            }
        }

        static void Report(Contact c, string phase)
        {
            if (c.trigger)
            {
                Send(c.a, "OnTrigger" + phase + "2D", c.b);
                Send(c.b, "OnTrigger" + phase + "2D", c.a);
            }
            else
            {
                Send(c.a, "OnCollision" + phase + "2D", new Collision2D(c.b.gameObject, c.normal, c.velocityB - c.velocityA));
                Send(c.b, "OnCollision" + phase + "2D", new Collision2D(c.a.gameObject, -c.normal, c.velocityA - c.velocityB));
            }
        }

        static void Send(Collider2D self, string message, object arg)
        {
            GameObject go = self.gameObject;
            if (go && go.activeInHierarchy) go.SendMessageToAll(message, arg);
        }

        // Pushes the dynamic side(s) apart along the axis of least penetration; returns the normal pointing from b to a.
        static Vector2 Separate(Collider2D a, Rigidbody2D ra, Vector2 amin, Vector2 amax, Collider2D b, Rigidbody2D rb, Vector2 bmin, Vector2 bmax)
        {
            float ox = Math.Min(amax.x, bmax.x) - Math.Max(amin.x, bmin.x);
            float oy = Math.Min(amax.y, bmax.y) - Math.Max(amin.y, bmin.y);
            Vector2 n = ox < oy
                ? new Vector2(amin.x + amax.x >= bmin.x + bmax.x ? 1f : -1f, 0f)
                : new Vector2(0f, amin.y + amax.y >= bmin.y + bmax.y ? 1f : -1f);
            float depth = Math.Min(ox, oy);
            bool da = Dynamic(ra), db = Dynamic(rb);
            float bounce = Math.Max(a.sharedMaterial != null ? a.sharedMaterial.bounciness : 0f, b.sharedMaterial != null ? b.sharedMaterial.bounciness : 0f);
            if (da) Push(ra, n, depth * (db ? 0.5f : 1f), bounce);
            if (db) Push(rb, -n, depth * (da ? 0.5f : 1f), bounce);
            return n;
        }

        /// <summary>
        /// Friction from PhysicsMaterial2D is never read, so sliding contacts keep their tangential
        /// velocity. Only the velocity component into the normal is removed, then reflected by the
        /// larger bounciness of the two materials.
        /// </summary>
        static void Push(Rigidbody2D body, Vector2 n, float depth, float bounce)
        {
            if (depth > 0f) body.transform.position = body.transform.position + new Vector3(n.x * depth, n.y * depth, 0f);
            Vector2 v = body.velocity;
            float into = v.x * n.x + v.y * n.y;
            if (into < 0f) body.velocity = v - n * (into * (1f + bounce));
        }

        static bool Dynamic(Rigidbody2D body) { return body != null && !body.isKinematic; }

        // A one-way platform (collider used by an enabled PlatformEffector2D) only holds a body that comes down on its top.
        static bool PassesOneWay(Collider2D platform, Vector2 platformMax, Vector2 otherMin, Vector2 otherMax, Rigidbody2D other)
        {
            // The effector's surface arc and rotation are not read, so every one-way platform acts
            // as if its solid side faces straight up.
            PlatformEffector2D effector = platform.GetComponent<PlatformEffector2D>();
            if (!platform.usedByEffector || effector == null || !effector.enabled) return false;
            return (other != null && other.velocity.y > 0f) || (otherMin.y + otherMax.y) / 2f < platformMax.y;
        }

        static bool Joined(Rigidbody2D x, Rigidbody2D y)
        {
            if (x == null || y == null) return false;
            return x.GetComponents<Joint2D>().Any(j => j.enabled && !j.enableCollision && j.connectedBody == y)
                || y.GetComponents<Joint2D>().Any(j => j.enabled && !j.enableCollision && j.connectedBody == x);
        }

        static long Key(Collider2D a, Collider2D b)
        {
            int x = a.GetInstanceID(), y = b.GetInstanceID();
            return x < y ? ((long)x << 32) | (uint)y : ((long)y << 32) | (uint)x;
        }

        // The enabled colliders of active scene objects.
        internal static List<Collider2D> LiveColliders()
        {
            var list = new List<Collider2D>();
            foreach (GameObject go in GameObject.SceneObjects())
                if (go.activeInHierarchy)
                    foreach (Collider2D c in go.GetComponents<Collider2D>())
                        if (c.enabled) list.Add(c);
            return list;
        }

        static bool Slab(float origin, float dir, float min, float max, ref float t0, ref float t1)
        {
            if (dir == 0f) return origin >= min && origin <= max;
            float near = (min - origin) / dir, far = (max - origin) / dir;
            if (near > far) { float s = near; near = far; far = s; }
            t0 = Math.Max(t0, near);
            t1 = Math.Min(t1, far);
            return t0 <= t1;
        }
    }
}
