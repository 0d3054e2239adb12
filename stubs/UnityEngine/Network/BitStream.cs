// Stand-in for Unity's BitStream (UnityEngine): a real in-memory stream; writing appends, reading consumes (a read past the end leaves the value as it was).
// The network stand-in sends what OnSerializeNetworkView wrote and reads it back on the peers.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class BitStream
    {
        readonly List<byte> data;
        readonly bool writing;
        int readPos;

        internal BitStream()
        {
            data = new List<byte>();
            writing = true;
        }

        internal BitStream(byte[] received)
        {
            data = new List<byte>(received);
            writing = false;
        }

        internal byte[] ToArray()
        {
            return data.ToArray();
        }

        public bool isWriting
        {
            get { return writing; }
        }

        public bool isReading
        {
            get { return !writing; }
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
    }
}
