/*
 * Lets the user pick a match from the master server's host list. Finding a match shows the panel
 * and requests the list. When HostListReceived arrives, the hosts are cached and shown as rows,
 * and Join connects to the host in the selected row. The handlers stay subscribed to
 * FUnityNetProtocol's static events only while needed. Stop removes them all, hides the panel and
 * ends matchmaking, whether the cause is a cancel, a successful join or destruction.
 */
using UnityEngine;

/// <summary>
/// User-driven match maker over Unity networking ("Advanced"): shows the master server's host list
/// on its panel, and joins the host the user picks (Join); Refresh asks for the list again, Cancel
/// closes it.
/// </summary>
public class FUnityNetServerList : FNetMatchMaker
{
	public dfControl panel;
	public dfListbox hostList;

	private HostData[] hosts = new HostData[0];
	private bool matchMaking;

	protected override void Constructor()
	{
	}

	protected override void Destructor()
	{
		Stop();
	}

	public override bool IsMatchMaking
	{
		get { return matchMaking; }
	}

	protected override void Internal_FindMatch()
	{
		matchMaking = true;
		panel.IsVisible = true;
		Refresh();
		OnFindMatchStart();
	}

	protected override void Internal_FindMatchCancel()
	{
		if(!matchMaking) return;
		Stop();
		// drops a join still in progress
		if(Network.peerType == NetworkPeerType.Connecting) FNetwork.Disconnect();
		OnFindMatchCancel();
	}

	public void Refresh()
	{
		// Removing before adding keeps exactly one subscription when Refresh is called several
		// times.
		FUnityNetProtocol.onMasterServerEvent -= OnMasterServerEvent;
		FUnityNetProtocol.onMasterServerEvent += OnMasterServerEvent;
		FUnityNetProtocol.ClearHostList();
		FUnityNetProtocol.RequestHostList(0, 0, null);
	}

	public void Join()
	{
		int i = hostList.SelectedIndex;
		// Does nothing when matchmaking has stopped or no valid row is selected; an empty list
		// leaves the selection at -1.
		if(!matchMaking || i < 0 || i >= hosts.Length) return;

		FUnityNetProtocol.onConnectedToServer -= OnConnected;
		FUnityNetProtocol.onConnectedToServer += OnConnected;
		FUnityNetProtocol.ConnectionInfo info = new FUnityNetProtocol.ConnectionInfo();
		info.hostData = hosts[i];
		FUnityNetProtocol.ConnectToServer(info);
	}

	public void Cancel()
	{
		FindMatchCancel();
	}

	private void OnMasterServerEvent(MasterServerEvent msEvent)
	{
		// Registration and other events are ignored. The handler unsubscribes after one list, and
		// Refresh subscribes it again.
		if(msEvent != MasterServerEvent.HostListReceived) return;
		FUnityNetProtocol.onMasterServerEvent -= OnMasterServerEvent;
		hosts = FUnityNetProtocol.PollHostList();
		string[] rows = new string[hosts.Length];
		for(int i = 0; i < hosts.Length; i++)
		{
			HostDataOptions options = hosts[i].GetOptions();
			// Each row shows the listing's game name (the host player's name), then the mode, the
			// level and the occupancy, for example "Host - Mode Level (3/8)".
			rows[i] = string.Format("{0} - {1} {2} ({3}/{4})", hosts[i].gameName, options.gameModeName, options.levelName, hosts[i].connectedPlayers, hosts[i].playerLimit);
		}
		hostList.Items = rows;
		// Selects the first row when there is one, so Join works without a click.
		hostList.SelectedIndex = rows.Length > 0 ? 0 : -1;
	}

	private void OnConnected()
	{
		Stop();
		// the lobby takes over
		OnMatchFound();
	}

	private void Stop()
	{
		FUnityNetProtocol.onMasterServerEvent -= OnMasterServerEvent;
		FUnityNetProtocol.onConnectedToServer -= OnConnected;
		matchMaking = false;
		if(panel != null) panel.IsVisible = false;
	}
}
