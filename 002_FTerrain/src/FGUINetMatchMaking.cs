using UnityEngine;

/// <summary>
/// Matchmaking GUI shared by the lobby panels: sends the lobby chat lines to the match.
/// </summary>
public class FGUINetMatchMaking : MonoBehaviour
{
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
