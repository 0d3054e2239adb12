// Stand-in for Unity's GeometryUtility (UnityEngine): plain real math, only the members the game uses.
using System;

namespace UnityEngine
{
    public static class GeometryUtility
    {
        // Planes from a world-to-projection matrix (Gribb-Hartmann), normals pointing inward,
        // in Unity's order: left, right, bottom, top, near, far.
        public static Plane[] CalculateFrustumPlanes(Matrix4x4 worldToProjectionMatrix)
        {
            Plane[] planes = new Plane[6];
            CalculateFrustumPlanes(worldToProjectionMatrix, planes);
            return planes;
        }

        public static void CalculateFrustumPlanes(Matrix4x4 worldToProjectionMatrix, Plane[] planes)
        {
            if (planes == null)
            {
                throw new ArgumentNullException("planes");
            }
            if (planes.Length != 6)
            {
                throw new ArgumentException("Planes array must be of length 6.", "planes");
            }
            Vector4 r0 = worldToProjectionMatrix.GetRow(0);
            Vector4 r1 = worldToProjectionMatrix.GetRow(1);
            Vector4 r2 = worldToProjectionMatrix.GetRow(2);
            Vector4 r3 = worldToProjectionMatrix.GetRow(3);
            planes[0] = FromCoefficients(r3 + r0);
            planes[1] = FromCoefficients(r3 - r0);
            planes[2] = FromCoefficients(r3 + r1);
            planes[3] = FromCoefficients(r3 - r1);
            planes[4] = FromCoefficients(r3 + r2);
            planes[5] = FromCoefficients(r3 - r2);
        }

        private static Plane FromCoefficients(Vector4 c)
        {
            Vector3 n = new Vector3(c.x, c.y, c.z);
            float mag = n.magnitude;
            Plane p = new Plane();
            if (mag > 0f)
            {
                p.normal = n / mag;
                p.distance = c.w / mag;
            }
            return p;
        }

        // True when the box is inside or crosses every plane (not fully behind any of them).
        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            Vector3 c = bounds.center;
            Vector3 e = bounds.extents;
            for (int i = 0; i < planes.Length; i++)
            {
                Vector3 n = planes[i].normal;
                float dist = planes[i].GetDistanceToPoint(c);
                float radius = e.x * Math.Abs(n.x) + e.y * Math.Abs(n.y) + e.z * Math.Abs(n.z);
                if (dist + radius < 0f)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
