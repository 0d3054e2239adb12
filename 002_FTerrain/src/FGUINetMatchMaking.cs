using UnityEngine;

/// <summary>
/// Matchmaking GUI shared by the lobby panels: sends the lobby chat lines to the match, and the
/// lobby's Start (host) or Ready button makes this peer ready.
/// </summary>
public class FGUINetMatchMaking : MonoBehaviour
{
	public void Ready()
	{
		FNetwork.SetLocalPeerReady();
	}

	/// <summary>
	/// Empty messages are not sent.
	/// </summary>
	public void LobbyChat(string msg)
	{
		if(string.IsNullOrEmpty(msg))
		{
			return;
		}

		FNetFeatures.Chat.SendChatMessage(msg);
	}
}
