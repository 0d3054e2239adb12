using UnityEngine;

/// <summary>
/// Match maker over Unity networking: joins a listed game found by FUnityNetMatchFinder, and when
/// there is none to join, hosts one with FUnityNetHostController until enough players are in.
/// The finder and the host controller are added from code, as they ask.
/// </summary>
public class FUnityNetMatchMaker : FNetMatchMaker
{
	/// <summary>
	/// List the games hosted here on the master server.
	/// </summary>
	public bool advertise = true;

	private FUnityNetMatchFinder finder;
	private FUnityNetHostController hostController;
	private bool matchMaking;

	protected override void Constructor()
	{
		finder = GetComponent<FUnityNetMatchFinder>();
		if(finder == null) finder = gameObject.AddComponent<FUnityNetMatchFinder>();
		hostController = GetComponent<FUnityNetHostController>();
		if(hostController == null) hostController = gameObject.AddComponent<FUnityNetHostController>();

		finder.onMatchFound += OnFinderMatchFound;
		hostController.onMatchFound += OnHostMatchFound;
	}

	protected override void Destructor()
	{
		if(finder != null) finder.onMatchFound -= OnFinderMatchFound;
		if(hostController != null) hostController.onMatchFound -= OnHostMatchFound;
		matchMaking = false;
	}

	public override bool IsMatchMaking
	{
		get { return matchMaking; }
	}

	protected override void Internal_FindMatch()
	{
		// asked again while searching, the search goes on and the GUI is told again
		if(!matchMaking)
		{
			matchMaking = true;
			FNetGameData.GameData2NetGameData(ref finder.matchData);
			finder.FindMatch();
		}
		OnFindMatchStart();
	}

	protected override void Internal_FindMatchCancel()
	{
		if(!matchMaking) return;
		matchMaking = false;
		// drops a join in progress or the game hosted while waiting for players
		FNetwork.Disconnect();
		OnFindMatchCancel();
	}

	private void OnFinderMatchFound(bool found, FUnityNetMatchFinder matchFinder)
	{
		if(!matchMaking) return;
		if(found)
		{
			// joined a hosted game, its lobby takes over
			matchMaking = false;
			OnMatchFound();
			return;
		}

		FConsole.LogStatus("No match to join, hosting one...");
		FUnityNetProtocol.HostedGameOptions options = hostController.options;
		options.matchData = finder.matchData;
		options.minPlayers = finder.minPlayers;
		options.maxPlayers = finder.maxPlayers;
		options.playerRank = finder.playerRank;
		options.networkRank = finder.networkRank;
		hostController.options = options;
		hostController.advertise = advertise;
		hostController.HostGame();
	}

	private void OnHostMatchFound(bool found, FUnityNetHostController host)
	{
		if(!matchMaking) return;
		matchMaking = false;
		if(found)
		{
			// enough players are in: the server's ready starts the lobby countdown
			FNetwork.SetLocalPeerReady();
			OnMatchFound();
		}
		else
		{
			FConsole.LogStatus("Could not host a match.");
			OnFindMatchCancel();
		}
	}
}
