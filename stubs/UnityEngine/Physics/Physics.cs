// Stand-in for Unity's Physics (UnityEngine): gravity, raycasts and overlaps against the colliders the game made, the fixed-step simulation of rigidbodies and joints, the plain contact with static colliders (Contacts.cs), and trigger/collision messages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct RaycastHit
    {
        internal Collider m_Collider;

        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }

        public Collider collider
        {
            get { return m_Collider; }
        }

        public Rigidbody rigidbody
        {
            get { return m_Collider != null ? m_Collider.attachedRigidbody : null; }
        }

        public Transform transform
        {
            get
            {
                Rigidbody rb = rigidbody;
                return rb != null ? rb.transform : m_Collider != null ? m_Collider.transform : null;
            }
        }
    }

    public struct ContactPoint
    {
        internal Vector3 m_Point, m_Normal;
        internal Collider m_ThisCollider, m_OtherCollider;

        public Vector3 point { get { return m_Point; } }
        public Vector3 normal { get { return m_Normal; } }
        public Collider thisCollider { get { return m_ThisCollider; } }
        public Collider otherCollider { get { return m_OtherCollider; } }
    }

    public class Collision
    {
        internal Collider m_Collider;
        internal Vector3 m_RelativeVelocity;
        internal ContactPoint[] m_Contacts;

        public Collider collider { get { return m_Collider; } }
        public Rigidbody rigidbody { get { return m_Collider != null ? m_Collider.attachedRigidbody : null; } }
        public Vector3 relativeVelocity { get { return m_RelativeVelocity; } }

        public GameObject gameObject
        {
            get
            {
                Rigidbody rb = rigidbody;
                return rb != null ? rb.gameObject : m_Collider != null ? m_Collider.gameObject : null;
            }
        }

        public Transform transform
        {
            get
            {
                GameObject go = gameObject;
                return go != null ? go.transform : null;
            }
        }

        // A copy, as Unity returns.
        public ContactPoint[] contacts
        {
            get { return (ContactPoint[])m_Contacts.Clone(); }
        }
    }

    public static partial class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = -1;

        static readonly Vector3 defaultGravity = new Vector3(0f, -9.81f, 0f);
        static readonly List<Collider> colliders = new List<Collider>();
        static readonly List<Rigidbody> bodies = new List<Rigidbody>();
        static readonly List<Joint> joints = new List<Joint>();
        static readonly HashSet<(int, int)> ignoredPairs = new HashSet<(int, int)>();
        static Dictionary<(int, int, bool), ContactInfo> contacts = new Dictionary<(int, int, bool), ContactInfo>();
        internal static int stepCount;

        sealed class ContactInfo
        {
            public Collider first, second;
            public bool trigger;
            public Vector3 point, normal;
            // A contact a moving body made (Contacts.cs): its velocity before the contact.
            public Rigidbody sweptBody;
            public Vector3 impact;
        }

        public static Vector3 gravity { get; set; } = defaultGravity;

        // ---- registry ----
        internal static void Register(Collider c)
        {
            colliders.Add(c);
        }

        internal static void Register(Rigidbody rb)
        {
            bodies.Add(rb);
        }

        internal static void Register(Joint j)
        {
            joints.Add(j);
        }

        static List<Collider> LiveColliders()
        {
            colliders.RemoveAll(c => c.destroyed);
            return colliders.Where(c => c.IsLive).ToList();
        }

        static (int, int) PairKey(Collider a, Collider b)
        {
            int ia = a.GetInstanceID(), ib = b.GetInstanceID();
            return ia < ib ? (ia, ib) : (ib, ia);
        }

        public static void IgnoreCollision(Collider collider1, Collider collider2)
        {
            IgnoreCollision(collider1, collider2, true);
        }

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore)
        {
            if (collider1 == null || collider2 == null)
            {
                return;
            }
            if (ignore)
            {
                // The pair stays ignored until IgnoreCollision with ignore false or ResetState
                // removes it. In Unity, the ignore is lost once either collider is deactivated.
                ignoredPairs.Add(PairKey(collider1, collider2));
            }
            else
            {
                ignoredPairs.Remove(PairKey(collider1, collider2));
            }
        }

        // ---- queries (rays hit triggers too, as Unity's default; a ray that starts inside a collider does not hit it) ----
        internal static bool RaycastCore(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, bool hitTriggers,
            out RaycastHit hit, List<RaycastHit> all)
        {
            hit = new RaycastHit();
            float len = direction.magnitude;
            if (len < 1e-12f || maxDistance < 0f || float.IsNaN(maxDistance))
            {
                return false;
            }
            Vector3 dir = direction / len;
            bool found = false;
            float best = float.PositiveInfinity;
            foreach (Collider c in LiveColliders())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0 || (c.isTrigger && !hitTriggers) || c is WheelCollider)
                {
                    continue;
                }
                float d;
                Vector3 n;
                if (!c.RaycastShape(origin, dir, maxDistance, out d, out n))
                {
                    continue;
                }
                RaycastHit h = new RaycastHit { point = origin + dir * d, normal = n, distance = d, m_Collider = c };
                if (all != null)
                {
                    all.Add(h);
                }
                if (d < best)
                {
                    best = d;
                    hit = h;
                    found = true;
                }
            }
            return found;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            // Triggers are always hit here. Unity follows Physics.queriesHitTriggers, which
            // defaults to hitting them but can be turned off.
            return RaycastCore(origin, direction, maxDistance, layerMask, true, out hitInfo, null);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return RaycastCore(ray.origin, ray.direction, maxDistance, layerMask, true, out hitInfo, null);
        }

        public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers)
        {
            RaycastHit hit;
            return Linecast(start, end, out hit, layerMask);
        }

        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers)
        {
            Vector3 d = end - start;
            return RaycastCore(start, d, d.magnitude, layerMask, true, out hitInfo, null);
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers)
        {
            PhysShape sphere = PhysShape.Capsule(position, position, radius);
            Bounds sb = sphere.AABB();
            List<Collider> result = new List<Collider>();
            foreach (Collider c in LiveColliders())
            {
                Bounds b;
                if ((layerMask & (1 << c.gameObject.layer)) != 0 && !(c is WheelCollider) && c.GetBounds(out b) && b.Intersects(sb) && c.OverlapsShape(sphere))
                {
                    result.Add(c);
                }
            }
            return result.ToArray();
        }

        // ---- simulation, called by the frame loop after FixedUpdate ----
        internal static void Simulate(float dt)
        {
            stepCount++;
            bodies.RemoveAll(b => b.destroyed);
            joints.RemoveAll(j => j.destroyed);
            CollectStatics(LiveColliders());
            Joint[] liveJoints = joints.ToArray();
            foreach (Joint j in liveJoints)
            {
                j.CaptureIfNeeded();
            }
            foreach (Rigidbody rb in bodies.ToArray())
            {
                if (!rb.destroyed && rb.gameObject != null && rb.gameObject.activeInHierarchy)
                {
                    rb.Integrate(dt);
                }
            }
            ApplyJoints(liveJoints);
            if (bodies.Count > 0 || contacts.Count > 0)
            {
                UpdateContacts();
            }
        }

        // A joint is applied after the joints of the body it hangs on, so chains follow their first link.
        static void ApplyJoints(Joint[] list)
        {
            Dictionary<Rigidbody, List<Joint>> byBody = new Dictionary<Rigidbody, List<Joint>>();
            foreach (Joint j in list)
            {
                if (j.Active)
                {
                    Rigidbody b = j.Body;
                    List<Joint> l;
                    if (!byBody.TryGetValue(b, out l))
                    {
                        byBody[b] = l = new List<Joint>();
                    }
                    l.Add(j);
                }
            }
            HashSet<Rigidbody> done = new HashSet<Rigidbody>();
            foreach (Rigidbody b in byBody.Keys.ToArray())
            {
                ApplyJointsOf(b, byBody, done);
            }
        }

        static void ApplyJointsOf(Rigidbody b, Dictionary<Rigidbody, List<Joint>> byBody, HashSet<Rigidbody> done)
        {
            if (!done.Add(b))
            {
                return;
            }
            foreach (Joint j in byBody[b])
            {
                if (byBody.ContainsKey(j.connectedBody))
                {
                    ApplyJointsOf(j.connectedBody, byBody, done);
                }
                j.Apply();
            }
        }

        static bool CanTouch(Collider a, Collider b, Rigidbody ra, Rigidbody rb)
        {
            if (ra == null && rb == null || ra != null && ra == rb)
            {
                return false;
            }
            if (ra != null && !ra.detectCollisions || rb != null && !rb.detectCollisions)
            {
                return false;
            }
            return !ignoredPairs.Contains(PairKey(a, b));
        }

        // Overlaps this step, found by sweeping the colliders' boxes along x; at least one side must have a rigidbody.
        static void UpdateContacts()
        {
            List<Collider> live = LiveColliders();
            List<(Collider c, Bounds b, Rigidbody rb)> items = new List<(Collider, Bounds, Rigidbody)>();
            foreach (Collider c in live)
            {
                Bounds b;
                if (!(c is WheelCollider) && c.GetBounds(out b))
                {
                    items.Add((c, b, c.attachedRigidbody));
                }
            }
            items.Sort((p, q) => p.b.min.x.CompareTo(q.b.min.x));
            Dictionary<(int, int, bool), ContactInfo> now = new Dictionary<(int, int, bool), ContactInfo>();
            for (int i = 0; i < items.Count; i++)
            {
                var a = items[i];
                float maxX = a.b.max.x;
                for (int k = i + 1; k < items.Count && items[k].b.min.x <= maxX; k++)
                {
                    var b = items[k];
                    if (!a.b.Intersects(b.b) || !CanTouch(a.c, b.c, a.rb, b.rb))
                    {
                        continue;
                    }
                    bool trigger = a.c.isTrigger || b.c.isTrigger;
                    if (!trigger && !(a.rb != null && !a.rb.isKinematic) && !(b.rb != null && !b.rb.isKinematic))
                    {
                        continue;
                    }
                    if (!a.c.Overlaps(b.c))
                    {
                        continue;
                    }
                    Collider first = a.c, second = b.c;
                    if (first.GetInstanceID() > second.GetInstanceID())
                    {
                        first = b.c;
                        second = a.c;
                    }
                    ContactInfo info = new ContactInfo { first = first, second = second, trigger = trigger };
                    if (!trigger)
                    {
                        if (first is TerrainCollider)
                        {
                            Contact(second, first, out info.point, out info.normal);
                            info.normal = -info.normal;
                        }
                        else
                        {
                            Contact(first, second, out info.point, out info.normal);
                        }
                    }
                    now[(first.GetInstanceID(), second.GetInstanceID(), trigger)] = info;
                }
            }
            foreach (ContactInfo touch in touches)
            {
                now[(touch.first.GetInstanceID(), touch.second.GetInstanceID(), false)] = touch;
            }
            touches.Clear();
            Dictionary<(int, int, bool), ContactInfo> before = contacts;
            contacts = now;
            List<Action> messages = new List<Action>();
            foreach (var pair in now)
            {
                QueuePair(messages, pair.Value, before.ContainsKey(pair.Key) ? "Stay" : "Enter");
            }
            foreach (var pair in before)
            {
                // Like Unity, a collider that was destroyed, disabled or deactivated sends no Exit.
                if (!now.ContainsKey(pair.Key) && pair.Value.first.IsLive && pair.Value.second.IsLive)
                {
                    QueuePair(messages, pair.Value, "Exit");
                }
            }
            foreach (Action m in messages)
            {
                m();
            }
        }

        // Contact point midway between the shapes' nearest points (on a terrain: the ground under the other shape); the normal points from b to a.
        static void Contact(Collider a, Collider b, out Vector3 point, out Vector3 normal)
        {
            Vector3 ca = a.ShapeCenter;
            Vector3 onB = b.ClosestPointTo(ca);
            TerrainCollider terrain = b as TerrainCollider;
            if (terrain != null)
            {
                point = onB;
                normal = terrain.NormalAt(onB.x, onB.z);
                return;
            }
            Vector3 onA = a.ClosestPointTo(onB);
            point = (onA + onB) * 0.5f;
            Vector3 n = ca - onB;
            if (n.sqrMagnitude < 1e-10f)
            {
                n = ca - b.ShapeCenter;
            }
            normal = n.sqrMagnitude < 1e-10f ? Vector3.up : n.normalized;
        }

        static void QueuePair(List<Action> messages, ContactInfo info, string phase)
        {
            Collider a = info.first, b = info.second;
            if (info.trigger)
            {
                messages.Add(() => SendTrigger(a, b, "OnTrigger" + phase));
                messages.Add(() => SendTrigger(b, a, "OnTrigger" + phase));
            }
            else
            {
                messages.Add(() => SendCollision(a, b, info.point, info.normal, "OnCollision" + phase, info));
                messages.Add(() => SendCollision(b, a, info.point, -info.normal, "OnCollision" + phase, info));
            }
        }

        // Trigger messages go to the collider's GameObject and to its rigidbody's GameObject.
        static void SendTrigger(Collider self, Collider other, string method)
        {
            if (self.destroyed || other.destroyed)
            {
                return;
            }
            GameObject go = self.gameObject;
            Rigidbody rb = self.attachedRigidbody;
            SendTo(go, method, other);
            if (rb != null && rb.gameObject != go)
            {
                SendTo(rb.gameObject, method, other);
            }
        }

        // Collision messages go to the rigidbody's GameObject (or the collider's, without one).
        static void SendCollision(Collider self, Collider other, Vector3 point, Vector3 normal, string method, ContactInfo info)
        {
            if (self.destroyed || other.destroyed)
            {
                return;
            }
            Rigidbody mine = self.attachedRigidbody, theirs = other.attachedRigidbody;
            Vector3 vMine = mine != null ? mine.GetPointVelocity(point) : Vector3.zero;
            Vector3 vTheirs = theirs != null ? theirs.GetPointVelocity(point) : Vector3.zero;
            if (info.sweptBody != null)
            {
                vMine = mine == info.sweptBody ? info.impact : Vector3.zero;
                vTheirs = theirs == info.sweptBody ? info.impact : Vector3.zero;
            }
            // Each Collision carries exactly one contact point, where Unity can report several
            // points for one touching pair.
            Collision collision = new Collision
            {
                m_Collider = other,
                m_RelativeVelocity = vTheirs - vMine,
                m_Contacts = new[] { new ContactPoint { m_Point = point, m_Normal = normal, m_ThisCollider = self, m_OtherCollider = other } }
            };
            SendTo(mine != null ? mine.gameObject : self.gameObject, method, collision);
        }

        // To every MonoBehaviour, enabled or not (as Unity does); a message that returns IEnumerator runs as a coroutine.
        static void SendTo(GameObject go, string method, object arg)
        {
            if (go == null)
            {
                return;
            }
            foreach (Component c in go.GetComponents(typeof(MonoBehaviour)))
            {
                if (c.destroyed)
                {
                    continue;
                }
                IEnumerator routine = EngineLoop.InvokeWithResult(c, method, arg) as IEnumerator;
                if (routine != null)
                {
                    EngineLoop.StartCoroutine((MonoBehaviour)c, routine, method);
                }
            }
        }

        internal static void ResetState()
        {
            colliders.Clear();
            bodies.Clear();
            joints.Clear();
            ignoredPairs.Clear();
            contacts = new Dictionary<(int, int, bool), ContactInfo>();
            statics.Clear();
            touches.Clear();
            gravity = defaultGravity;
            stepCount = 0;
        }
    }
}
