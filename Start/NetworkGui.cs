using UnityEngine;
using static Start.GameHost;

namespace Start
{
	/// <summary>
	/// The persistent GUI's multiplayer panels: the match lobby (the players' rows, cloned from a
	/// prefab, the chat box with its console, the Start/Ready button, the countdown and the voice
	/// filter), which opens on hosting or joining; and the server list that "Advanced" opens (the
	/// master server's hosts; Join, Refresh, Cancel).
	/// </summary>
	public static partial class PersistentGuiBuilder
	{
		static void NetworkPanels(Transform ui)
		{
			FGUINetMatchLobby lobby = Panel<FGUINetMatchLobby>("MatchLobby", ui, l => { l.filterEnable = true; l.voiceChatEnable = true; });
			Transform p = lobby.transform;
			lobby.fGUINetMatchMaking = Add<FGUINetMatchMaking>(lobby.gameObject);
			lobby.playerListElement = PlayerRow();
			lobby.scrollPlayerListPanel = Control<dfScrollPanel>("Players", p, true);
			lobby.txtBox_message = Control<dfTextbox>("Message", p, true);
			lobby.button_sendMessage = Button("SendButton", p, lobby.gameObject, "SendMessageToConsole");
			lobby.button_startGame = Button("StartButton", p, lobby.gameObject, "Ready");
			lobby.panel_countdown = Control<dfPanel>("Countdown", p, true);
			lobby.label_countdown = Control<dfLabel>("CountdownLabel", lobby.panel_countdown.transform, true);
			lobby.fGUIConsoleBase = Make<FGUIConsoleBase>("Console", p, c =>
			{
				c.messageSettings = new[] { ConsoleLine(FConsole.MessageType.Chat), ConsoleLine(FConsole.MessageType.Status) };
			});
			lobby.fGUIConsoleBase.textDisplay = Control<dfLabel>("Text", lobby.fGUIConsoleBase.transform, true);
			lobby.fGUIConsoleBase.panelBackground = Control<dfPanel>("Background", lobby.fGUIConsoleBase.transform, true);
			// The voice check box is the filter's control (it takes the box's change).
			dfCheckbox voice = Control<dfCheckbox>("VoiceFilter", p, true);
			lobby.fGUIMatchLobbyFilter = Add<FGUINetMatchLobbyFilter>(voice.gameObject, f =>
			{
				f.checkbox_voiceChatEnable = voice;
				f.fGUINetMatchMaking = lobby.fGUINetMatchMaking;
			});

			dfPanel list = Control<dfPanel>("ServerListPanel", ui);
			FUnityNetServerList servers = Add<FUnityNetServerList>(list.gameObject, s =>
			{
				s.supportedPlatforms = new[] { RuntimePlatform.WindowsPlayer };
				s.matchMakerType = FNetMatchMaker.MatchMakerType.UserDriven;
				s.panel = list;
				s.hostList = Control<dfListbox>("Hosts", list.transform, true);
			});
			Button("JoinButton", list.transform, servers.gameObject, "Join");
			Button("RefreshButton", list.transform, servers.gameObject, "Refresh");
			Button("CancelButton", list.transform, servers.gameObject, "Cancel");
		}

		static FGUIConsoleBase.FGUIFConsoleMessageTypeSettings ConsoleLine(FConsole.MessageType type)
		{
			FGUIConsoleBase.FGUIFConsoleMessageTypeSettings line = new FGUIConsoleBase.FGUIFConsoleMessageTypeSettings();
			line.wantedType = type;
			line.lifeTime = 120f;
			return line;
		}

		static GameObject PlayerRow()
		{
			FGUINetMatchLobbyPlayerListElement row = Panel<FGUINetMatchLobbyPlayerListElement>("PlayerRow", PrefabRoot.transform);
			row.panel_this = row.GetComponent<dfPanel>();
			row.label_name = Control<dfLabel>("Name", row.transform, true);
			row.label_status = Control<dfLabel>("Status", row.transform, true);
			return row.gameObject;
		}
	}
}
