/*
 * FPlayer represents one participant (a human, an AI or a service bot) and keeps its name, score,
 * lives, id, colour, god mode, team and vehicle setup in step across the network. Each public
 * setter changes the local value and, when this copy is network-local and has an FNetView, sends
 * an RPC. The matching private Remote* handler reads the argument and applies it on the receiving
 * side. Awake hooks the player into its net view for replication, events and input serialization,
 * and registers it with GameController; OnDestroy undoes this. At spawn an FVehicleSetup snapshot
 * is sent, and remote copies rebuild themselves from it in OnNetworkAwake.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FPlayer : MonoBehaviour, IComparable<FPlayer>
{
	public string PlayerName = "Player";
	public bool isLocal = true;
	public bool isAi = false;
	public bool excludeFromGMPlayers;
	public bool isServiceBot = false;
	public bool godMode = false;
	public float score = 0f;
	public string wantedTeamIdentifier = "default";
	/// <summary>
	/// -1 means no team. Writing this field directly skips the team-list bookkeeping done by the
	/// teamId setter.
	/// </summary>
	public int m_TeamId = -1;
	public int id = -1;
	/// <summary>
	/// The player's index in its team's players list, or -1.
	/// </summary>
	public int inTeam_id = -1;
	public int teamId
	{
		get
		{
			return m_TeamId;
		}
		protected set
		{
			// The removal runs before the assignment, so Team still resolves to the old team here.
			// The player is then added to the new team if it is not already listed; a team holding
			// two players puts it at index 2.
			Team.players.Remove(this);
			inTeam_id = -1;
			int old_m_TeamId = m_TeamId;
			m_TeamId = value;
			if (m_TeamId != -1)
			{
				FTeamInfo team = Team;
				inTeam_id = team.players != null ? team.players.IndexOf(this) : -1;
				if (inTeam_id < 0)
				{
					Team.players.Add(this);
					inTeam_id = Team.players.Count - 1;
				}
			}
			
			if(Debug.isDebugBuild)
				Debug.Log("Player " + PlayerName + " m_TeamId: " + m_TeamId + " inTeam_id: " + inTeam_id);
			
			// OnTeamChanged runs only when the id really changes, although the list bookkeeping
			// above runs on every assignment.
			if (old_m_TeamId != teamId)
				OnTeamChanged(old_m_TeamId);
		}
	}

	/// <summary>
	/// Calls without authority do nothing. With authority, the RPC goes out first and the local
	/// value is applied after it.
	/// </summary>
	public void SetTeamID(int _teamId, bool isAuthority)
	{
		if (isAuthority)
		{
			if (netView != null)
				netView.RPC("RemoteSetTeamId", _teamId);
			teamId = _teamId;
		}
	}

	public bool IsHumanPlayer
	{
		get
		{
			return !isAi && !isServiceBot;
		}
	}
	
	protected FVehicleSetup m_vehicleSetup = new FVehicleSetup();
	public FVehicleSetup vehicleSetup
	{
		get
		{
			return m_vehicleSetup;
		}
		set
		{
			// Reassigning the same setup sends nothing, so after editing the setup in place, call
			// SyncVehicleSetup directly.
			bool changed = (m_vehicleSetup != value);
			m_vehicleSetup = value;
			if (changed)
				SyncVehicleSetup();
		}
	}

	public Transform _transform;

	protected bool isNetworkReady;
	
	public FNetView netView;

	public VehicleController actualVehicle;

	public FInputChannel[] inputs;

	// Statics
	
	private static int nextAiId = 100;

	public override string ToString()
	{
		return string.Format("[FPlayer: teamId={0}, IsHumanPlayer={1}, Team={2}, TeamColor={3}, isNetworkLocal={4}, isReady={5}]",
		                      teamId, IsHumanPlayer, Team, TeamColor, isNetworkLocal, isReady);
	}

	public void SetPlayerName (string newName) {
		PlayerName = newName;
		if (netView != null && isNetworkLocal)
			netView.RPC("RemoteSetPlayerName", newName);
	}
	
	private void RemoteSetPlayerName(FNetRPC rpc)
	{
		string s = rpc.GetArg<string>(0);
		if (s != null)
		{
			if (Debug.isDebugBuild)
				Debug.Log(PlayerName + " RemoteSetPlayerName " + s);
			// The receiving copy is not network-local, so calling the setter here does not send
			// the RPC back.
			SetPlayerName(s);
		}
	}

	public void SetScore(float newScore)
	{
		// Setting the same score again sends nothing; SetLifes has no such check and sends every
		// time.
		bool changed = (score != newScore);
		score = newScore;
		if (changed && netView != null && isNetworkLocal)
			netView.RPC("RemoteSetScore", newScore);
	}
	
	private void RemoteSetScore(FNetRPC rpc)
	{
		float s = 0f;
		if (rpc.GetArg<float>(0, ref s))
		{
			if (Debug.isDebugBuild)
				Debug.Log(PlayerName + " RemoteSetScore " + s);
			SetScore(s);
		}
	}

	public int lifes = 0;
	public void SetLifes(int newLifes)
	{
		lifes = newLifes;
		if (netView != null && isNetworkLocal)
			netView.RPC("RemoteSetLifes", newLifes);
	}
	
	private void RemoteSetLifes(FNetRPC rpc)
	{
		int s = 0;
		if (rpc.GetArg<int>(0, ref s))
		{
			if (Debug.isDebugBuild)
				Debug.Log(PlayerName + " Remote SetLifes " + s);
			SetLifes(s);
		}
	}

	public void SetID(int newId)
	{
		id = newId;
		// Unlike the other setters, this one sends whether or not the copy is network-local, at
		// high priority and uncached. The remote handler writes id directly, so it does not echo.
		if (netView != null)
			netView.HighPriortiyRPC("RemoteSetID", FNetRPC.CacheMethod.DontCache, newId);
	}
	
	private void RemoteSetID(FNetRPC rpc)
	{
		int newId = 0;
		if (rpc.GetArg<int>(0, ref newId))
		{
			if (Debug.isDebugBuild)
				Debug.Log(PlayerName + " Remote SetID " + newId);
			id = newId;
		}
	}

	public Color chosenColor = Color.yellow;

	public void SetColor(Color customColor)
	{
		chosenColor = customColor;
		if (netView != null && isNetworkLocal)
			netView.RPC("RemoteSetColor", chosenColor);
	}
	
	private void RemoteSetColor(FNetRPC rpc)
	{
		// If the argument cannot be read, the current colour is kept, and SetColor still runs.
		Color newColor = chosenColor;
		rpc.GetArg<Color>(0, ref newColor);
		if (Debug.isDebugBuild)
			Debug.Log(PlayerName + " Remote SetColor");
		SetColor(newColor);
	}
	
	public void SyncVehicleSetup()
	{
		if (netView != null && isNetworkLocal)
		{
			netView.Event((int)FPlayerEvent.VehicleSetupSync, m_vehicleSetup);
		}
	}

	public void SetGodMode(bool on)
	{
		godMode = on;
		if (netView != null && isNetworkLocal)
			netView.RPC("RemoteSetGodMode", on);
	}

	private void RemoteSetGodMode(FNetRPC rpc)
	{
		bool on = godMode;
		if (rpc.GetArg<bool>(0, ref on))
		{
			if (Debug.isDebugBuild)
				Debug.Log(PlayerName + " RemoteSetGodMode " + on);
			SetGodMode(on);
		}
	}

	private void RemoteSetTeamId(FNetRPC rpc)
	{
		int newteamId = 0;
		if (rpc.GetArg<int>(0, ref newteamId))
		{
			if (Debug.isDebugBuild)
				Debug.Log(PlayerName + " Remote SetTeamId " + newteamId);
			teamId = newteamId;
		}
	}

	protected virtual void OnTeamChanged(int oldTeamId)
	{
	}

	public FTeamInfo Team
	{
		get
		{
			// Without a game mode, every player reports NoTeam.
			return GameController.gameMode != null ? GameController.gameMode.GetTeam(teamId) : FTeamInfo.NoTeam;
		}
	}

	public void SetTeam(FTeamInfo team, bool isAuthority)
	{
		SetTeamID(team.id, isAuthority);
	}

	public Color TeamColor
	{
		get
		{
			return Team.color;
		}
		set
		{
			FTeamInfo team = Team;
			// The colour is stored on the shared team object, so it recolours every member;
			// nothing happens for NoTeam.
			if (team != FTeamInfo.NoTeam)
				team.color = value;
		}
	}

	public void SaveColor(){
		if(isLocal){
			Debug.Log("FPlayer SetColor  isLocal Saving Color !!");
			// Pl_Cl_st marks that a colour has been saved; GetColor reads Pl_cl only when that
			// flag is set.
			FPlayerPrefs.SetColor("Pl_cl", chosenColor, true);
			FPlayerPrefs.SetBool("Pl_Cl_st", true, true, LorsaVex.GameDatumMergeCondition.Always);
		}
	}

	public void GetColor(){
		if(isLocal){
			if (FPlayerPrefs.GetBool("Pl_Cl_st", true))
				chosenColor = FPlayerPrefs.GetColor("Pl_cl", true);
		}
	}

	public bool isNetworkLocal
	{
		get
		{
			// With no net view, a player counts as local only on the server.
			return netView != null ? netView.IsLocal : FNetwork.IsServer;
		}
	}
	
	public bool isReady
	{
		get
		{
			// Local players are always ready; remote ones wait for RemoteNetworkReady.
			if (isNetworkLocal)
				return true;
			else
				return isNetworkReady;
		}
	}

	private void Awake()
	{
		// Service bots skip net view registration and the game's player list; OnDestroy skips the
		// same steps.
		if (isServiceBot) return;

		if (netView == null)
		{
			netView = gameObject.GetComponent<FNetView>();
		}
		RegisterToNetView(netView);

		// The first local player to wake becomes MainController.localPlayer.
		if (isLocal && MainController.localPlayer == null)
			MainController.localPlayer = this;

		_transform = transform;

		// Remote copies are added in OnNetworkAwake instead.
		if (isNetworkLocal)
			GameController.AddPlayer(this);
	}

	private void Start()
	{
		if(isLocal)
			StartCoroutine(GetInputs());
	}

	private void OnDestroy()
	{
		if (isServiceBot) return;
		
		UnregisterFromNetView(netView);
		if (MainController.localPlayer == this)
			MainController.localPlayer = null;
		GameController.RemovePlayer(this);
	}

	IEnumerator GetInputs()
	{
		// Waits one frame at a time until the input controller exists, then uses that controller's
		// input array.
		while(MainController.inputController == null)
		{
			yield return null;
		}
		inputs = MainController.inputController.inputs;
	}

	#region IComparable<FPlayer> implementation

	public int CompareTo(FPlayer other)
	{
		if (other == null) return 1;
		// The comparison is reversed, so sorting puts higher ids first (5 before 3), and a null
		// other sorts before any player.
		return other.id.CompareTo(id);
	}

	#endregion

	public void Copy(FNetPlayer netPlayer)
	{
		if (netPlayer != null)
		{
			this.PlayerName = netPlayer.Name;
			this.isLocal = netPlayer.IsLocal;
			this.id = FNetwork.players.IndexOf(netPlayer);
		}
	}

	int ii;
	public FInputChannel GetInput(InputId id)
	{
		if (inputs == null)
			return null;
		// Returns the first channel with the matching id, or null while inputs have not been
		// fetched yet.
		for (ii = 0; ii < inputs.Length; ++ii)
		{
			if (inputs[ii].inputId == id)
				return inputs[ii];
		}
		return null;
	}
	
	public void SetInput(InputId id, float val)
	{
		FInputChannel i = GetInput(id);
		if (i != null)
		{
			i.SetValue(val);
		}
		else
			Debug.Log(PlayerName + " [Error] Could not set input " + id.ToString());
	}
	
	public void AbandonVehicle(bool destroyIt = false)
	{
		if (actualVehicle == null)
		{
			Debug.Log("FPlayer " + PlayerName + " ERROR AbandonVehicle called, but no vehicle to abandon");
			return;
		}
		// The player is detached before the vehicle is told it left; destroyIt removes the vehicle
		// at once with DestroyImmediate.
		transform.parent = null;
		actualVehicle.PlayerLeft();
		if (destroyIt)
			DestroyImmediate(actualVehicle.gameObject);
		actualVehicle = null;
	}
	
	public void DestroyVehicle(bool abbandonIt)
	{
		if (actualVehicle == null)
		{
			Debug.Log("FPlayer " + PlayerName + " ERROR DestroyVehicle called, but no vehicle to destroy");
			return;
		}
		// When true, the player is kept and detached; when false, the player's own GameObject is
		// destroyed. The vehicle is destroyed in both cases.
		if (abbandonIt)
		{
			transform.parent = null;
			actualVehicle.PlayerLeft();
		}
		else
		{
			Destroy(gameObject);
		}
		Destroy(actualVehicle.gameObject);
		actualVehicle = null;
	}

	#region NetView

	private void RegisterToNetView(FNetView netView)
	{
		if (netView != null)
		{
			netView.OnNetworkReplicate += OnNetworkReplicate;
			netView.OnNetworkEvent += OnNetworkEvent;
			// Serialization uses slot 0, which UnregisterFromNetView removes, so register and
			// unregister must stay paired.
			netView.AddSerializationDelegate(SerializedLength, Serialize, Unserialize, 0);
		}
	}
	
	private void UnregisterFromNetView(FNetView netView)
	{
		if (netView != null)
		{
			netView.OnNetworkReplicate -= OnNetworkReplicate;
			netView.OnNetworkEvent -= OnNetworkEvent;
			netView.RemoveSerializationDelegate(0);
		}
	}
	
	private void EnableNetworkView()
	{
		if (netView != null)
		{
			// The player re-registers around retargeting the watched rigidbody or transform, which
			// needs actualVehicle to be set.
			UnregisterFromNetView(netView);
			FNetRigidbody netRigidbody = netView as FNetRigidbody;
			if (netRigidbody != null)
				netRigidbody.WatchedRigidbody = actualVehicle.this_rigidbody;
			FNetTransform netTransform = netView as FNetTransform;
			if (netTransform != null)
				netTransform.WatchedTransform = actualVehicle.this_transform;
			RegisterToNetView(netView);
		}
	}
	
	private void DisableNetworkView()
	{
		if (netView != null)
		{
			UnregisterFromNetView(netView);
			FNetRigidbody netRigidbody = netView as FNetRigidbody;
			if (netRigidbody != null)
				netRigidbody.WatchedRigidbody = null;
			FNetTransform netTransform = netView as FNetTransform;
			if (netTransform != null)
				netTransform.WatchedTransform = null;
			RegisterToNetView(netView);
		}
	}
	
	private FNetPacket OnNetworkReplicate()
	{
		if (netView != null)
		{
			isNetworkReady = false;
			// AI players take the next AI id, the server's player takes 0, and a client's player
			// takes -1 until the server assigns one through SetID.
			if (isAi)
				id = nextAiId++;
			else if (FNetwork.IsServer)
				id = 0;
			else
				id = -1;
			m_vehicleSetup.playerName = PlayerName;
			m_vehicleSetup.id = id;
			m_vehicleSetup.isAi = isAi;
			m_vehicleSetup.chosenColor = chosenColor;
			return vehicleSetup;
		}
		Debug.LogError("Invalid NetworkReplicate()", gameObject);
		return null;
	}

	private void OnNetworkAwake(FNetSpawnEvent spawnEvent)
	{
		if (isServiceBot) return;

		if (spawnEvent.HasArgs)
		{
			FVehicleSetup vs = spawnEvent.GetArg<FVehicleSetup>(0);
			if (vs != null)
			{
				PlayerName = vs.playerName;
				// The server derives the id from the spawning player's index and broadcasts it. A
				// client takes the id from the payload only when the view belongs to the server.
				if (FNetwork.IsServer)
					SetID(FNetwork.players.IndexOf(spawnEvent.OriginatingPlayer));
				else
					if (netView.BelongsToServer)
						id = vs.id;
				isLocal = false;
				isAi = vs.isAi;
				// Remote copies get their own input channels, filled by Unserialize and by input
				// events.
				inputs = MainController.inputController.GetAllInputsCopy(false);
				chosenColor = vs.chosenColor;
				m_vehicleSetup = vs;
				isNetworkReady = false;
				GameController.AddPlayer(this);
				Debug.Log("FPlayer:OnNetworkAwake() - remote player: " + PlayerName
				                  + " was replicated Id: " + id, gameObject);
			}
			else
				Debug.LogError("Invalid Network Awake for player " + PlayerName, gameObject);
		}
		else
			Debug.LogError("Invalid Network Awake for player " + PlayerName, gameObject);
	}

	public void NetworkReady(bool ready)
	{
		isNetworkReady = ready;
		// The RPC carries the ready flag and the random seed. An error is logged only when sending
		// fails while the status is at least Authority.
		if (netView != null && isNetworkLocal
		    && !netView.RPC("RemoteNetworkReady", ready, MainController.actualRandomSeed)
		    && FNetwork.Status >= FNetworkStatus.Authority)
		{
			Debug.LogError(this + " COULD NOT SEND REMOTE NETWORK READY RPC!");
		}
	}
	
	private void RemoteNetworkReady(FNetRPC rpc)
	{
		if (!isNetworkLocal)
		{
			bool ready = false;
			rpc.GetArg<bool>(0, ref ready);
			isNetworkReady = ready;
			// Clients take the seed only from the server-owned player, so they all use the
			// server's seed.
			if (!FNetwork.IsServer && netView.BelongsToServer)
			{
				int seed = MainController.actualRandomSeed;
				rpc.GetArg<int>(1, ref seed);
				MainController.SetRandomSeed(seed);
			}
		}
	}

	private void OnNetworkEvent(FNetEvent netEvent)
	{
		// The method number is read as an FPlayerEvent; values other than these two are ignored.
		switch ((FPlayerEvent)netEvent.Method)
		{
		case FPlayerEvent.Input:
			FNetInput ni = netEvent.GetArg<FNetInput>(0);
			if (ni != null)
				SetInput(ni.inputId, ni.fValue);
			else
				Debug.Log(PlayerName + " [ERROR] Received VOID Reliable Input Event", gameObject);
			break;
		case FPlayerEvent.VehicleSetupSync:
			FVehicleSetup vs = netEvent.GetArg<FVehicleSetup>(0);
			if (vs != null)
				m_vehicleSetup = vs;
			else
				Debug.Log(PlayerName + " [ERROR] Received VOID Vehicle Setup Sync event", gameObject);
			break;
		}
	}

	private int SerializedLength()
	{
		int bytes = 0;
		// The length is the sum of the channel lengths. Serialize and Unserialize walk inputs in
		// the same order and skip nulls, so both ends need the same channel layout, and inputs
		// must not be null.
		for (int i = 0, iN = inputs.Length; i < iN; ++i)
		{
			m_sl_chann = inputs[i];
			if (m_sl_chann != null)
			{
				bytes += m_sl_chann.SerializedLength();
			}
		}
		return bytes;
	}

	FInputChannel m_sl_chann;
	private void Serialize(RawBuffer stream)
	{
		for (int i = 0, iN = inputs.Length; i < iN; ++i)
		{
			m_sl_chann = inputs[i];
			if (m_sl_chann != null)
			{
				m_sl_chann.Serialize(stream);
			}
		}
	}
	private void Unserialize(RawBuffer stream)
	{
		for (int i = 0, iN = inputs.Length; i < iN; ++i)
		{
			m_sl_chann = inputs[i];
			if (m_sl_chann != null)
			{
				m_sl_chann.Unserialize(stream);
			}
		}
	}

	#endregion
}
