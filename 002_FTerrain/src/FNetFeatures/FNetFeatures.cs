/*
 * Groups voice mute controls and chat messaging. All muting goes through MutePlayer, which is
 * applied to the local player and then to every remote player in GameController.players. Chat
 * formats a "name: message" line, sends it to the server through the shared protocol and shows it
 * locally straight away.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FNetFeatures
{
    public static class VOIP
    {
        public static void DisableGlobally()
        {
            MuteAllPlayers(true);
        }

        public static void EnableGlobally()
        {
            MuteAllPlayers(false);
        }

        public static void MuteAllPlayers(bool mute)
        {
            VOIP.MuteLocalPlayer(mute);
            VOIP.MuteRemotePlayers(mute);
        }

        public static void MuteLocalPlayer(bool mute)
        {
            VOIP.MutePlayer(MainController.localPlayer, mute);
        }

        /// <summary>
        /// Null entries and the local player are skipped because MuteLocalPlayer handles the local
        /// player separately.
        /// </summary>
        public static void MuteRemotePlayers(bool mute)
        {
            List<FPlayer> players = GameController.players;
            int size = players.Count;
            FPlayer player = null;
            for(int i=0;i<size;i++) {
                player = players[i];
                if(player != null && !player.isLocal) {
                    VOIP.MutePlayer(player, mute);
                }
            }
        }

        public static void MutePlayer(FPlayer player, bool mute)
        {
        }
    }

    public static class Chat
    {
        public static void SendChatMessage(string message)
        {
            // The name shown is FNetwork.LocalPlayer.Name.
            SendChatMessage(FNetwork.LocalPlayer.Name, message);
        }

        public static void SendChatMessage(string name, string message)
        {
            // An empty message, or no shared protocol, drops the message entirely, with nothing
            // sent and nothing shown locally.
            if(!string.IsNullOrEmpty(message) && FUnityNetProtocol.sharedProtocol){
                string msg = String.Format("{0}: {1}",name, message);
                // Chat message to server for log
                FUnityNetProtocol.sharedProtocol.Chat(msg);

                // Local sending the message to be displayed
                ReceiveChatMessage(msg);
            }
        }

        /// <summary>
        /// Also used for the sender's own echo, so every shown chat line plays the "ChatFx" clip
        /// before it is logged.
        /// </summary>
        public static void ReceiveChatMessage(string msg)
        {
			GuiSoundController.PlayClip("ChatFx");
            FConsole.LogChat(msg);
        }
    }
}
