/*
 * Runs the network lobby panel. It shows on connect and hides when the match loads or the
 * connection drops, and it holds a player list, a start/ready button, a chat box and a start
 * countdown. Network events subscribed in Start drive it. Each ShowPanel starts a coroutine that
 * refreshes the list about once a second, and join or leave events bring that refresh forward. A
 * server-peer-ready event restarts the countdown, and when it runs out the server forces all peers
 * ready.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class FGUINetMatchLobby : FGUIPersistantBasePanel
{
	public FGUINetMatchMaking fGUINetMatchMaking;
	public FGUIConsoleBase console;

	public bool filterEnable;
	public bool voiceChatEnable;

	public FGUINetMatchLobbyFilter fGUIMatchLobbyFilter;

	public GameObject playerListElement;

	public dfScrollPanel scrollPlayerListPanel;

	public dfButton button_sendMessage;
	public dfTextbox txtBox_message;

	public dfButton button_startGame;

	// Countdown timer
	public dfPanel panel_countdown;
	public dfLabel label_countdown;

	const string kTitleHide = "Hide";
	const string kTitleStart = "Start";
	const string kTitleReady = "Ready";

	public dfScrollPanel scrollConsolePanel;
	public FGUIConsoleBase fGUIConsoleBase;

	private List<FNetPlayer> players;

	private FGUINetMatchLobbyPlayerListElement[] playerList;
	private float nextPlayerUpdate;
	private IEnumerator ie_player;

	/// <summary>
	/// Guards against subscribing the handlers twice and against removing handlers that were never
	/// added.
	/// </summary>
	private bool eventRegistered;

	private float nextCountdownUpdate;
	private IEnumerator ie_cntdw;

	/// <summary>
	/// Seconds left in the countdown: ResetTimer sets it to 30 and UpdateCountDown lowers it by one
	/// per second.
	/// </summary>
	private int  timer ;
	private bool timerStarted;

	public override void Start()
	{
		base.Start();
		RegisterEvent();
	}
	
    void OnDestroy()
	{
		// Removes the handlers so network events no longer reach this panel after it is destroyed.
		DeregisterEvent();
	}

	void RegisterEvent()
	{
		if (eventRegistered) { 
			return; 
		}
		eventRegistered = true;

		txtBox_message.TextSubmitted += TextSubmitted;
		FNetworkEvents.onPlayerJoin += OnPlayerJoin;
		FNetworkEvents.onPlayerLeave += OnPlayerLeave;
		FNetworkEvents.onServerPeerReady += OnServerPeerReady;
		FNetworkEvents.onAllPeersReadyToStart += OnMatchFound;
		// The lobby appears as soon as the connection is made.
		FNetworkEvents.onConnected += ShowPanel;
		FNetworkEvents.onWillLoadMatch += OnWillLoadMatch;
		FNetworkEvents.onDisconnected += OnDisconnected;
	}

	void DeregisterEvent()
	{
		if (!eventRegistered) {
			return;
		}
		eventRegistered = false;

		txtBox_message.TextSubmitted -= TextSubmitted;
		FNetworkEvents.onPlayerJoin -= OnPlayerJoin;
		FNetworkEvents.onPlayerLeave -= OnPlayerLeave;
		FNetworkEvents.onServerPeerReady -= OnServerPeerReady;
		FNetworkEvents.onAllPeersReadyToStart -= OnMatchFound;
		FNetworkEvents.onConnected -= ShowPanel;
		FNetworkEvents.onWillLoadMatch -= OnWillLoadMatch;
		FNetworkEvents.onDisconnected -= OnDisconnected;
	}

	// The lobby is open from hosting or joining until the match loads or the session ends.
	void OnWillLoadMatch(FNetGameData gameData)
	{
		LeaveLobby();
	}

	void OnDisconnected(FNetStatus status)
	{
		LeaveLobby();
	}

	void LeaveLobby()
	{
		if (actualStatus) {
			HidePanel();
		}
	}

	public override void ShowPanel()
	{
		base.ShowPanel();
		FilterPanelHandler();

		// Clears any countdown left over from an earlier session before the lobby is shown again.
		ResetTimer();

		FullScreen();

		// The coroutine is kept in ie_player so HidePanel can stop this exact instance.
		ie_player = UpdatePlayerListCoroutine();
		StartCoroutine(ie_player);

		fGUIConsoleBase.ClearAll();
	}

	public override void HidePanel()
	{
		base.HidePanel ();

		if (ie_player != null) {
			StopCoroutine(ie_player);
		}
		ie_player = null;

		// Destroys the rows and nulls playerList, so the next refresh after ShowPanel builds them
		// again through InitializePlayerListGUI.
		ClearPlayerListGUI();
	}

	void FullScreen()
	{
		dfPanel parent = GetComponent<dfPanel>();
		if (parent != null) {
			parent.Size = parent.GUIManager.GetScreenSize();
		}
	}

	void FilterPanelHandler()
	{
		if (filterEnable) {
			fGUIMatchLobbyFilter.Setup (voiceChatEnable);
		} else {
			fGUIMatchLobbyFilter.enabled = false;
			fGUIMatchLobbyFilter.gameObject.SetActive(false);
		}
	}

	public void OnPlayerJoin(FNetPlayer player)
	{
		GuiSoundController.PlayClip ("JoinFx3");
		FConsole.LogStatus(string.Format("{0} joined.", player.Name));
		// Setting the next update to now makes the list coroutine refresh on its next frame
		// instead of waiting up to a second.
		nextPlayerUpdate = Time.realtimeSinceStartup;
	}

	public void OnPlayerLeave(FNetPlayer player)
	{
		GuiSoundController.PlayClip ("LeaveFx");
		FConsole.LogStatus(string.Format("{0} left.", player.Name));
		nextPlayerUpdate = Time.realtimeSinceStartup;
	}

	IEnumerator UpdatePlayerListCoroutine()
	{
		while (true) {

			if (Time.realtimeSinceStartup >= nextPlayerUpdate) {
                // realtimeSinceStartup is used so the once-a-second pacing ignores Time.timeScale.
                nextPlayerUpdate = Time.realtimeSinceStartup + 1.0f;
				UpdatePlayerList();
			}

			yield return null;
		}
	}

	void UpdatePlayerList()
	{
		players = FNetwork.players;

		if (playerList == null)
		{
			if (!InitializePlayerListGUI(players.Count)) {
				Debug.LogError("FGUINetMatchLobby: Player list initialization Failed.");
			}
		}
		else if (players.Count > playerList.Length)
		{
			if (!ResizePlayerListGUI(players.Count)) {
				Debug.LogError ("FGUINetMatchLobby: Player list resizing Failed.");
			}
		}

		for (int i = 0; i < players.Count; i++)
		{
			playerList[i].Setup(players[i]);
			playerList[i].SetOrder(i);
		}

		// For example, with 5 rows and 3 players, rows 3 and 4 are hidden.
		for (int i = players.Count; i < playerList.Length; i++)
		{
			playerList[i].Disable();
		}

		SetupStartButton();
	}

	void SetupStartButton()
	{
		string title = null;
		FNetStatus netStat = FNetwork.Status;

		// With fewer than two players the button gets the Hide title. Below PeerReady the server
		// sees Start and a client sees Ready. At PeerReady or later the button is disabled and its
		// title is left as it was.
		if (FNetwork.players.Count < 2) {
			title = kTitleHide;
		} 
		else if (netStat < FNetStatus.PeerReady) { // FNetStatus.MatchMaking
			if (FNetwork.IsServer) {
				title = kTitleStart;
			} else {
				title = kTitleReady;
			}
		}
		else { // FNetStatus.PeerReady, FNetStatus.NetworkError
			HideStartGameButton();
		}

		if (title != null) {
			FGUIButton.SetText (button_startGame, title);
			ShowStartGameButton ();
		}
		
	}

	#region PlayerListGUI

	void ClearPlayerListGUI()
	{
		if (playerList == null) {
			return;
		}

		for (int i = 0; i < playerList.Length; i++) {
			Destroy (playerList [i].gameObject);
		}

		playerList = null;
	}

	void ShowStartGameButton()
	{
		button_startGame.enabled = true;
	}

	void HideStartGameButton()
	{
		button_startGame.enabled = false;
	}

	bool InitializePlayerListGUI(int size)
	{
		playerList = new FGUINetMatchLobbyPlayerListElement[size];

		for (int i = 0; i < size; i++)
		{
			if (!InstantiatePlayerElement (i)) {
				return false;
			}
		}

		return true;
	}

	bool ResizePlayerListGUI(int size)
	{
		// Array.Resize keeps the existing rows and leaves the new slots null. Growing from 3 to 5
		// fills only slots 3 and 4.
		Array.Resize<FGUINetMatchLobbyPlayerListElement> (ref playerList, size);

		for (int i = 0; i < size; i++)
		{
			if (playerList[i] == null) {
				if (!InstantiatePlayerElement (i)) {
					return false;
				}
			}
		}

		return true;
	}

	bool InstantiatePlayerElement(int i)
	{
		GameObject tmp = (GameObject)Instantiate(playerListElement);
		if (tmp == null) return false;

		playerList[i] = tmp.GetComponent<FGUINetMatchLobbyPlayerListElement>();
		if (playerList[i] == null) return false;

		// Each new row sits under the scroll panel and stays hidden until UpdatePlayerList calls
		// Setup on it.
		playerList[i].transform.parent = scrollPlayerListPanel.gameObject.transform;

		playerList[i].Disable();

		return true;
	}
	#endregion

	public void ResetTimer()
	{
		if (ie_cntdw != null) {
			StopCoroutine(ie_cntdw);
		}
		ie_cntdw = null;
		timerStarted = false;
		timer = 30;
		panel_countdown.enabled = false;
	}

	public void StartTimer()
	{
		// OnServerPeerReady calls ResetTimer first, which clears this flag, so each such event
		// restarts the countdown from 30.
		if(timerStarted) { return; } // possible to start timer multiple times by event call increase.
		panel_countdown.enabled = true;
		SetCountDownLabel (timer);
		timerStarted = true;
		FConsole.LogStatus("Server ready, game will start in " + timer + " seconds ...");

		nextCountdownUpdate = Time.realtimeSinceStartup;
		ie_cntdw = RaceStartCountDown();
		StartCoroutine(ie_cntdw);
	}

	public void StopTimer()
	{
		if (ie_cntdw != null) {
			StopCoroutine(ie_cntdw);
		}
		ie_cntdw = null;

		panel_countdown.enabled = false;
	}

	IEnumerator RaceStartCountDown()
	{
		while (true)
		{
			if (Time.realtimeSinceStartup >= nextCountdownUpdate)
			{
				nextCountdownUpdate = Time.realtimeSinceStartup + 1.0f;
				UpdateCountDown();
			}
			
			yield return null;
		}
	}	

	void UpdateCountDown()
	{
		// Starting from 30, the first tick shows 30 and leaves 29, and the following ticks count
		// down to 0. The next tick, with timer at -1, stops the countdown and, on the server only,
		// forces all peers ready.
		if(timer < 0) {
			StopTimer ();

			if(FNetwork.IsServer) {
				FNetwork.ForceAllPeersReady(); // this will initiate the start of the game
			}
		}
		else {
			SetCountDownLabel (timer--);
		}
	}

	void SetCountDownLabel(int value)
	{
		label_countdown.Text = "Match start in " + value + " seconds";

		// The tick sound plays only on clients that are not yet PeerReady.
		if (!FNetwork.IsServer && FNetwork.Status != FNetStatus.PeerReady) {
			GuiSoundController.PlayClip ("CntFx");
		}
	}

	/// <summary>
	/// This function is being called when FNetwork Event is detected.
	/// </summary>
	public void OnServerPeerReady() 
	{
		ResetTimer();
		StartTimer();
	}

	public void OnMatchFound()
	{
		StopTimer();
		ResetTimer();
		FConsole.LogStatus("All players are ready, game start!");
	}

	// Send pressed,  Text Updated Callback
	public void SendMessageToConsole()
	{
		fGUINetMatchMaking.LobbyChat(txtBox_message.Text);
		txtBox_message.Text = string.Empty;
	}

	public void OnTextChanged(dfControl control, string value)
	{
	}

	// when enter pressed
	public void OnKeyUp(dfControl control, dfKeyEventArgs keyEvent)
	{
		if (keyEvent.KeyCode == KeyCode.Return) {
			// Return goes through the same TextSubmitted path as the textbox's submit event, which
			// sends the text and clears the box.
			TextSubmitted(control, txtBox_message.Text);
		}
	}

	public void TextSubmitted(dfControl control, string value)
	{
		SendMessageToConsole();
	}

}
