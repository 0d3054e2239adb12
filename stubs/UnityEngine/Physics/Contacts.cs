// Stand-in for Unity's contact handling (UnityEngine): a plain contact, not a solver. A body that meets a static collider (one without a rigidbody) on its way through a step stops at its surface and keeps the motion along it; a body resting on one is held at its surface. Wheels hold the body too, are grounded while they touch and brake along the surface with their brakeTorque; a body resting on other colliders slides with friction. A resting body's weight holds it from turning into the surface about the points it rests on (up to its moment about them). No bounce.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class Physics
    {
        // The gap a held body keeps from a surface.
        const float Skin = 0.01f;
        // Sliding friction (Unity's default material).
        const float Friction = 0.6f;

        static readonly List<Collider> statics = new List<Collider>();
        // The contacts the moving bodies made this step, with their velocity before the contact.
        static readonly List<ContactInfo> touches = new List<ContactInfo>();

        struct Solid
        {
            public Collider collider;
            // Corners of the collider's box, from the body's position.
            public Vector3[] corners;
        }

        static void CollectStatics(List<Collider> live)
        {
            statics.Clear();
            foreach (Collider c in live)
            {
                if (!c.isTrigger && !(c is WheelCollider) && c.attachedRigidbody == null)
                {
                    statics.Add(c);
                }
            }
        }

        // The body, turned already, goes from 'from' to 'to' this step: where it ends, and its velocity after the contacts.
        internal static Vector3 Move(Rigidbody rb, Vector3 from, Vector3 to, ref Vector3 velocity, float dt)
        {
            if (statics.Count == 0 || !rb.detectCollisions)
            {
                return to;
            }
            List<Solid> solids = Solids(rb, from);
            List<Collider> near = Near(solids, from, to - from);
            if (near.Count == 0)
            {
                return to;
            }
            Vector3 impact = velocity;
            Vector3 pos = from;
            List<Vector3> normals = new List<Vector3>();
            // Out of a surface it sank into (turning, a teleport, rounding).
            for (int i = 0; i < 4; i++)
            {
                Vector3 n;
                float depth;
                if (!Deepest(solids, near, pos, out n, out depth))
                {
                    break;
                }
                pos += n * (depth + Skin);
                Stop(ref velocity, n, normals);
            }
            // Along the way, sliding on what it meets.
            Vector3 rest = to - from;
            for (int i = 0; i < 3 && rest.sqrMagnitude > 1e-12f; i++)
            {
                float len = rest.magnitude;
                Vector3 dir = rest / len;
                Vector3 n;
                float d;
                if (!FirstHit(solids, near, pos, dir, len, out n, out d))
                {
                    pos += rest;
                    break;
                }
                pos += dir * d + n * Skin;
                Stop(ref velocity, n, normals);
                rest = dir * (len - d);
                rest -= n * Math.Min(0f, Vector3.Dot(rest, n));
            }
            // Resting: what lies just below counts as touched in a step it was not met.
            if (normals.Count == 0)
            {
                normals.Add(Vector3.up);
            }
            Touch(rb, solids, near, pos, normals, impact, ref velocity, dt);
            return pos;
        }

        static List<Solid> Solids(Rigidbody rb, Vector3 from)
        {
            List<Solid> solids = new List<Solid>();
            foreach (Collider c in rb.gameObject.GetComponentsInChildren<Collider>())
            {
                PhysShape s;
                if (c.isTrigger || !c.IsLive || !(c.attachedRigidbody == rb) || !c.GetShape(out s))
                {
                    continue;
                }
                Vector3[] corners = s.Corners();
                for (int i = 0; i < corners.Length; i++)
                {
                    corners[i] -= from;
                }
                solids.Add(new Solid { collider = c, corners = corners });
            }
            return solids;
        }

        // The static colliders within reach of the body's way this step.
        static List<Collider> Near(List<Solid> solids, Vector3 from, Vector3 move)
        {
            List<Collider> near = new List<Collider>();
            if (solids.Count == 0)
            {
                return near;
            }
            Bounds reach = new Bounds(from + solids[0].corners[0], Vector3.zero);
            foreach (Solid s in solids)
            {
                foreach (Vector3 c in s.corners)
                {
                    reach.Encapsulate(from + c);
                    reach.Encapsulate(from + c + move);
                }
            }
            reach.Expand(1f);
            foreach (Collider c in statics)
            {
                Bounds b;
                if (!c.destroyed && c.IsLive && c.GetBounds(out b) && b.Intersects(reach))
                {
                    near.Add(c);
                }
            }
            return near;
        }

        static bool Ignored(Collider a, Collider b)
        {
            return ignoredPairs.Contains(PairKey(a, b));
        }

        // Each corner of the body at pos with each static collider it may meet.
        static IEnumerable<(Collider other, Vector3 corner)> Corners(List<Solid> solids, List<Collider> near, Vector3 pos)
        {
            foreach (Solid s in solids)
            {
                foreach (Collider other in near)
                {
                    if (!Ignored(s.collider, other))
                    {
                        foreach (Vector3 c in s.corners)
                        {
                            yield return (other, pos + c);
                        }
                    }
                }
            }
        }

        static bool Deepest(List<Solid> solids, List<Collider> near, Vector3 pos, out Vector3 normal, out float depth)
        {
            normal = Vector3.zero;
            depth = -1f;
            foreach (var (other, corner) in Corners(solids, near, pos))
            {
                Vector3 n;
                float d;
                if (other.Inside(corner, out n, out d) && d > depth)
                {
                    depth = d;
                    normal = n;
                }
            }
            return depth >= 0f;
        }

        static bool FirstHit(List<Solid> solids, List<Collider> near, Vector3 pos, Vector3 dir, float len, out Vector3 normal, out float distance)
        {
            normal = Vector3.zero;
            distance = float.PositiveInfinity;
            foreach (var (other, corner) in Corners(solids, near, pos))
            {
                float d;
                Vector3 n;
                if (other.RaycastShape(corner, dir, len, out d, out n) && d < distance && Vector3.Dot(n, dir) < 0f)
                {
                    distance = d;
                    normal = n;
                }
            }
            return distance <= len;
        }

        // No motion into the surface is left.
        static void Stop(ref Vector3 velocity, Vector3 n, List<Vector3> normals)
        {
            velocity -= n * Math.Min(0f, Vector3.Dot(velocity, n));
            foreach (Vector3 m in normals)
            {
                if (Vector3.Dot(m, n) > 0.999f)
                {
                    return;
                }
            }
            normals.Add(n);
        }

        // Which of the body's colliders touch which surfaces where it stopped: wheels are grounded and brake, the others make collision contacts and, with no wheel on that surface, slide with friction; the body's weight on those points holds its turning into the surface.
        static void Touch(Rigidbody rb, List<Solid> solids, List<Collider> near, Vector3 pos, List<Vector3> normals, Vector3 impact, ref Vector3 velocity, float dt)
        {
            Vector3 com = rb.rotation * rb.centerOfMass;
            foreach (Vector3 n in normals)
            {
                float brake = 0f;
                bool wheels = false, sliding = false;
                List<Vector3> points = new List<Vector3>();
                foreach (Solid s in solids)
                {
                    foreach (Collider other in near)
                    {
                        Vector3 point = Vector3.zero;
                        int count = 0;
                        foreach (Vector3 c in s.corners)
                        {
                            Vector3 m;
                            float d;
                            if (other.Inside(pos + c - n * (2f * Skin), out m, out d))
                            {
                                point += pos + c;
                                count++;
                            }
                        }
                        if (count == 0 || Ignored(s.collider, other))
                        {
                            continue;
                        }
                        points.Add(point / count - pos - com);
                        WheelCollider wheel = s.collider as WheelCollider;
                        if (wheel != null)
                        {
                            wheel.groundedStep = stepCount;
                            brake += wheel.brakeTorque / Math.Max(wheel.radius, 0.01f);
                            wheels = true;
                            continue;
                        }
                        sliding = true;
                        bool bodyFirst = s.collider.GetInstanceID() < other.GetInstanceID();
                        touches.Add(new ContactInfo
                        {
                            first = bodyFirst ? s.collider : other,
                            second = bodyFirst ? other : s.collider,
                            point = point / count,
                            normal = bodyFirst ? n : -n,
                            sweptBody = rb,
                            impact = impact,
                        });
                    }
                }
                rb.HoldOn(points, n, dt);
                // On its wheels a body rolls (and brakes); on anything else it slides with friction.
                Vector3 along = velocity - n * Vector3.Dot(velocity, n);
                float slow = wheels ? brake / rb.mass * dt : sliding ? Friction * Math.Abs(Vector3.Dot(gravity, n)) * dt : 0f;
                velocity -= along.magnitude <= slow ? along : along.normalized * slow;
            }
        }
    }
}
