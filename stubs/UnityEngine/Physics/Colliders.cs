// Stand-in for Unity's colliders and PhysicMaterial (UnityEngine): simple shapes (box, sphere, capsule, mesh bounds, terrain heightfield, wheel) for queries, triggers and contacts.
using System;

namespace UnityEngine
{
    public class Collider : Component
    {
        bool enabledValue = true;
        PhysicMaterial sharedMaterialValue;

        public Collider()
        {
            Physics.Register(this);
        }

        public bool enabled
        {
            get { return enabledValue; }
            set { enabledValue = value; }
        }

        public bool isTrigger { get; set; }

        public PhysicMaterial sharedMaterial
        {
            get { return sharedMaterialValue; }
            set { sharedMaterialValue = value; }
        }

        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Rigidbody rb = t.gameObject.GetComponent<Rigidbody>();
                    if (rb != null)
                    {
                        return rb;
                    }
                }
                return null;
            }
        }

        // World AABB; empty when the collider is disabled or inactive, as in Unity.
        public Bounds bounds
        {
            get
            {
                Bounds b;
                return IsLive && GetBounds(out b) ? b : new Bounds();
            }
        }

        public Vector3 ClosestPointOnBounds(Vector3 position)
        {
            return bounds.ClosestPoint(position);
        }

        internal bool IsLive
        {
            get { return !destroyed && enabledValue && gameObject != null && gameObject.activeInHierarchy; }
        }

        // The collider's geometry in world space; false when it has none.
        internal virtual bool GetShape(out PhysShape shape)
        {
            shape = new PhysShape();
            return false;
        }

        internal virtual bool GetBounds(out Bounds b)
        {
            PhysShape s;
            if (GetShape(out s))
            {
                b = s.AABB();
                return true;
            }
            b = new Bounds();
            return false;
        }

        internal virtual bool RaycastShape(Vector3 origin, Vector3 dir, float maxDistance, out float distance, out Vector3 normal)
        {
            PhysShape s;
            if (GetShape(out s))
            {
                return s.Raycast(origin, dir, maxDistance, out distance, out normal);
            }
            distance = 0f;
            normal = Vector3.zero;
            return false;
        }

        internal virtual bool OverlapsShape(PhysShape other)
        {
            PhysShape s;
            return GetShape(out s) && PhysShape.Overlap(s, other);
        }

        // Whether p lies inside the shape, and the way out of it (the nearest surface) with its depth.
        internal virtual bool Inside(Vector3 p, out Vector3 normal, out float depth)
        {
            PhysShape s;
            if (GetShape(out s))
            {
                return s.Penetration(p, out normal, out depth);
            }
            normal = Vector3.zero;
            depth = 0f;
            return false;
        }

        internal virtual bool Overlaps(Collider other)
        {
            PhysShape s;
            return GetShape(out s) && other.OverlapsShape(s);
        }

        internal virtual Vector3 ClosestPointTo(Vector3 p)
        {
            PhysShape s;
            return GetShape(out s) ? s.ClosestPoint(p) : transform.position;
        }

        internal Vector3 ShapeCenter
        {
            get
            {
                Bounds b;
                return GetBounds(out b) ? b.center : transform.position;
            }
        }

        internal static float MaxAbs(Vector3 v)
        {
            return Math.Max(Math.Abs(v.x), Math.Max(Math.Abs(v.y), Math.Abs(v.z)));
        }

        internal static Vector3 Abs(Vector3 v)
        {
            return new Vector3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z));
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal override bool GetShape(out PhysShape shape)
        {
            Transform t = transform;
            shape = PhysShape.Box(t.TransformPoint(center), t.rotation, Vector3.Scale(size * 0.5f, Abs(t.lossyScale)));
            return true;
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        internal override bool GetShape(out PhysShape shape)
        {
            Transform t = transform;
            Vector3 c = t.TransformPoint(center);
            shape = PhysShape.Capsule(c, c, radius * MaxAbs(t.lossyScale));
            return true;
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;

        internal override bool GetShape(out PhysShape shape)
        {
            Transform t = transform;
            Vector3 s = Abs(t.lossyScale);
            int dir = Mathf.Clamp(direction, 0, 2);
            float radial = Math.Max(s[(dir + 1) % 3], s[(dir + 2) % 3]);
            float r = radius * radial;
            float halfSeg = Math.Max(0f, height * s[dir] * 0.5f - r);
            Vector3 axis = Vector3.zero;
            axis[dir] = 1f;
            Vector3 c = t.TransformPoint(center);
            Vector3 a = t.rotation * axis * halfSeg;
            shape = PhysShape.Capsule(c - a, c + a, r);
            return true;
        }
    }

    // Uses the mesh's bounds as an oriented box.
    public class MeshCollider : Collider
    {
        Mesh meshValue;
        bool meshChosen;

        public bool convex { get; set; }
        public bool smoothSphereCollisions { get; set; }

        // Like Unity, a MeshCollider without a mesh takes the one of the MeshFilter next to it.
        public Mesh sharedMesh
        {
            get
            {
                if (!meshChosen && gameObject != null)
                {
                    meshChosen = true;
                    MeshFilter mf = gameObject.GetComponent<MeshFilter>();
                    if (mf != null)
                    {
                        meshValue = mf.sharedMesh;
                    }
                }
                return meshValue;
            }
            set
            {
                meshChosen = true;
                meshValue = value;
            }
        }

        public Mesh mesh
        {
            get { return sharedMesh; }
            set { sharedMesh = value; }
        }

        /// <summary>
        /// Unlike Unity, which tests a MeshCollider against the mesh's triangles (or their convex
        /// hull when convex is set), this stub tests against the mesh's bounding box only, so
        /// convex and smoothSphereCollisions change nothing here.
        /// </summary>
        internal override bool GetShape(out PhysShape shape)
        {
            Mesh m = sharedMesh;
            if (m == null)
            {
                shape = new PhysShape();
                return false;
            }
            Transform t = transform;
            Bounds b = m.bounds;
            shape = PhysShape.Box(t.TransformPoint(b.center), t.rotation, Vector3.Scale(b.extents, Abs(t.lossyScale)));
            return true;
        }
    }

    // A wheel: a ball of its radius at its center that holds its body on the static colliders (Physics.Move), grounded while it touches one, braking along it with brakeTorque; no suspension. Wheels take no part in raycasts, triggers or collision messages.
    public class WheelCollider : Collider
    {
        internal int groundedStep = -1;

        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float suspensionDistance { get; set; } = 0.3f;
        public float brakeTorque { get; set; }

        public bool isGrounded
        {
            get { return IsLive && groundedStep == Physics.stepCount; }
        }

        /// <summary>
        /// The shape is an axis-aligned cube with a half-size of radius. It ignores the transform's
        /// rotation and scale, and suspensionDistance is only stored. Unity's WheelCollider instead
        /// casts along its suspension, whose length suspensionDistance sets.
        /// </summary>
        internal override bool GetShape(out PhysShape shape)
        {
            shape = PhysShape.Box(transform.TransformPoint(center), Quaternion.identity, Vector3.one * radius);
            return true;
        }
    }

    // The terrain's heightfield: rays march over TerrainData heights; overlaps compare a shape's lowest point with the height under it.
    public class TerrainCollider : Collider
    {
        TerrainData data;

        public TerrainData terrainData
        {
            get
            {
                if (data == null && gameObject != null)
                {
                    Terrain t = gameObject.GetComponent<Terrain>();
                    if (t != null)
                    {
                        return t.terrainData;
                    }
                }
                return data;
            }
            set { data = value; }
        }

        internal override bool GetBounds(out Bounds b)
        {
            TerrainData d = terrainData;
            if (d == null)
            {
                b = new Bounds();
                return false;
            }
            Vector3 size = d.size;
            b = new Bounds(transform.position + size * 0.5f, size);
            return true;
        }

        internal override bool GetShape(out PhysShape shape)
        {
            Bounds b;
            bool ok = GetBounds(out b);
            shape = PhysShape.Box(b.center, Quaternion.identity, b.extents);
            return ok;
        }

        float HeightAt(TerrainData d, Vector3 origin, float x, float z)
        {
            Vector3 size = d.size;
            float u = size.x != 0f ? Mathf.Clamp01((x - origin.x) / size.x) : 0f;
            float v = size.z != 0f ? Mathf.Clamp01((z - origin.z) / size.z) : 0f;
            return origin.y + d.GetInterpolatedHeight(u, v);
        }

        internal Vector3 NormalAt(float x, float z)
        {
            TerrainData d = terrainData;
            Vector3 o = transform.position;
            float e = Math.Max(0.01f, d.size.x / Math.Max(1, d.heightmapResolution - 1));
            float dx = HeightAt(d, o, x + e, z) - HeightAt(d, o, x - e, z);
            float dz = HeightAt(d, o, x, z + e) - HeightAt(d, o, x, z - e);
            return new Vector3(-dx, 2f * e, -dz).normalized;
        }

        internal override bool RaycastShape(Vector3 origin, Vector3 dir, float maxDistance, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            Bounds b;
            if (!GetBounds(out b))
            {
                return false;
            }
            TerrainData d = terrainData;
            Vector3 o = transform.position;
            float t0 = 0f;
            if (!b.Contains(origin))
            {
                float enter;
                if (!b.IntersectRay(new Ray(origin, dir), out enter))
                {
                    return false;
                }
                t0 = Math.Max(0f, enter);
            }
            // Leaving the box: the far slab distance.
            float t1 = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(dir[i]) > 1e-9f)
                {
                    float a = (b.min[i] - origin[i]) / dir[i], c = (b.max[i] - origin[i]) / dir[i];
                    t1 = Math.Min(t1, Math.Max(a, c));
                }
            }
            t1 = Math.Min(t1, maxDistance);
            if (t1 < t0)
            {
                return false;
            }
            Func<float, float> above = t =>
            {
                Vector3 p = origin + dir * t;
                return p.y - HeightAt(d, o, p.x, p.z);
            };
            if (above(t0) < 0f)
            {
                return false;
            }
            float cell = Math.Max(0.01f, Math.Min(d.size.x, d.size.z) / Math.Max(1, d.heightmapResolution - 1));
            float step = Math.Max(cell * 0.5f, (t1 - t0) / 4096f);
            float prev = t0;
            for (float t = t0 + step; ; t += step)
            {
                bool last = t >= t1;
                if (last)
                {
                    t = t1;
                }
                if (above(t) <= 0f)
                {
                    float lo = prev, hi = t;
                    for (int i = 0; i < 24; i++)
                    {
                        float mid = (lo + hi) * 0.5f;
                        if (above(mid) > 0f)
                        {
                            lo = mid;
                        }
                        else
                        {
                            hi = mid;
                        }
                    }
                    distance = hi;
                    Vector3 hp = origin + dir * hi;
                    normal = NormalAt(hp.x, hp.z);
                    return true;
                }
                if (last)
                {
                    return false;
                }
                prev = t;
            }
        }

        internal override bool OverlapsShape(PhysShape other)
        {
            Bounds b, ob = other.AABB();
            if (!GetBounds(out b) || !b.Intersects(ob))
            {
                return false;
            }
            Vector3 c = b.ClosestPoint(ob.center);
            return ob.min.y <= HeightAt(terrainData, transform.position, c.x, c.z);
        }

        internal override bool Inside(Vector3 p, out Vector3 normal, out float depth)
        {
            Bounds b;
            normal = Vector3.up;
            depth = 0f;
            if (!GetBounds(out b) || p.x < b.min.x || p.x > b.max.x || p.z < b.min.z || p.z > b.max.z || p.y < b.min.y)
            {
                return false;
            }
            depth = HeightAt(terrainData, transform.position, p.x, p.z) - p.y;
            normal = NormalAt(p.x, p.z);
            return depth >= 0f;
        }

        internal override bool Overlaps(Collider other)
        {
            PhysShape s;
            if (other is TerrainCollider || !other.GetShape(out s))
            {
                return false;
            }
            return OverlapsShape(s);
        }

        internal override Vector3 ClosestPointTo(Vector3 p)
        {
            Bounds b;
            if (!GetBounds(out b))
            {
                return transform.position;
            }
            Vector3 c = b.ClosestPoint(p);
            float h = HeightAt(terrainData, transform.position, c.x, c.z);
            return p.y <= h && b.Contains(p) ? p : new Vector3(c.x, h, c.z);
        }
    }

    /// <summary>
    /// Unity's PhysicMaterial carries friction and bounciness settings; this one holds only a name.
    /// </summary>
    public class PhysicMaterial : Object
    {
        public PhysicMaterial()
        {
        }

        public PhysicMaterial(string name)
        {
            this.name = name;
        }
    }
}
