// Stand-in for Unity's BitStream (UnityEngine): a real in-memory stream; writing appends, reading consumes (a read past the end leaves the value as it was).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class BitStream
    {
        readonly List<byte> data;
        readonly bool writing;
        int readPos;

        /// <summary>Stand-in only: an empty stream that is being written.</summary>
        public BitStream()
        {
            data = new List<byte>();
            writing = true;
        }

        /// <summary>Stand-in only: a stream that reads these bytes (e.g. another stream's ToArray()).</summary>
        public BitStream(byte[] bytes)
        {
            data = new List<byte>(bytes ?? new byte[0]);
            writing = false;
        }

        public bool isWriting
        {
            get { return writing; }
        }

        public bool isReading
        {
            get { return !writing; }
        }

        /// <summary>Stand-in only: the bytes written so far.</summary>
        public byte[] ToArray()
        {
            return data.ToArray();
        }

        bool Move(byte[] buf)
        {
            if (writing)
            {
                data.AddRange(buf);
                return true;
            }
            if (readPos + buf.Length > data.Count)
            {
                return false;
            }
            data.CopyTo(readPos, buf, 0, buf.Length);
            readPos += buf.Length;
            return true;
        }

        public void Serialize(ref bool value)
        {
            byte[] b = { (byte)(value ? 1 : 0) };
            if (Move(b) && !writing)
            {
                value = b[0] != 0;
            }
        }

        // Unity sends a char as one byte.
        public void Serialize(ref char value)
        {
            byte[] b = { (byte)value };
            if (Move(b) && !writing)
            {
                value = (char)b[0];
            }
        }

        public void Serialize(ref short value)
        {
            byte[] b = BitConverter.GetBytes(value);
            if (Move(b) && !writing)
            {
                value = BitConverter.ToInt16(b, 0);
            }
        }

        public void Serialize(ref int value)
        {
            byte[] b = BitConverter.GetBytes(value);
            if (Move(b) && !writing)
            {
                value = BitConverter.ToInt32(b, 0);
            }
        }

        public void Serialize(ref float value)
        {
            Serialize(ref value, 0.00001f);
        }

        public void Serialize(ref float value, float maxDelta)
        {
            byte[] b = BitConverter.GetBytes(value);
            if (Move(b) && !writing)
            {
                value = BitConverter.ToSingle(b, 0);
            }
        }

        public void Serialize(ref Vector3 value)
        {
            Serialize(ref value, 0.00001f);
        }

        public void Serialize(ref Vector3 value, float maxDelta)
        {
            float x = value.x, y = value.y, z = value.z;
            if (!writing && readPos + 12 > data.Count)
            {
                return;
            }
            Serialize(ref x);
            Serialize(ref y);
            Serialize(ref z);
            value = new Vector3(x, y, z);
        }

        public void Serialize(ref Quaternion value)
        {
            Serialize(ref value, 0.00001f);
        }

        public void Serialize(ref Quaternion value, float maxDelta)
        {
            float x = value.x, y = value.y, z = value.z, w = value.w;
            if (!writing && readPos + 16 > data.Count)
            {
                return;
            }
            Serialize(ref x);
            Serialize(ref y);
            Serialize(ref z);
            Serialize(ref w);
            value = new Quaternion(x, y, z, w);
        }

        public void Serialize(ref NetworkPlayer value)
        {
            int index = value.Index;
            byte[] b = BitConverter.GetBytes(index);
            if (Move(b) && !writing)
            {
                value = new NetworkPlayer(BitConverter.ToInt32(b, 0));
            }
        }

        public void Serialize(ref NetworkViewID value)
        {
            byte[] b = value.ToBytes();
            if (Move(b) && !writing)
            {
                value = NetworkViewID.FromBytes(b);
            }
        }
    }
}
