// Stand-in for Unity's Plane (UnityEngine): plain real math, only the members the game uses.
using System;
using System.Globalization;

namespace UnityEngine
{
    [Serializable]
    public struct Plane
    {
        private Vector3 m_Normal;
        private float m_Distance;

        public Vector3 normal { get { return m_Normal; } set { m_Normal = value; } }
        public float distance { get { return m_Distance; } set { m_Distance = value; } }

        public float GetDistanceToPoint(Vector3 point) { return Vector3.Dot(m_Normal, point) + m_Distance; }

        public override string ToString() { return ToString("F1"); }

        public string ToString(string format)
        {
            NumberFormatInfo n = CultureInfo.InvariantCulture.NumberFormat;
            return "(normal:" + m_Normal.ToString(format) + ", distance:" + m_Distance.ToString(format, n) + ")";
        }
    }
}
