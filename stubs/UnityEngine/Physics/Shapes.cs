// Stand-in for the geometry inside Unity's physics engine (UnityEngine): oriented boxes and capsules (a sphere is a capsule with no segment) for raycasts and overlap tests.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Builds oriented boxes from a rotation and half extents, and capsules from a segment and
    /// radius; only the fields of the chosen kind are set, so a capsule's axes and half extents,
    /// and a box's segment and radius, stay zero. Box queries project a point onto the three axes
    /// (ToLocal) and so rely on them being unit length and at right angles, as a rotation gives
    /// them; capsule queries go through ClosestOnSegment. ToBox wraps a capsule in a box along its
    /// segment, which lets Corners serve both kinds. Overlap chooses by kind: two capsules compare
    /// the squared segment distance with the summed radii, two boxes run a separating-axis test
    /// over 15 axes, and a mixed pair alternates closest points. Raycast uses slabs for a box and,
    /// for a capsule, the nearest hit among its side and its two end spheres.
    /// </summary>
    internal struct PhysShape
    {
        public bool isBox;
        // Box: center, unit axes, half extents.
        public Vector3 center, ax, ay, az, half;
        // Capsule: segment p0..p1 and radius.
        public Vector3 p0, p1;
        public float radius;

        public static PhysShape Box(Vector3 center, Quaternion rot, Vector3 half)
        {
            PhysShape s = new PhysShape();
            s.isBox = true;
            s.center = center;
            s.ax = rot * Vector3.right;
            s.ay = rot * Vector3.up;
            s.az = rot * Vector3.forward;
            s.half = new Vector3(Math.Abs(half.x), Math.Abs(half.y), Math.Abs(half.z));
            return s;
        }

        public static PhysShape Capsule(Vector3 p0, Vector3 p1, float radius)
        {
            PhysShape s = new PhysShape();
            s.p0 = p0;
            s.p1 = p1;
            s.center = (p0 + p1) * 0.5f;
            s.radius = Math.Abs(radius);
            return s;
        }

        public Vector3 Axis(int i)
        {
            return i == 0 ? ax : i == 1 ? ay : az;
        }

        public Bounds AABB()
        {
            if (isBox)
            {
                Vector3 e = new Vector3(
                    Math.Abs(ax.x) * half.x + Math.Abs(ay.x) * half.y + Math.Abs(az.x) * half.z,
                    Math.Abs(ax.y) * half.x + Math.Abs(ay.y) * half.y + Math.Abs(az.y) * half.z,
                    Math.Abs(ax.z) * half.x + Math.Abs(ay.z) * half.y + Math.Abs(az.z) * half.z);
                return new Bounds(center, e * 2f);
            }
            Bounds b = new Bounds(p0, Vector3.zero);
            b.Encapsulate(p1);
            b.Expand(radius * 2f);
            return b;
        }

        // The oriented box around the shape (a capsule's box lies along its segment).
        public PhysShape ToBox()
        {
            if (isBox)
            {
                return this;
            }
            Vector3 d = p1 - p0;
            float len = d.magnitude;
            Quaternion rot = len > 1e-6f ? Quaternion.FromToRotation(Vector3.up, d / len) : Quaternion.identity;
            return Box(center, rot, new Vector3(radius, len * 0.5f + radius, radius));
        }

        public Vector3[] Corners()
        {
            PhysShape b = ToBox();
            Vector3[] c = new Vector3[8];
            for (int i = 0; i < 8; i++)
            {
                c[i] = b.center + b.ax * ((i & 1) != 0 ? b.half.x : -b.half.x) + b.ay * ((i & 2) != 0 ? b.half.y : -b.half.y)
                    + b.az * ((i & 4) != 0 ? b.half.z : -b.half.z);
            }
            return c;
        }

        Vector3 ToLocal(Vector3 p)
        {
            Vector3 d = p - center;
            return new Vector3(Vector3.Dot(d, ax), Vector3.Dot(d, ay), Vector3.Dot(d, az));
        }

        public bool Contains(Vector3 p)
        {
            if (isBox)
            {
                Vector3 l = ToLocal(p);
                return Math.Abs(l.x) <= half.x && Math.Abs(l.y) <= half.y && Math.Abs(l.z) <= half.z;
            }
            return (ClosestOnSegment(p0, p1, p) - p).sqrMagnitude <= radius * radius;
        }

        // Inside: the way out through the nearest face (box) or from the segment (capsule), and how deep p is.
        public bool Penetration(Vector3 p, out Vector3 normal, out float depth)
        {
            normal = Vector3.up;
            depth = 0f;
            if (!Contains(p))
            {
                return false;
            }
            if (isBox)
            {
                Vector3 l = ToLocal(p);
                depth = float.PositiveInfinity;
                for (int i = 0; i < 3; i++)
                {
                    float d = half[i] - Math.Abs(l[i]);
                    if (d < depth)
                    {
                        depth = d;
                        normal = Axis(i) * (l[i] < 0f ? -1f : 1f);
                    }
                }
                return true;
            }
            Vector3 q = ClosestOnSegment(p0, p1, p);
            float m = (p - q).magnitude;
            if (m > 1e-6f)
            {
                normal = (p - q) / m;
            }
            depth = radius - m;
            return true;
        }

        // The point of the shape nearest to p (p itself when inside).
        public Vector3 ClosestPoint(Vector3 p)
        {
            if (isBox)
            {
                Vector3 l = ToLocal(p);
                l = new Vector3(Mathf.Clamp(l.x, -half.x, half.x), Mathf.Clamp(l.y, -half.y, half.y), Mathf.Clamp(l.z, -half.z, half.z));
                return center + ax * l.x + ay * l.y + az * l.z;
            }
            Vector3 q = ClosestOnSegment(p0, p1, p);
            Vector3 d = p - q;
            float m = d.magnitude;
            return m <= radius ? p : q + d * (radius / m);
        }

        // Ray against the surface; a ray that starts inside the shape does not hit it (as in Unity).
        public bool Raycast(Vector3 o, Vector3 dir, float maxDistance, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            if (Contains(o))
            {
                return false;
            }
            float t;
            if (isBox)
            {
                Vector3 lo = ToLocal(o);
                Vector3 ld = new Vector3(Vector3.Dot(dir, ax), Vector3.Dot(dir, ay), Vector3.Dot(dir, az));
                float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
                int axis = -1;
                float sign = 0f;
                for (int i = 0; i < 3; i++)
                {
                    if (Math.Abs(ld[i]) < 1e-9f)
                    {
                        if (Math.Abs(lo[i]) > half[i])
                        {
                            return false;
                        }
                        continue;
                    }
                    float t1 = (-half[i] - lo[i]) / ld[i];
                    float t2 = (half[i] - lo[i]) / ld[i];
                    float s = -1f;
                    if (t1 > t2)
                    {
                        float tmp = t1;
                        t1 = t2;
                        t2 = tmp;
                        s = 1f;
                    }
                    if (t1 > tMin)
                    {
                        tMin = t1;
                        axis = i;
                        sign = s;
                    }
                    tMax = Math.Min(tMax, t2);
                }
                if (axis < 0 || tMax < tMin || tMin < 0f)
                {
                    return false;
                }
                t = tMin;
                normal = Axis(axis) * sign;
            }
            else
            {
                if (!RayCapsule(o, dir, out t))
                {
                    return false;
                }
                Vector3 hp = o + dir * t;
                normal = (hp - ClosestOnSegment(p0, p1, hp)).normalized;
            }
            if (t < 0f || t > maxDistance)
            {
                return false;
            }
            distance = t;
            return true;
        }

        bool RayCapsule(Vector3 o, Vector3 d, out float t)
        {
            t = 0f;
            float best = float.PositiveInfinity;
            Vector3 ba = p1 - p0;
            float baba = Vector3.Dot(ba, ba);
            if (baba > 1e-12f)
            {
                Vector3 oc = o - p0;
                float bard = Vector3.Dot(ba, d), baoc = Vector3.Dot(ba, oc), rdoc = Vector3.Dot(d, oc), ococ = Vector3.Dot(oc, oc);
                float a = baba - bard * bard;
                float b = baba * rdoc - baoc * bard;
                float c = baba * ococ - baoc * baoc - radius * radius * baba;
                float h = b * b - a * c;
                if (a > 1e-12f && h >= 0f)
                {
                    float tc = (-b - (float)Math.Sqrt(h)) / a;
                    float y = baoc + tc * bard;
                    if (tc >= 0f && y > 0f && y < baba)
                    {
                        best = tc;
                    }
                }
            }
            float ts;
            if (RaySphere(o, d, p0, out ts) && ts < best)
            {
                best = ts;
            }
            if (RaySphere(o, d, p1, out ts) && ts < best)
            {
                best = ts;
            }
            if (float.IsPositiveInfinity(best))
            {
                return false;
            }
            t = best;
            return true;
        }

        bool RaySphere(Vector3 o, Vector3 d, Vector3 c, out float t)
        {
            t = 0f;
            Vector3 oc = o - c;
            float b = Vector3.Dot(oc, d);
            float cc = Vector3.Dot(oc, oc) - radius * radius;
            float h = b * b - cc;
            if (h < 0f)
            {
                return false;
            }
            t = -b - (float)Math.Sqrt(h);
            return t >= 0f;
        }

        // Exact for sphere/capsule pairs and box/box (separating axes); capsule/box alternates
        // closest points between the segment and the box a few times (exact for a sphere).
        public static bool Overlap(PhysShape a, PhysShape b)
        {
            if (!a.isBox && !b.isBox)
            {
                Vector3 c1, c2;
                float d2 = SegmentSegment(a.p0, a.p1, b.p0, b.p1, out c1, out c2);
                float r = a.radius + b.radius;
                return d2 <= r * r;
            }
            if (a.isBox && b.isBox)
            {
                return BoxBox(a, b);
            }
            PhysShape box = a.isBox ? a : b;
            PhysShape cap = a.isBox ? b : a;
            Vector3 q = ClosestOnSegment(cap.p0, cap.p1, box.center);
            for (int i = 0; i < 4; i++)
            {
                Vector3 onBox = box.ClosestPoint(q);
                if ((onBox - q).sqrMagnitude <= cap.radius * cap.radius)
                {
                    return true;
                }
                q = ClosestOnSegment(cap.p0, cap.p1, onBox);
            }
            Vector3 last = box.ClosestPoint(q);
            return (last - q).sqrMagnitude <= cap.radius * cap.radius;
        }

        static bool BoxBox(PhysShape a, PhysShape b)
        {
            Vector3 t = b.center - a.center;
            Vector3[] axes = new Vector3[15];
            int n = 0;
            for (int i = 0; i < 3; i++)
            {
                axes[n++] = a.Axis(i);
                axes[n++] = b.Axis(i);
            }
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    axes[n++] = Vector3.Cross(a.Axis(i), b.Axis(j));
                }
            }
            foreach (Vector3 l in axes)
            {
                if (l.sqrMagnitude < 1e-10f)
                {
                    continue;
                }
                float ra = a.half.x * Math.Abs(Vector3.Dot(a.ax, l)) + a.half.y * Math.Abs(Vector3.Dot(a.ay, l)) + a.half.z * Math.Abs(Vector3.Dot(a.az, l));
                float rb = b.half.x * Math.Abs(Vector3.Dot(b.ax, l)) + b.half.y * Math.Abs(Vector3.Dot(b.ay, l)) + b.half.z * Math.Abs(Vector3.Dot(b.az, l));
                if (Math.Abs(Vector3.Dot(t, l)) > ra + rb)
                {
                    return false;
                }
            }
            return true;
        }

        public static Vector3 ClosestOnSegment(Vector3 a, Vector3 b, Vector3 p)
        {
            Vector3 ab = b - a;
            float l2 = Vector3.Dot(ab, ab);
            if (l2 < 1e-12f)
            {
                return a;
            }
            return a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / l2);
        }

        // Squared distance between segments p1q1 and p2q2, with the closest points (Ericson, Real-Time Collision Detection 5.1.9).
        static float SegmentSegment(Vector3 p1, Vector3 q1, Vector3 p2, Vector3 q2, out Vector3 c1, out Vector3 c2)
        {
            Vector3 d1 = q1 - p1, d2 = q2 - p2, r = p1 - p2;
            float a = Vector3.Dot(d1, d1), e = Vector3.Dot(d2, d2), f = Vector3.Dot(d2, r);
            float s, t;
            const float eps = 1e-12f;
            if (a <= eps && e <= eps)
            {
                c1 = p1;
                c2 = p2;
                return Vector3.Dot(c1 - c2, c1 - c2);
            }
            if (a <= eps)
            {
                s = 0f;
                t = Mathf.Clamp01(f / e);
            }
            else
            {
                float c = Vector3.Dot(d1, r);
                if (e <= eps)
                {
                    t = 0f;
                    s = Mathf.Clamp01(-c / a);
                }
                else
                {
                    float b = Vector3.Dot(d1, d2);
                    float denom = a * e - b * b;
                    s = denom != 0f ? Mathf.Clamp01((b * f - c * e) / denom) : 0f;
                    t = (b * s + f) / e;
                    if (t < 0f)
                    {
                        t = 0f;
                        s = Mathf.Clamp01(-c / a);
                    }
                    else if (t > 1f)
                    {
                        t = 1f;
                        s = Mathf.Clamp01((b - c) / a);
                    }
                }
            }
            c1 = p1 + d1 * s;
            c2 = p2 + d2 * t;
            return Vector3.Dot(c1 - c2, c1 - c2);
        }
    }
}
