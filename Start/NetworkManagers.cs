using UnityEngine;
using static Start.GameHost;

namespace Start
{
	/// <summary>
	/// Multiplayer beside the transport: the ports, from the settings MASTER_SERVER_PORT (the master
	/// server stand-in's, on 127.0.0.1) and GAME_SERVER_PORT (the one a hosted game listens on; 0 takes
	/// a free one), else the transport's own; the voice chat's microphone listener and speaker; and
	/// the local player's network view, which is the local player's and replicates it to each player
	/// who joins.
	/// </summary>
	public static partial class LoaderSceneBuilder
	{
		static void NetworkSettings(FUnityNetProtocol p)
		{
			p.masterServerPort = Setting("MASTER_SERVER_PORT", p.masterServerPort);
			p.localServerPort = Setting("GAME_SERVER_PORT", p.localServerPort);
		}

		static int Setting(string name, int fallback)
		{
			int value;
			return int.TryParse(System.Environment.GetEnvironmentVariable(name), out value) ? value : fallback;
		}

		static void Voice(Transform network)
		{
			Make<FNetVoipListener>("VoiceListener", network);
			Make<FNetVoipSpeaker>("VoiceSpeaker", network);
		}

		static void PlayerView(GameObject player)
		{
			Add<FNetView>(player, v =>
			{
				v.autoReplicationMode = FNetView.AutoReplicationMask.OnRemotePlayerJoined;
				v.resourcePath = Prefabs.NetPlayer;
				v.AssignToLocalPlayer();
			});
		}
	}
}
