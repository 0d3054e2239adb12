// Stand-in for Unity's AnimationCurve and Keyframe (UnityEngine): plain real math, only the members the game uses.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public struct Keyframe
    {
        private float m_Time;
        private float m_Value;
        private float m_InTangent;
        private float m_OutTangent;

        public Keyframe(float time, float value)
        {
            m_Time = time;
            m_Value = value;
            m_InTangent = 0f;
            m_OutTangent = 0f;
        }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            m_Time = time;
            m_Value = value;
            m_InTangent = inTangent;
            m_OutTangent = outTangent;
        }

        public float time { get { return m_Time; } set { m_Time = value; } }
        public float value { get { return m_Value; } set { m_Value = value; } }
        public float inTangent { get { return m_InTangent; } set { m_InTangent = value; } }
        public float outTangent { get { return m_OutTangent; } set { m_OutTangent = value; } }
    }

    // Keys are kept sorted by time; outside the keys the curve clamps to the end values
    // (Unity's default wrap mode).
    [Serializable]
    public class AnimationCurve : IEquatable<AnimationCurve>
    {
        private List<Keyframe> m_Keys = new List<Keyframe>();

        public AnimationCurve()
        {
        }

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        public Keyframe[] keys
        {
            get { return m_Keys.ToArray(); }
            set
            {
                m_Keys = new List<Keyframe>(value ?? new Keyframe[0]);
                SortKeys();
            }
        }

        public int length { get { return m_Keys.Count; } }

        private void SortKeys()
        {
            Keyframe[] arr = m_Keys.ToArray();
            float[] times = new float[arr.Length];
            int[] order = new int[arr.Length];
            for (int i = 0; i < arr.Length; i++)
            {
                times[i] = arr[i].time;
                order[i] = i;
            }
            Array.Sort(order, (a, b) => times[a] != times[b] ? times[a].CompareTo(times[b]) : a.CompareTo(b));
            m_Keys.Clear();
            foreach (int i in order)
            {
                m_Keys.Add(arr[i]);
            }
        }

        /// <summary>
        /// Always clamps here; Unity evaluates outside the keys by the curve's preWrapMode and
        /// postWrapMode, which this stub does not have, so looping or ping-pong curves give other
        /// values.
        /// </summary>
        public float Evaluate(float time)
        {
            int count = m_Keys.Count;
            if (count == 0)
            {
                return 0f;
            }
            Keyframe first = m_Keys[0];
            Keyframe last = m_Keys[count - 1];
            if (count == 1 || time <= first.time)
            {
                return first.value;
            }
            if (time >= last.time)
            {
                return last.value;
            }
            int hi = 1;
            while (hi < count - 1 && m_Keys[hi].time < time)
            {
                hi++;
            }
            return EvaluateSegment(m_Keys[hi - 1], m_Keys[hi], time);
        }

        // Cubic Hermite between two keys, using the left key's out tangent and the right key's in tangent.
        private static float EvaluateSegment(Keyframe k0, Keyframe k1, float time)
        {
            float dt = k1.time - k0.time;
            if (dt <= 0f)
            {
                return k0.value;
            }
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent))
            {
                return k0.value;
            }
            float t = (time - k0.time) / dt;
            float t2 = t * t;
            float t3 = t2 * t;
            float h00 = 2f * t3 - 3f * t2 + 1f;
            float h10 = t3 - 2f * t2 + t;
            float h01 = -2f * t3 + 3f * t2;
            float h11 = t3 - t2;
            return h00 * k0.value + h10 * dt * k0.outTangent + h01 * k1.value + h11 * dt * k1.inTangent;
        }

        // Returns the new key's index, or -1 when a key already exists at that time.
        public int AddKey(Keyframe key)
        {
            int index = 0;
            while (index < m_Keys.Count && m_Keys[index].time < key.time)
            {
                index++;
            }
            if (index < m_Keys.Count && m_Keys[index].time == key.time)
            {
                return -1;
            }
            m_Keys.Insert(index, key);
            return index;
        }

        public void RemoveKey(int index)
        {
            if (index >= 0 && index < m_Keys.Count)
            {
                m_Keys.RemoveAt(index);
            }
        }

        public override bool Equals(object o) { return Equals(o as AnimationCurve); }

        public bool Equals(AnimationCurve other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            if (other.m_Keys.Count != m_Keys.Count)
            {
                return false;
            }
            for (int i = 0; i < m_Keys.Count; i++)
            {
                if (!m_Keys[i].Equals(other.m_Keys[i]))
                {
                    return false;
                }
            }
            return true;
        }

        // By identity, as Unity hashes the native curve pointer; Equals compares the keys.
        public override int GetHashCode()
        {
            return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        }
    }
}
