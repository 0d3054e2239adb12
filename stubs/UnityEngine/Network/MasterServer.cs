// Stand-in for Unity's MasterServer, HostData and MasterServerEvent (UnityEngine): an in-process host list; replies arrive at the next frame.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class MasterServer
    {
        // The entries registered in this process (one at most: a process hosts one server).
        static readonly List<HostData> registered = new List<HostData>();
        static HostData[] received = new HostData[0];

        public static string ipAddress { get; set; } = "127.0.0.1";
        public static int port { get; set; } = 23466;
        public static bool dedicatedServer { get; set; }

        public static void RegisterHost(string gameTypeName, string gameName, string comment)
        {
            MasterServerEvent result;
            if (!Network.isServer)
            {
                result = MasterServerEvent.RegistrationFailedNoServer;
            }
            else if (string.IsNullOrEmpty(gameTypeName))
            {
                result = MasterServerEvent.RegistrationFailedGameType;
            }
            else if (string.IsNullOrEmpty(gameName))
            {
                result = MasterServerEvent.RegistrationFailedGameName;
            }
            else
            {
                result = MasterServerEvent.RegistrationSucceeded;
                registered.Clear();
                int self = dedicatedServer ? 0 : 1;
                registered.Add(new HostData
                {
                    useNat = Network.ServerUsesNat,
                    gameType = gameTypeName,
                    gameName = gameName,
                    connectedPlayers = Network.connections.Length + self,
                    playerLimit = Network.maxConnections + self,
                    ip = new[] { Network.player.ipAddress },
                    port = Network.player.port,
                    passwordProtected = !string.IsNullOrEmpty(Network.incomingPassword),
                    comment = comment ?? "",
                    guid = Network.player.guid
                });
            }
            NextFrame.Post(() => Network.SendToAll("OnMasterServerEvent", result));
        }

        public static void UnregisterHost()
        {
            registered.Clear();
        }

        public static void RequestHostList(string gameTypeName)
        {
            HostData[] snapshot = registered.Where(h => h.gameType == gameTypeName).Select(h => h.Copy()).ToArray();
            NextFrame.Post(() =>
            {
                received = snapshot;
                Network.SendToAll("OnMasterServerEvent", MasterServerEvent.HostListReceived);
            });
        }

        public static HostData[] PollHostList()
        {
            return (HostData[])received.Clone();
        }

        public static void ClearHostList()
        {
            received = new HostData[0];
        }

        // A server that stops is dropped from the list, as the master server does when the connection to it closes.
        internal static void ServerClosed()
        {
            registered.Clear();
        }

        internal static void ResetState()
        {
            registered.Clear();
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

        internal HostData Copy()
        {
            HostData h = (HostData)MemberwiseClone();
            h.ip = ip == null ? null : (string[])ip.Clone();
            return h;
        }
    }
}
