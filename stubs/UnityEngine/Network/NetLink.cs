// Stand-in helper (no Unity counterpart): one TCP connection on 127.0.0.1 carrying length-prefixed messages (a 4-byte
// little-endian length, then the message), read and written only when the frame loop pumps it: no thread touches game objects.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace UnityEngine
{
    internal sealed class NetLink
    {
        readonly Socket socket;
        readonly MemoryStream incoming = new MemoryStream();
        readonly List<byte> outgoing = new List<byte>();
        readonly byte[] chunk = new byte[65536];

        public bool Closed { get; private set; }

        bool released;

        /// <summary>The other end's port on this machine.</summary>
        public int RemotePort { get; private set; }

        public NetLink(Socket s)
        {
            socket = s;
            socket.NoDelay = true;
            socket.Blocking = false;
            RemotePort = ((IPEndPoint)s.RemoteEndPoint).Port;
        }

        /// <summary>Only this machine is reached; a refused or other address throws SocketException.</summary>
        public static NetLink Connect(string address, int port)
        {
            IPAddress ip;
            if (address != "localhost" && (!IPAddress.TryParse(address, out ip) || !IPAddress.IsLoopback(ip)))
            {
                throw new SocketException((int)SocketError.HostUnreachable);
            }
            Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                s.Connect(IPAddress.Loopback, port);
            }
            catch
            {
                s.Close();
                throw;
            }
            return new NetLink(s);
        }

        public static byte[] Message(Action<BinaryWriter> write)
        {
            MemoryStream ms = new MemoryStream();
            using (BinaryWriter w = new BinaryWriter(ms))
            {
                write(w);
            }
            return ms.ToArray();
        }

        public void Send(byte[] message)
        {
            if (Closed)
            {
                return;
            }
            outgoing.AddRange(BitConverter.GetBytes(message.Length));
            outgoing.AddRange(message);
            Flush();
        }

        void Flush()
        {
            while (outgoing.Count > 0 && !Closed)
            {
                SocketError error;
                byte[] data = outgoing.ToArray();
                int sent = socket.Send(data, 0, data.Length, SocketFlags.None, out error);
                if (error == SocketError.WouldBlock)
                {
                    return;
                }
                if (error != SocketError.Success)
                {
                    Closed = true;
                    return;
                }
                outgoing.RemoveRange(0, sent);
            }
        }

        /// <summary>The messages that have arrived whole; Closed turns true when the other end has gone.</summary>
        public List<byte[]> Receive()
        {
            List<byte[]> messages = new List<byte[]>();
            Flush();
            while (!Closed && socket.Available > 0)
            {
                SocketError error;
                int n = socket.Receive(chunk, 0, chunk.Length, SocketFlags.None, out error);
                if (error != SocketError.Success || n == 0)
                {
                    Closed = error != SocketError.WouldBlock;
                    break;
                }
                incoming.Write(chunk, 0, n);
            }
            if (!Closed && socket.Poll(0, SelectMode.SelectRead) && socket.Available == 0)
            {
                Closed = true;
            }
            byte[] buf = incoming.GetBuffer();
            int pos = 0, length = (int)incoming.Length;
            while (length - pos >= 4)
            {
                int size = BitConverter.ToInt32(buf, pos);
                if (length - pos - 4 < size)
                {
                    break;
                }
                byte[] message = new byte[size];
                Buffer.BlockCopy(buf, pos + 4, message, 0, size);
                messages.Add(message);
                pos += 4 + size;
            }
            byte[] rest = new byte[length - pos];
            Buffer.BlockCopy(buf, pos, rest, 0, rest.Length);
            incoming.SetLength(0);
            incoming.Write(rest, 0, rest.Length);
            return messages;
        }

        public void Close()
        {
            if (released)
            {
                return;
            }
            released = true;
            if (!Closed)
            {
                Flush();
            }
            Closed = true;
            try
            {
                socket.Shutdown(SocketShutdown.Both);
            }
            catch (SocketException)
            {
            }
            socket.Close();
        }
    }
}
