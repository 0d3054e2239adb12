// Stand-in for Unity's master server, listening on 127.0.0.1 only: a game server registers its host (game type, name, comment,
// players, port...), a player asks for the hosts of a game type. A host stays listed while its connection lasts.
// Messages are length-prefixed (4-byte little-endian length) and written with BinaryWriter, as the Unity stand-in's
// MasterServer sends them:
//   1 register / 5 update: gameType, gameName, comment, connectedPlayers, playerLimit, port, passwordProtected, useNat, guid
//                          (register is answered with 1 and the MasterServerEvent: 3 succeeded, 0/1 no game name/type)
//   2 unregister;  3 list: gameType  (answered with 4: count, then each host's fields with the address it registered from)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace MasterServerStandIn
{
    public sealed class Server : IDisposable
    {
        /// <summary>Unity's MasterServer.port default.</summary>
        public const int DefaultPort = 23466;

        const byte Register = 1, Unregister = 2, List = 3, HostList = 4, Update = 5;
        const int RegistrationSucceeded = 3, FailedGameName = 0, FailedGameType = 1;

        sealed class Host
        {
            public string gameType, gameName, comment, ip, guid;
            public int connectedPlayers, playerLimit, port;
            public bool passwordProtected, useNat;
        }

        readonly Dictionary<TcpClient, Host> hosts = new Dictionary<TcpClient, Host>();
        TcpListener listener;
        Thread acceptThread;

        public int Port { get; private set; }

        /// <summary>Starts listening on 127.0.0.1:port; port 0 picks a free one (see Port).</summary>
        public void Start(int port = DefaultPort)
        {
            // Listens over TCP with its own length-prefixed messages, unlike Unity's master
            // server, which speaks the RakNet protocol over UDP on this port.
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            acceptThread = new Thread(Accept) { IsBackground = true, Name = "MasterServer" };
            acceptThread.Start();
        }

        public void Stop()
        {
            TcpListener l = listener;
            listener = null;
            if (l == null)
            {
                return;
            }
            l.Stop();
            lock (hosts)
            {
                foreach (TcpClient c in hosts.Keys.ToArray())
                {
                    c.Close();
                }
                hosts.Clear();
            }
        }

        public void Dispose()
        {
            Stop();
        }

        void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true, Name = "MasterServer client" }.Start();
                }
            }
            catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is NullReferenceException)
            {
                // stopped
            }
        }

        void Serve(TcpClient client)
        {
            string address = ((IPEndPoint)client.Client.RemoteEndPoint).Address.ToString();
            try
            {
                using (NetworkStream stream = client.GetStream())
                {
                    BinaryReader frames = new BinaryReader(stream);
                    while (true)
                    {
                        BinaryReader r = new BinaryReader(new MemoryStream(frames.ReadBytes(frames.ReadInt32())));
                        byte kind = r.ReadByte();
                        if (kind == Register || kind == Update)
                        {
                            Host h = new Host
                            {
                                gameType = r.ReadString(), gameName = r.ReadString(), comment = r.ReadString(),
                                connectedPlayers = r.ReadInt32(), playerLimit = r.ReadInt32(), port = r.ReadInt32(),
                                passwordProtected = r.ReadBoolean(), useNat = r.ReadBoolean(), guid = r.ReadString(), ip = address
                            };
                            int result = h.gameType.Length == 0 ? FailedGameType : h.gameName.Length == 0 ? FailedGameName : RegistrationSucceeded;
                            lock (hosts)
                            {
                                if (result == RegistrationSucceeded)
                                {
                                    hosts[client] = h;
                                }
                            }
                            if (kind == Register)
                            {
                                Reply(stream, w => { w.Write(Register); w.Write(result); });
                            }
                        }
                        else if (kind == Unregister)
                        {
                            lock (hosts)
                            {
                                hosts.Remove(client);
                            }
                        }
                        else if (kind == List)
                        {
                            string type = r.ReadString();
                            Host[] found;
                            lock (hosts)
                            {
                                found = hosts.Values.Where(h => h.gameType == type).ToArray();
                            }
                            Reply(stream, w =>
                            {
                                w.Write(HostList);
                                w.Write(found.Length);
                                foreach (Host h in found)
                                {
                                    w.Write(h.gameType); w.Write(h.gameName); w.Write(h.comment);
                                    w.Write(h.connectedPlayers); w.Write(h.playerLimit);
                                    w.Write(h.ip); w.Write(h.port);
                                    w.Write(h.passwordProtected); w.Write(h.useNat); w.Write(h.guid);
                                }
                            });
                        }
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is EndOfStreamException || e is ObjectDisposedException || e is SocketException)
            {
                // the connection closed: its host is no longer listed
            }
            finally
            {
                lock (hosts)
                {
                    hosts.Remove(client);
                }
                client.Close();
            }
        }

        static void Reply(Stream stream, Action<BinaryWriter> write)
        {
            MemoryStream ms = new MemoryStream();
            using (BinaryWriter w = new BinaryWriter(ms))
            {
                write(w);
            }
            byte[] message = ms.ToArray();
            lock (stream)
            {
                stream.Write(BitConverter.GetBytes(message.Length), 0, 4);
                stream.Write(message, 0, message.Length);
            }
        }
    }
}
