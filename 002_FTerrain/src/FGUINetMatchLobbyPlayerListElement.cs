/*
 * Fills one lobby row from an FNetPlayer. The row shows the name ("#####" when empty) with "
 * [Host]" added for the server, a status text and a z-order matching the player's index. Rows are
 * reused, so Setup reactivates the row each time it is called.
 */
using UnityEngine;

public class FGUINetMatchLobbyPlayerListElement : FGUIBasePanel
{
	const string errorString = "#####";

	public dfPanel panel_this;
	public dfLabel label_name;
	public dfLabel label_status;

	private FNetPlayer netPlayer;

	public FNetPlayer NetPlayer {
		get { return netPlayer;}
	}

	public void Disable()
	{
		this.gameObject.SetActive(false);
	}

	public void Setup(FNetPlayer np)
	{
		this.netPlayer = np;

		string netPlayerName = netPlayer.Name;;
		FNetStatus netPlayerStatus = netPlayer.status;
		bool netPlayerIsServer = netPlayer.IsServer;

		if (string.IsNullOrEmpty (netPlayerName)) {
			label_name.Text = errorString;
		}
		else {
			label_name.Text = netPlayerName;
		}

		// The row is activated here because Disable is how unused rows are hidden.
		this.gameObject.SetActive(true);

		if (netPlayerIsServer) {
			label_name.Text = label_name.Text + " [Host]";
		}

		SetStatus(netPlayerStatus);
	}

	private void SetStatus(FNetStatus status)
	{
		string text = null;

		// Before MatchMaking a player shows Connecting... and at MatchMaking Connected, but the
		// server shows Hosting in both cases. PeerReady shows Ready, and any other status shows
		// its enum name.
		if (status < FNetStatus.MatchMaking) {
			if(netPlayer != null && netPlayer.IsServer) {
				text = "Hosting";
			}
			else {
				text = "Connecting...";
			}

		} else if (status == FNetStatus.MatchMaking) {
			if(netPlayer != null && netPlayer.IsServer) {
				text = "Hosting";
			}
			else {
				text = "Connected";
			}
		} else if (status == FNetStatus.PeerReady) {
			text = "Ready";
		} else {
			text = status.ToString();
		}

		label_status.Text = text;
	}

	public void SetOrder(int i)
	{
		if (panel_this != null) {
			// The ZOrder equals the row's index in FNetwork.players, so the rows follow that
			// list's order.
			panel_this.ZOrder = i;
		}
	}
}
