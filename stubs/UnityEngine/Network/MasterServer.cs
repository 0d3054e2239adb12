// Stand-in for Unity's MasterServer, HostData and MasterServerEvent (UnityEngine): talks to the master server stand-in program
// (stubs/MasterServer) at ipAddress:port over one connection, pumped by the frame loop. A registered host stays listed while that
// connection lasts; its player count is sent again when players come and go. Replies arrive as OnMasterServerEvent, a master
// server that does not answer as OnFailedToConnectToMasterServer.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;

namespace UnityEngine
{
    public static class MasterServer
    {
        const byte Register = 1, Unregister = 2, List = 3, HostList = 4, Update = 5;

        static NetLink link;
        static HostData[] received = new HostData[0];
        static string[] registration;
        static int pendingLists;

        /// <summary>
        /// Defaults to this machine in this stub, while Unity's default is its own public master
        /// server. Any address other than a loopback one or "localhost" makes NetLink.Connect
        /// throw, so the next request ends in OnFailedToConnectToMasterServer.
        /// </summary>
        public static string ipAddress { get; set; } = "127.0.0.1";
        public static int port { get; set; } = 23466;

        public static void RegisterHost(string gameTypeName, string gameName, string comment)
        {
            if (!Network.isServer)
            {
                NextFrame.Post(() => Network.SendToAll("OnMasterServerEvent", MasterServerEvent.RegistrationFailedNoServer));
                return;
            }
            registration = new[] { gameTypeName ?? "", gameName ?? "", comment ?? "" };
            SendRegistration(Register);
        }

        // Register is answered; Update (new player count) is not.
        static void SendRegistration(byte kind)
        {
            Send(NetLink.Message(w =>
            {
                w.Write(kind);
                w.Write(registration[0]);
                w.Write(registration[1]);
                w.Write(registration[2]);
                w.Write(Network.connections.Length + 1);
                w.Write(Network.maxConnections + 1);
                w.Write(Network.player.port);
                w.Write(!string.IsNullOrEmpty(Network.incomingPassword));
                w.Write(Network.ServerUsesNat);
                w.Write(Network.player.guid);
            }));
        }

        public static void UnregisterHost()
        {
            if (registration != null && link != null)
            {
                link.Send(NetLink.Message(w => w.Write(Unregister)));
            }
            registration = null;
        }

        public static void RequestHostList(string gameTypeName)
        {
            if (Send(NetLink.Message(w => { w.Write(List); w.Write(gameTypeName ?? ""); })))
            {
                pendingLists++;
            }
        }

        public static HostData[] PollHostList()
        {
            return (HostData[])received.Clone();
        }

        public static void ClearHostList()
        {
            received = new HostData[0];
        }

        static bool Send(byte[] message)
        {
            if (link == null || link.Closed)
            {
                try
                {
                    link = NetLink.Connect(ipAddress, port);
                }
                catch (SocketException)
                {
                    link = null;
                    registration = null;
                    NextFrame.Post(() => Network.SendToAll("OnFailedToConnectToMasterServer", NetworkConnectionError.ConnectionFailed));
                    return false;
                }
            }
            link.Send(message);
            return true;
        }

        /// <summary>True while an answer is awaited (the frame loop then keeps to the wall clock).</summary>
        internal static bool Waiting
        {
            get { return pendingLists > 0; }
        }

        internal static void Pump()
        {
            if (link == null)
            {
                return;
            }
            foreach (byte[] m in link.Receive())
            {
                BinaryReader r = new BinaryReader(new MemoryStream(m));
                if (r.ReadByte() == HostList)
                {
                    pendingLists = System.Math.Max(0, pendingLists - 1);
                    received = Enumerable.Range(0, r.ReadInt32()).Select(i => new HostData
                    {
                        gameType = r.ReadString(),
                        gameName = r.ReadString(),
                        comment = r.ReadString(),
                        connectedPlayers = r.ReadInt32(),
                        playerLimit = r.ReadInt32(),
                        ip = new[] { r.ReadString() },
                        port = r.ReadInt32(),
                        passwordProtected = r.ReadBoolean(),
                        useNat = r.ReadBoolean(),
                        guid = r.ReadString()
                    }).ToArray();
                    Network.SendToAll("OnMasterServerEvent", MasterServerEvent.HostListReceived);
                }
                else
                {
                    Network.SendToAll("OnMasterServerEvent", (MasterServerEvent)r.ReadInt32());
                }
            }
            if (link.Closed)
            {
                link = null;
                registration = null;
                if (pendingLists > 0)
                {
                    pendingLists = 0;
                    Network.SendToAll("OnFailedToConnectToMasterServer", NetworkConnectionError.ConnectionFailed);
                }
            }
        }

        // The listed host's player count follows its connections.
        internal static void PlayersChanged()
        {
            if (registration != null)
            {
                SendRegistration(Update);
            }
        }

        // A server that stops is no longer listed.
        internal static void ServerClosed()
        {
            UnregisterHost();
        }

        internal static void ResetState()
        {
            if (link != null)
            {
                link.Close();
            }
            link = null;
            registration = null;
            pendingLists = 0;
            received = new HostData[0];
        }
    }

    public enum MasterServerEvent
    {
        RegistrationFailedGameName = 0, RegistrationFailedGameType = 1, RegistrationFailedNoServer = 2, RegistrationSucceeded = 3, HostListReceived = 4
    }

    public sealed class HostData
    {
        public bool useNat { get; set; }
        public string gameType { get; set; }
        public string gameName { get; set; }
        public int connectedPlayers { get; set; }
        public int playerLimit { get; set; }
        public string[] ip { get; set; }
        public int port { get; set; }
        public bool passwordProtected { get; set; }
        public string comment { get; set; }
        public string guid { get; set; }
    }
}
