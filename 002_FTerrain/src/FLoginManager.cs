/*
 * Runs the player's login flow for one scene object. Start waits for the account manager to
 * refresh its connection status, then reopens the last used local shadow account: it logs in
 * directly, switches to the linked online account, or registers the shadow account online, and
 * falls back to the first-login UI when there is no last account. Awake subscribes to
 * account-manager and scene events and OnDestroy removes them; the handlers update actualAccount
 * and then re-raise the static events. Password, social-platform and fast-register paths all end
 * in the Login overloads, then HandleLoginResult and HandleLoginError, which choose the next panel
 * from the error code. Pending cross-app data is applied to player prefs on every login and on
 * resume.
 */
using UnityEngine;
using System.Collections.Generic;

public class FLoginManager : MonoBehaviour
{
	/// <summary>
	/// PlayerPrefs key set to 1 when the player agrees to create an account through the social
	/// platform; FirstLogin deletes it, so each first-login run starts without it.
	/// </summary>
	private const string kUserWantsSPLogin = "userWantsSPLogin";

	/// <summary>
	/// FilePrefs key holding the alias of the last account that logged in, written by
	/// SaveLastAccount and read by LoadLastShadowAccount.
	/// </summary>
	private const string LastLoginIdKey = "FLastLoginId";
	
	/// <summary>
	/// Raised at the end of OnLoggedIn, after actualAccount is set, the alias saved and progress
	/// sync requested.
	/// </summary>
	public static event System.Action evt_PlayerLoggedIn;
	/// <summary>
	/// Raised only when the logged-out account is actualAccount; exceptions from subscribers are
	/// logged so the first-login panel still opens.
	/// </summary>
	public static event System.Action evt_PlayerLoggedOut;
	public static event System.Action<FAccountBase> evt_AccountSwitched;
	
	/// <summary>
	/// An empty id only triggers a warning and is still stored; LoadLastShadowAccount then treats
	/// an empty stored alias as no last account.
	/// </summary>
	public void SaveLastAccount(string id)
	{
		if(string.IsNullOrEmpty(id)) Debug.LogWarning("FLoginManager SaveLastAccount id is null");
		lastLoginId = id;
		FilePrefs.SetString(LastLoginIdKey, lastLoginId);
	}
	
	/// <summary>
	/// Checks only that the key exists, so this can be true while LoadLastShadowAccount returns
	/// null (empty value, or no shadow account with that alias).
	/// </summary>
	public bool HasLastAccount()
	{
		return FilePrefs.HasKey(LastLoginIdKey);
	}
	
	/// <summary>
	/// Also refreshes lastLoginId from storage as a side effect; returns null when nothing is
	/// stored or no shadow account matches the alias.
	/// </summary>
	public FAccountShadow LoadLastShadowAccount()
	{
		lastLoginId = FilePrefs.GetString(LastLoginIdKey, string.Empty);
		if(string.Compare(lastLoginId, string.Empty) != 0)
		{
			return FAccountsManager.sharedManager.FindShadowAccountByAlias(lastLoginId);
		}
		return null;
	}
	
	/// <summary>
	/// Set in Awake and cleared in OnDestroy; the static CheckInterAppCommands shows its dialogs
	/// through it and skips them while it is null.
	/// </summary>
	public static FLoginManager instance = null;
	
	/// <summary>
	/// The account treated as current. OnLoggedIn and OnAccountSwitched set it; every login attempt
	/// clears it first, and a logout of this account clears it too. Password change, logout and
	/// linking all need it to be non-null.
	/// </summary>
	public FAccountBase actualAccount;
	
	public string lastLoginId;
	
	/// <summary>
	/// Records a real trip to the background, so inter-app data is checked only on a resume that
	/// follows a pause, not on an unpaused call at startup.
	/// </summary>
	private bool m_Paused = false;
	
	/// <summary>
	/// Subscribing here, before Start begins the login procedure, means the login events that
	/// procedure causes already reach OnLoggedIn.
	/// </summary>
	public void Awake()
	{
		instance = this;
		
		RegisterEvents();
	}

	public void Start()
	{
		// The login procedure starts only in the callback, so offlineMode is settled before
		// MAIN_LOGIN_PROCEDURE_ENTRYPOINT branches on it.
		FAccountsManager.sharedManager.RefreshConnectionStatus(
			() => {
				MAIN_LOGIN_PROCEDURE_ENTRYPOINT();
			}
		);
	}
	
	void OnDestroy()
	{
		// Drops any one-second retries of the gift dialogs that are still scheduled with Invoke.
		CancelInvoke();
		instance = null;
		DeRegisterEvents();
	}
	
	
	void OnApplicationPause(bool paused)
	{
		if(paused)
		{
			m_Paused = true;
		}
		else if(m_Paused)
		{
			m_Paused = false;
			CheckInterAppCommands();
		}
	}

	/// <summary>
	/// Identifier passed to FInterApp to read, and then delete, the data left by the giving
	/// application.
	/// </summary>
	const string rcp2BundleID = "com.dorvelin.rcplane2";
	
	/// <summary>
	/// PlayerPrefs flag set after the gift dialog has been shown; it suppresses the dialog later
	/// unless the call forces it.
	/// </summary>
	const string kRCP2GiftMessageShown = "kRCP2GiftMessageShown";
	
	/// <summary>
	/// PlayerPrefs key caching the received URL until an account can use it. Nothing here deletes
	/// it, so the URL is applied again on every login and every resume.
	/// </summary>
	const string kRCP2GiftURL = "kRCP2GiftURL";
	
	/// <summary>
	/// Moves any newly arrived inter-app URL into PlayerPrefs, then parses whatever URL is cached.
	/// The only command is path "setkey", matched without case. It writes each query pair into
	/// FPlayerPrefs, but only for a logged-in, non-default account that can both get and set;
	/// otherwise it waits for the next login.
	/// </summary>
	static void CheckInterAppCommands()
	{
		if(Debug.isDebugBuild){ Debug.Log("FLoginManager: <b>checking interapp URL</b>"); }
	
		bool showGiftMessage = false;
		
		string givingApplicationURL = FInterApp.GetInterAppData(rcp2BundleID);
		
		if(!string.IsNullOrEmpty(givingApplicationURL))
		{	
			// The URL is saved to PlayerPrefs before it is deleted from the inter-app store, so it
			// is not lost when no account is ready yet.
			PlayerPrefs.SetString(kRCP2GiftURL, givingApplicationURL);
			FInterApp.DeleteInterAppData(rcp2BundleID);
			PlayerPrefs.Save();
			
			showGiftMessage = true;
		}
		
		// Reads the cached value back, so a URL that arrived earlier but could not be applied then
		// is handled now.
		givingApplicationURL = PlayerPrefs.GetString(kRCP2GiftURL);
		
		if(!string.IsNullOrEmpty(givingApplicationURL))
		{	
			if(Debug.isDebugBuild){ Debug.Log("FLoginManager: <b>detected interapp URL</b>: " + givingApplicationURL); }
			
			FInterApp.URL interAppURL = new FInterApp.URL(givingApplicationURL);
			
			string lowercase = interAppURL.path.ToLower();
			
			if(lowercase == "setkey")
			{
				FAccountBase actualLoggedInAccount = FAccountsManager.sharedManager.LoggedInAccount;
	
				// Deferred case: the URL stays cached and is handled again when OnLoggedIn calls
				// this method.
				if(actualLoggedInAccount == null || actualLoggedInAccount.CanSet == false || actualLoggedInAccount.CanGet == false || actualLoggedInAccount.IsDefaultAccount)
				{
					Debug.Log("FLoginManager: <b>loggedInAccount is not ready</b>, will handle <b>interapp URL</b> on next account login.");
					
					// The please-login prompt appears only for newly arrived data, and not while
					// an account login is still in progress.
					if(showGiftMessage)
						if(instance != null && !FAccountsManager.sharedManager.IsProcessingAccountLogin)
							instance.ShowRCP2GiftPleaseLoginMessage();
				}
				else
				{
					// Remembers whether the data is new; it is passed as force, so a new gift
					// shows its dialog even if one was shown before.
					bool giftDataReceived = showGiftMessage;
					
					// Example: query "coins=50&skin=red" yields two pairs; "coins" is stored as
					// int 50 and "skin" as string "red".
					string[] querybits = interAppURL.query.Split('&');
					
					foreach(string metavar in querybits)
					{
						string[] bits = metavar.Trim().Split('=');
						// Pairs without exactly one '=' (such as "a" or "a=b=c") are skipped
						// without a message.
						if(bits.Length == 2)
						{
							string key  = WWW.UnEscapeURL(bits[0].Trim());
							
							string valueStr = WWW.UnEscapeURL(bits[1].Trim());
							
							int valueInt;
							
							if(int.TryParse(valueStr, out valueInt))
							{				
								// Reading the old value first means the dialog appears only when a
								// value actually changes; applying the cached URL again with the
								// same values leaves showGiftMessage false.
								int previousValue = FPlayerPrefs.GetInt(key, true);
								
								FPlayerPrefs.SetInt(key, valueInt, true, LorsaVex.GameDatumMergeCondition.Always);
								
								showGiftMessage = showGiftMessage || (previousValue != valueInt);
								
								if(Debug.isDebugBuild){ Debug.Log("FLoginManager: setting INT key " + key + " = " + valueStr + " showGiftMessage: " + showGiftMessage); }
							}
							else
							{
								string previousValue = FPlayerPrefs.GetString(key, true);
								
								FPlayerPrefs.SetString(key, valueStr, true);
				
								showGiftMessage = showGiftMessage || !string.Equals(previousValue, valueStr);
								
								if(Debug.isDebugBuild){ Debug.Log("FLoginManager: setting STR key " + key + " = " + valueStr + " showGiftMessage: " + showGiftMessage); }
							}
							
						}
					}
					
					// True when the data is new or when any stored value changed.
					if(showGiftMessage)
						if(instance != null)
							instance.ShowRCP2GiftMessage(giftDataReceived);
				}
			}
			else
			{
				// An unknown path is logged, but the URL stays cached, so this error repeats on
				// every later check.
				Debug.LogError("FLoginManager: unrecognized command: " + interAppURL.path);
			}

		}
		else
		{
			if(Debug.isDebugBuild){ Debug.Log("FLoginManager: <b>no interapp URL found</b>"); }
		}
		
	}
	
	/// <summary>
	/// Unless forced, the dialog appears only once, guarded by the PlayerPrefs flag. While another
	/// accept window is open, it schedules itself again one second later. Once the window is free,
	/// it cancels pending retries, shows the dialog and saves the flag.
	/// </summary>
	void ShowRCP2GiftMessage(bool force)
	{
		if(force == false && PlayerPrefs.GetInt(kRCP2GiftMessageShown, 0) != 0)
			return;
		
		if(MainController.persistantGUI.acceptWindow.actualStatus)
		{
			//try later...
			Invoke("ShowRCP2GiftMessage", 1);
		}
		else
		{
			CancelInvoke("ShowRCP2GiftMessage");
			MainController.persistantGUI.ShowAcceptWindow(null, "RC Plane 2 Gift", "Congratulations!\nYou just unlocked your RC Plane 2 gift!", true);
			PlayerPrefs.SetInt(kRCP2GiftMessageShown, 1);
			PlayerPrefs.Save();
		}
	}
	
	/// <summary>
	/// Uses the same one-second retry as ShowRCP2GiftMessage, but sets no flag, so the prompt can
	/// appear on every qualifying check.
	/// </summary>
	void ShowRCP2GiftPleaseLoginMessage()
	{
		if(MainController.persistantGUI.acceptWindow.actualStatus)
		{
			//try later...
			Invoke("ShowRCP2GiftPleaseLoginMessage", 1);
		}
		else
		{
			CancelInvoke("ShowRCP2GiftPleaseLoginMessage");
			MainController.persistantGUI.ShowAcceptWindow(null, "RC Plane 2 Gift", "Please, login with your CyviDex account to receive your RC Plane 2 gift!", true);
		}
	}
	
	
	/// <summary>
	/// Guards against subscribing or unsubscribing the static events twice; a double subscription
	/// would run each handler twice per event.
	/// </summary>
	bool eventsRegistered;
	
	private void RegisterEvents()
	{
		if(eventsRegistered) return;
	
		FAccountsManager.onAccountLoggedIn += this.OnLoggedIn;
		FAccountsManager.onAccountLoggedOut += this.OnLoggedOut;
		FAccountsManager.onAccountSwitchedDueToConnStatus += this.OnAccountSwitched;
		
		FAccountsManager.onAccountLoginNeedsUIFeedbackToSwitch += HandleonAccountLoginNeedsUIFeedbackToSwitch;
		
		SceneControllerNeutral.neutralSceneLoaded += HandleNeutralSceneLoaded;
		
		FAccountsManager.onAccountMayRegisterOnline += HandleonAccountMayRegisterOnline;
		
		eventsRegistered = true;
	}
	

	/// <summary>
	/// Holds an account offered for online registration while the current scene cannot handle it;
	/// HandleNeutralSceneLoaded or PassToAnOnlineAccountCallback uses it and then clears it.
	/// </summary>
	private FAccountBase accountThatMayRegisterOnline = null;
	
	/// <summary>
	/// In an invalid or neutral scene, registration starts at once; in any other scene the account
	/// waits for the next neutral scene load. The cast gives null for a non-shadow account, and
	/// FastRegister logs that and returns.
	/// </summary>
	void HandleonAccountMayRegisterOnline(FAccountBase account)
	{
		if(MainController.actualSceneType == FSceneType.InvalidScene)
		{
			this.FastRegister(account as FAccountShadow);
		}
		else if(MainController.actualSceneType == FSceneType.NeutralScene)
		{
			this.FastRegister(account as FAccountShadow);
		}
		else
		{
			accountThatMayRegisterOnline = account;
		}
	}
	
	/// <summary>
	/// The prompt is shown only outside the game scene; in the game scene this handler does not
	/// invoke callback at all.
	/// </summary>
	void HandleonAccountLoginNeedsUIFeedbackToSwitch(FAccountBase obj, FAccountsManager.FinishAndCallbackDelegate callback)
	{
		
		if(MainController.actualSceneType != FSceneType.GameScene)
		{
			MainController.persistantGUI.ShowAcceptWindow(
				(choice) => {
					if(choice == 1)	// Yes
					{
						MainController.persistantGUI.ShowStatusPanel("Logging In " + obj.UserAlias);
						
						// Hides the status panel when the switch login finishes, whatever error it
						// reports.
						System.Action<LorsaVex.Error> callb = (err) => {
							MainController.persistantGUI.HideStatusPanel();
						};
							
						// Choice 1 passes true together with a completion callback; any other
						// choice declines with false and no callback.
						callback.Invoke(true, callb);
					}
					else
					{
						callback.Invoke(false, null);
					}
				}, 
				"Connection Available", 
				"Would you like to login online?");
		}
	}
	
	/// <summary>
	/// In offline mode, a deferred registration is dropped and the connection is checked again;
	/// online, the deferred account is registered now.
	/// </summary>
	void HandleNeutralSceneLoaded()
	{
		if(FAccountsManager.sharedManager.offlineMode)
		{
			accountThatMayRegisterOnline = null;
			FAccountsManager.sharedManager.RefreshConnectionStatus();
		}
		else
		{
			if(accountThatMayRegisterOnline != null)
			{	
				FastRegisterSignaledAccountOnline();
			}		
		}
	}

	private void DeRegisterEvents()
	{
		if(!eventsRegistered) return;
	
		FAccountsManager.onAccountLoggedIn -= this.OnLoggedIn;
		FAccountsManager.onAccountLoggedOut -= this.OnLoggedOut;
		FAccountsManager.onAccountSwitchedDueToConnStatus -= this.OnAccountSwitched;
		
		FAccountsManager.onAccountLoginNeedsUIFeedbackToSwitch -= HandleonAccountLoginNeedsUIFeedbackToSwitch;
		
		SceneControllerNeutral.neutralSceneLoaded -= HandleNeutralSceneLoaded;
		
		FAccountsManager.onAccountMayRegisterOnline -= HandleonAccountMayRegisterOnline;
		
		eventsRegistered = false;
	}
	

	
	
	/// <summary>
	/// actualAccount must be set first, because IncrementLoginCounter writes its stat through
	/// actualAccount.
	/// </summary>
	private void OnLoggedIn(FAccountBase ac)
	{
		actualAccount = ac;
		
		SaveLastAccount(ac.UserAlias);
		
		// Opens an empty status panel if none is visible, so the welcome text has a panel to
		// appear in before it hides after 2f.
		if(!MainController.persistantGUI.statusDisplayPanel.isVisible)
		   MainController.persistantGUI.ShowStatusPanel(string.Empty);
		MainController.persistantGUI.HideStatusPanel("Welcome '" + ac.UserAlias + "'", 2f);
		
		IncrementLoginCounter();
		CheckInterAppCommands();

		FAccountsManager.sharedManager.SyncOnlineAccountProgress();
		
		if(evt_PlayerLoggedIn != null)
		{
			evt_PlayerLoggedIn();
		}
	}

	
	/// <summary>
	/// A logout of any account other than actualAccount is ignored.
	/// </summary>
	private void OnLoggedOut(FAccountBase ac)
	{
		if(actualAccount == ac)
		{
			actualAccount = null;
			
			if(evt_PlayerLoggedOut != null)
			{
				try
				{
					evt_PlayerLoggedOut();
				}
				catch(System.Exception exc)
				{
					Debug.LogException(exc);
				}
			}
			
			ShowFirstLoginPanel();
		}
	}
	
	/// <summary>
	/// Replaces actualAccount when the manager switches accounts because the connection status
	/// changed; unlike OnLoggedIn, this does not count a login, save the alias or check inter-app
	/// data.
	/// </summary>
	void OnAccountSwitched(FAccountBase ac)
	{
		actualAccount = ac;
		
		Debug.Log(string.Format("LoginManager: actualAccount changed ({0})", ac.ConnectionType));

		if(evt_AccountSwitched != null)
		{
			try
			{
				evt_AccountSwitched(actualAccount);
			}
			catch(System.Exception exc)
			{
				Debug.LogException(exc);
			}
		}
	}
	
	
	/// <summary>
	/// With no last shadow account it runs FirstLogin. Offline, it auto-logs in the shadow account.
	/// Online, it auto-logs in the linked account when that one is online, and otherwise registers
	/// the shadow account online.
	/// </summary>
	void MAIN_LOGIN_PROCEDURE_ENTRYPOINT()
	{
		FAccountShadow lastShadowAccount =  LoadLastShadowAccount();
		
		if(lastShadowAccount == null)
		{
			FirstLogin();
		}
		else
		{
			if(FAccountsManager.sharedManager.offlineMode)
			{
				AutoLogin(lastShadowAccount);
			}
			else
			{
				// try to do a linked account login:
				
				if(lastShadowAccount.isLinked && lastShadowAccount.linkedAccount.Value.ConnectionType ==  FAccountsManager.ConnStatus.Online)
				{
					AutoLogin(lastShadowAccount.linkedAccount.Value);
				}
				else
				{
					// If FastRegister fails or the player declines to pick another name, it
					// auto-logs in the shadow account instead.
					FastRegister(lastShadowAccount);
				}
			}
		}
	}
	
	
	/// <summary>
	/// Offers social-platform login only when online or when more than one offline account exists,
	/// and only if the platform can generate identity signatures; otherwise it goes straight to the
	/// fast-register panel.
	/// </summary>
	private void FirstLogin()
	{
		if(PlayerPrefs.HasKey(kUserWantsSPLogin)) PlayerPrefs.DeleteKey(kUserWantsSPLogin);
		
		
		MainController.persistantGUI.HideStatusPanel();
		
		if(FAccountsManager.sharedManager.offlineMode == false 
		   || FAccountsManager.sharedManager.OfflineAccountCount > 1)
		{
			if(FSocialPlatform.ActiveSocialPlatform && FSocialPlatform.ActiveSocialPlatform.CanGenerateIdentityVerificationSignature)
			{				
				string name = FSocialPlatform.ActiveSocialPlatform.HumanReadableName;
				
				MainController.persistantGUI.ShowAcceptWindow(
					// accept delegate
					LoginThroughSPUserChoice, 
					// window title
					name, 
					// message
					string.Format("Do you want to use {0} ?", name),
					// wellformedBackstory --> null = don't show backstory (much like an empty string )
					null, 
					// acceptButtonName
					"Yes, please", 
					// rejectButtonName
					"No, thanks"
				);
			}
			else
			{
				this.ShowFastRegisterPanel();
			}
		}
		else
		{
			this.ShowFastRegisterPanel();
		}
	}

	/// <summary>
	/// Choice 0 means No and 1 means Yes; any other value does nothing and opens no panel.
	/// </summary>
	private void LoginThroughSPUserChoice(int choice)
	{
		switch(choice)
		{
		// No
		case 0 : 
			this.ShowFastRegisterPanel();
			break;
		
		// Yes
		case 1 : 
			// loginOnly is false, so verification may register a new server account; these
			// handlers replace the defaults FinishSPLoginOrFastRegister and SPLoginFailed.
			this.LoginThroughSocialPlatform(false, this.LoginOrRegisterThroughSPIfUserWantsTo, this.OnSocialPlatformFirstLoginFailed);
			break;
		}
		
	}
	
	private void LoginOrRegisterThroughSPIfUserWantsTo()
	{
		// Unsubscribes first, so later platform login events do not run this first-login path
		// again.
		this.DisconnectSPLoginEvents(this.LoginOrRegisterThroughSPIfUserWantsTo, this.OnSocialPlatformFirstLoginFailed);
		
		MainController.persistantGUI.HideStatusPanel();
		
		// Always passes 1, so the flow goes straight to FinishSPLoginOrFastRegister.
		CreateAccountTroughSocialPlatformCallback(1);
	}

	private void CreateAccountTroughSocialPlatformCallback(int choice)
	{
		if(choice == 1) // YES
		{
			PlayerPrefs.SetInt(kUserWantsSPLogin, 1);
			
			// m_rtsp_loginOnly was set to false by LoginThroughSocialPlatform, so this
			// verification may register an account.
			FinishSPLoginOrFastRegister();
		}
		else
		{
			OnSocialPlatformFirstLoginFailed(null);
		}
	}


	/// <summary>
	/// The error text is ignored; the player simply gets the fast-register panel.
	/// </summary>
	private void OnSocialPlatformFirstLoginFailed(string error)
	{
		this.DisconnectSPLoginEvents(this.LoginOrRegisterThroughSPIfUserWantsTo, this.OnSocialPlatformFirstLoginFailed);
		
		this.ShowFastRegisterPanel();
	}

	
	private void ShowFastRegisterPanel()
	{
		MainController.persistantGUI.HideStatusPanel();
		
		MainController.persistantGUI.ShowFastRegisterPanel(FAccountsManager.sharedManager.offlineMode);
	}
	
	
	/// <summary>
	/// When aliases exist, it preselects the last account's alias, or "default" if that account
	/// cannot be found; with no aliases, the parameterless overload reads the (empty) list again
	/// and uses lastLoginId.
	/// </summary>
	public void ManageLoginPanel()
	{
		List<string> ids = FAccountsManager.sharedManager.Accounts.GetAllUserAliases();
		
		if(ids.Count > 0)
		{
			FAccountShadow lastShadowAccount =  LoadLastShadowAccount();
			
			if(lastShadowAccount != null)
			{
				ShowLoginPanel(ids, lastShadowAccount.UserAlias);
			}
			else
			{
				ShowLoginPanel(ids, "default");
			}
		}
		else
		{
			ShowLoginPanel();
		}
	}
	
	
	
	/// <summary>
	/// Applies only to an online current account. If the platform ID stored in its profile scope is
	/// missing or differs from the current platform user, and the player has not yet been told, it
	/// offers linking once; the told flag is saved whatever the player chooses.
	/// </summary>
	private void OnSPLoginSuccess()
	{
		if(actualAccount != null && actualAccount.ConnectionType == FAccountsManager.ConnStatus.Online)
		{
			string lastLinkedGCId = actualAccount.GetString(FSocialPlatform.ActiveSocialPlatform.FNSSocialPlatformIdentifier, null, (int)LorsaVex.GameDatumScope.Profile);
			
			if(lastLinkedGCId == null || lastLinkedGCId.Equals(FSocialPlatform.ActiveSocialPlatform.User.Identifier) == false)
			{
				bool toldUserLinkIsAvailable = FPlayerPrefs.GetBool("accountLinkTold", true, true);
				
				if(toldUserLinkIsAvailable == false)
				{
					string socialPlatformName = FSocialPlatform.ActiveSocialPlatform.HumanReadableName;
					
					MainController.persistantGUI.ShowAcceptWindow(
						LinkAcceptDelegate, 
						"Link to " + socialPlatformName, 
						
						"Linking your Frozen Account to your " + socialPlatformName + " account allows you to port your Frozen Account on any " + socialPlatformName + "-enabled devices in one click. Link now?"
					);
					
					FPlayerPrefs.SetBool("accountLinkTold", true, true, true);
					PlayerPrefs.Save();
				}
			}
		}
	}
	
	/// <summary>
	/// Status 1 (accept) opens the account panel; any other value does nothing.
	/// </summary>
	private void LinkAcceptDelegate(int status)
	{
		if(status == 1)
		{
			MainController.persistantGUI.ShowAccountPanel();
		}
	}
	
	
	/// <summary>
	/// Adds 1 to the offline or online counter, depending on the mode at login; actualAccount must
	/// already be set.
	/// </summary>
	private void IncrementLoginCounter()
	{
		if(FAccountsManager.sharedManager.offlineMode)
			actualAccount.SetStat("offline_login_counter", 1L, LorsaVex.GameDatumMergeCondition.Always, LorsaVex.GDBSetMode.Add, LorsaVex.GameDatumScope.Game);
		else
			actualAccount.SetStat("online_login_counter", 1L, LorsaVex.GameDatumMergeCondition.Always, LorsaVex.GDBSetMode.Add, LorsaVex.GameDatumScope.Game);
	}
	
	/// <summary>
	/// Any exception from showing the panel is discarded, so logout and error handling continue
	/// past it.
	/// </summary>
	private void ShowFirstLoginPanel()
	{
		try
		{
			MainController.persistantGUI.ShowFirstLoginPanel();
		}
		catch{}
	}
	
	private void ShowLoginPanel()
	{
		ShowLoginPanel(FAccountsManager.sharedManager.Accounts.GetAllUserAliases(), this.lastLoginId);
	}
	
	
	/// <summary>
	/// The panel and the connection refresh both need persistantGUI; in offline mode, every showing
	/// of the panel also asks for a new connection check.
	/// </summary>
	private void ShowLoginPanel(List<string> ids, string lastUID, LorsaVex.Error error = LorsaVex.Error.OperationSuccess)
	{
		bool isOffline = FAccountsManager.sharedManager.offlineMode;
		
		if(MainController.persistantGUI)
		{
			MainController.persistantGUI.ShowLoginPanel(ids, lastUID, isOffline, error);
			
			if(isOffline)
			{
				FAccountsManager.sharedManager.RefreshConnectionStatus();
			}
		}
	}
	
	public bool RemoveOfflineAccount(string id)
	{
		return FAccountsManager.sharedManager.RemoveShadowAccountByAlias(id);
	}
	
	/// <summary>
	/// After offline mode is forced, ManageLoginPanel chooses which alias to preselect.
	/// </summary>
	public void ForceOfflineMode()
	{
		FAccountsManager.sharedManager.ForceOfflineMode(
			() => {
				ManageLoginPanel();
			},
			
			true
		);
		
	}
	
	/// <summary>
	/// Uses the lastLoginId field as it is, without reloading it from storage as ManageLoginPanel
	/// does.
	/// </summary>
	public void GoOffline()
	{
		FAccountsManager.sharedManager.ForceOfflineMode(
			() => {
				ShowLoginPanel(FAccountsManager.sharedManager.Accounts.GetAllUserAliases(), this.lastLoginId);
			},
			
			true
		);
	}
	
	/// <summary>
	/// The handler is invoked directly, so it must not be null.
	/// </summary>
	public void GoOfflineWithCompletitionHandler(System.Action CompletitionHandler)
	{
		FAccountsManager.sharedManager.ForceOfflineMode(
			() => {
				CompletitionHandler();
			},
			
			true
		);
	}	
	
	/// <summary>
	/// Logs in with stored credentials: a null password marks it as auto-login, so Login does not
	/// overwrite the saved password. If the account cannot log in, the login panel opens with its
	/// alias preselected.
	/// </summary>
	public void AutoLogin(FAccountBase account)
	{
		if(account.CanLogin)
		{
			MainController.persistantGUI.ShowStatusPanel("Logging In " + account.UserAlias);
			
			// Cleared during the attempt; OnLoggedIn sets it again when the login succeeds.
			actualAccount = null;
			
			Login(account, null /*password*/, false, true /* remember password */, account.UsesTemporaryPassword, false, null, (error, ac) => {
				
				MainController.persistantGUI.HideStatusPanel();
				
			});	
		}
		else
		{
			ShowLoginPanel(FAccountsManager.sharedManager.Accounts.GetAllUserAliases(), account.UserAlias);
		}
	}
	
	
	
	

		
	/// <summary>
	/// Plain-text password, not temporary, no identity signature.
	/// </summary>
	public void LogInToAccount(string userAlias, string password, bool remember)
	{
		LogInToAccount(userAlias, password, remember, true, false, null);
	}

	
	public void LogInToAccount(string userAlias, string password, bool remember, bool isPlainTextLogin, bool isTemporaryPassword, LorsaVex.IDSignature idSig)
	{
		
		MainController.persistantGUI.ShowStatusPanel("Logging In " + userAlias);
		
		actualAccount = null;
		
		
		Login(userAlias, password, isPlainTextLogin, remember, isTemporaryPassword, idSig, (error, ac) => {
			
			MainController.persistantGUI.HideStatusPanel();
			
		});				
		
	}
	
	/// <summary>
	/// Resolves an alias to an account. An unknown alias creates an online account when online, or
	/// a shadow account when offline, and is marked justCreated so a failed new online account is
	/// discarded. An empty alias gives LoginDataRequired and a failed creation gives
	/// UnavailableUserAlias; both are reported with a null account, which leads to the first-login
	/// panel.
	/// </summary>
	private void Login(string userAlias, string password, bool isPlainTextPassword, bool rememberPassword, bool isTemporaryPassword, LorsaVex.IDSignature idSig, System.Action<LorsaVex.Error, FAccountBase> callback)
	{
		FAccountBase account = null;
		
		LorsaVex.Error result = LorsaVex.Error.OperationFailed;
		
		// An empty password means this is an auto-login using the stored credentials.
		bool isAutoLogin = string.IsNullOrEmpty(password);
		
		if(string.IsNullOrEmpty(userAlias)) 
		{
			Debug.Log("Login attempt with null or empty userAlias");
			result = LorsaVex.Error.LoginDataRequired;
		}
		else
		{
			account = FAccountsManager.sharedManager.Accounts.FindByUserAlias(userAlias);
			
			bool justCreated = false;
			
			if(account == null)
			{
				justCreated = true;
				
				if(FAccountsManager.sharedManager.offlineMode == false)
				{
					account = FAccountsManager.sharedManager.CreateOnlineAccount(userAlias);
				}
				else // offline mode
				{
					account = FAccountsManager.sharedManager.CreateShadowAccount(userAlias);
				}
			}
			
			if(account != null)
			{
				// note: password should be obscured by now (remember to compare password when password == null!)
				Login(account, password, isPlainTextPassword, rememberPassword, isTemporaryPassword, justCreated, idSig, callback);
				
				return;
			}
			else
			{
				result = LorsaVex.Error.UnavailableUserAlias;
			}
		}
		
		HandleLoginResult(account, isAutoLogin, false, rememberPassword, result, callback);
		
	}
		
	/// <summary>
	/// Sets the password only when one is given, then applies the remember flag. If the account can
	/// log in, the result of the asynchronous login goes to HandleLoginResult; otherwise
	/// LoginDataRequired is reported right away. Either way, the callback runs once.
	/// </summary>
	private void Login(FAccountBase account, string password, bool isPlainTextPassword, bool rememberPassword, bool isTemporaryPassword, bool justCreated, LorsaVex.IDSignature idSig, System.Action<LorsaVex.Error, FAccountBase> callback)
	{
		LorsaVex.Error result = LorsaVex.Error.OperationFailed;
		
		bool isAutoLogin = System.String.IsNullOrEmpty(password);
		
		if(account != null)
		{
			Debug.Log(string.Format("LoginManager:<b>Login</b>(userAlias={0}, isPlainTextPassword={1}, rememberPassword={2}, isTemporaryPassword={3}, justCreated={4})", account.UserAlias, isPlainTextPassword, rememberPassword, isTemporaryPassword, justCreated));
			
			if(isAutoLogin == false)
			{
				account.SetPassword(password, isPlainTextPassword, isTemporaryPassword);
			}
			
			account.DontRememberPassword = !rememberPassword;
			
			if(account.CanLogin)
			{
				account.Login(idSig, (err) => {
					
					HandleLoginResult(account, isAutoLogin, justCreated, rememberPassword, err, callback);
					
				});
				
				return;
			}
			else
			{
				result = LorsaVex.Error.LoginDataRequired;
			}
				
		}
		else
		{
			Debug.LogError("LoginManager:Login(): cannot login null account");
		}
		
		HandleLoginResult(account, isAutoLogin, justCreated, rememberPassword, result, callback);
	}

	
	
	/// <summary>
	/// Adjusts the error, saves dirty accounts, invokes the callback, then runs the error UI.
	/// Example: an online auto-login of an existing account that returns AuthenticationFailed
	/// becomes AuthFailedPasswordMyHaveBeenChanged, so HandleLoginError forgets the password and
	/// opens the login panel.
	/// </summary>
	private void HandleLoginResult(FAccountBase account, bool isAutoLogin, bool justCreated, bool rememberPassword, LorsaVex.Error error, System.Action<LorsaVex.Error, FAccountBase> callback)
	{
		if(account != null)
		{
			if(error != LorsaVex.Error.OperationSuccess)
			{
				Debug.Log(string.Format("[DEBUG] Could not log into account '{0}' error was: {1}", account.UserAlias, error));
				
				// A newly created online account that failed to log in is removed from the pool,
				// so it is not saved.
				if(justCreated && FAccountsManager.sharedManager.offlineMode == false)
				{
					Debug.Log(string.Format("[DEBUG] LoginManager: non-existant account '{0}' will not be saved.", account.UserAlias));
					
					account.RemoveFromPool();
				}
				else if(isAutoLogin && error == LorsaVex.Error.AuthenticationFailed && justCreated == false && FAccountsManager.sharedManager.offlineMode == false)
				{
					error = LorsaVex.Error.AuthFailedPasswordMyHaveBeenChanged;
				}
			}
			
			if(account.IsDirty)
			{
				FAccountsManager.sharedManager.SaveAccounts(false);
			}
		}
		
		// The callback runs before HandleLoginError, so the caller's status panel is hidden before
		// any error dialog or panel appears.
		if(callback != null) callback(error, account);
		
		HandleLoginError(account, error, isAutoLogin);
	}
	
	
	/// <summary>
	/// Maps the error to a panel: defaultPanel 0 opens the login panel, 1 the fast-register panel
	/// and -1 the first-login panel. A null account always goes to the first-login panel.
	/// </summary>
	private void HandleLoginError(FAccountBase ac, LorsaVex.Error error, bool isAutoLogin)
	{
		if(ac == null)
		{
			ShowFirstLoginPanel();
			return;
		}
		
		bool showLoginPanel = false;
		
		int defaultPanel = -1;
		
		bool showWarning = true;
							
		switch(error)
		{
			case LorsaVex.Error.OperationSuccess :
			
				break;
				
			case LorsaVex.Error.AuthFailedPasswordMyHaveBeenChanged :
				
				// Accounts with a temporary password, as set by social-platform login, repeat that
				// login in login-only mode instead of asking for a password.
				if(ac.UsesTemporaryPassword)
				{
					LoginThroughSocialPlatform(true);
				}
				else
				{
					if(ac.UsesTemporaryPassword == false)
					{
						// Forgets the stored password, so the next auto-login does not retry the
						// rejected one.
						ac.ForgetPassword();
					}
					
					showLoginPanel = true;
					defaultPanel = 0;
				}
															
				break;
				
						
			case LorsaVex.Error.AuthenticationFailed :
				
				if(ac.UsesTemporaryPassword)
				{
					LoginThroughSocialPlatform(true);
				}
				else
				{
					showLoginPanel = true;
					
					defaultPanel = 0;
				}
				break;
				
			// The server needs a registration, so the fast-register panel opens.
			case LorsaVex.Error.RegistrationRequired :
				
				showLoginPanel = true;
				defaultPanel = 1;
				break;
				
			default :
			
				showLoginPanel = true;
				// A failed auto-login keeps defaultPanel at -1 and ends on the first-login panel;
				// a manual login returns to the login panel.
				if(isAutoLogin == false)
				{
					defaultPanel = 0;
				}
				break;
		}
		
		
		if(showLoginPanel)
		{
			bool gotoStandardProcedure = true;
			
			// When an auto-login of a linked online account fails with AuthenticationFailed or
			// RequestError, it auto-logs in the linked shadow account instead of showing any UI.
			if(isAutoLogin)
			{
				if(error == LorsaVex.Error.AuthenticationFailed
				|| error == LorsaVex.Error.RequestError)
				{
					if(ac.ConnectionType == FAccountsManager.ConnStatus.Online && ac.isLinked == true)
					{
						FAccountShadow shadowAccount = ac.linkedAccount.Value as FAccountShadow;
						
						if(shadowAccount != null)
						{
							gotoStandardProcedure = false;
							AutoLogin(shadowAccount);
						}
						
					}	
				}
			}
			
			if(gotoStandardProcedure)
			{
				if(showWarning)
				{
					// The readable error is logged and shown in a dialog before the chosen panel
					// opens.
					Debug.LogError(LorsaVexConst.GetHumanReadableErrorDescription(error));
					
					MainController.persistantGUI.ShowAcceptWindow(null, "Login Failed", LorsaVexConst.GetHumanReadableErrorDescription(error));	
				}
				
				switch(defaultPanel)
				{
					case 0 :
						ShowLoginPanel(FAccountsManager.sharedManager.Accounts.GetAllUserAliases(), ac.UserAlias, error);
						break;
						
					case 1 :
						ShowFastRegisterPanel();
						break;
						
					default :
						ShowFirstLoginPanel();
						break;
				}
			}
		}
	}
	
	
	/// <summary>
	/// Works only when actualAccount is an FAccount; a null or other account reports
	/// OperationFailed through the callback, which may be null.
	/// </summary>
	public void RequestPasswordChangeForActualAccount(string emailIfAccountHasNone, System.Action<LorsaVex.Error> callback)
	{
		if(actualAccount == null)
		{
			Debug.LogError("actualAccount == null");
			if(callback != null) callback(LorsaVex.Error.OperationFailed);
			return;
		}
		
		FAccount frozenAccount = actualAccount as FAccount;
		
		if(frozenAccount != null)
		{
			frozenAccount.RequestOnlinePasswordChange(emailIfAccountHasNone, callback);
		}
		else
		{
			Debug.LogError("Actual account is not an online account: " + actualAccount.GetType());
			
			if(callback != null) callback(LorsaVex.Error.OperationFailed);
		}
	}
	
	/// <summary>
	/// Same checks as RequestPasswordChangeForActualAccount; only an FAccount can change its online
	/// password.
	/// </summary>
	public void ChangePasswordForActualAccount(string oldPass, string newPass, System.Action<LorsaVex.Error> callback)
	{
		if(actualAccount == null)
		{
			Debug.LogError("actualAccount == null");
			if(callback != null) callback(LorsaVex.Error.OperationFailed);
			return;
		}
		
		FAccount frozenAccount = actualAccount as FAccount;
		
		if(frozenAccount != null)
		{
			frozenAccount.ChangeOnlinePassword(oldPass, newPass, callback);
		}
		else
		{
			Debug.LogError("Actual account is not an online account: " + actualAccount.GetType());
			if(callback != null) callback(LorsaVex.Error.OperationFailed);
		}
	}
	
	/// <summary>
	/// actualAccount is not cleared here; OnLoggedOut clears it when the manager raises the logout
	/// event.
	/// </summary>
	public void LogoutFromActualAccount()
	{
		if(actualAccount != null)
		{
			actualAccount.Logout();
		}
		else
		{
			Debug.LogError("FLoginManager - LogoutFromActualAccount() but actualaccount is null");
		}
	}
	
	private void GeneralCloudFailure(LorsaVex.Error error)
	{
		ShowWarningWindow(error);
	}
	
	/// <summary>
	/// Only logs the error; no window is shown.
	/// </summary>
	private void ShowWarningWindow(LorsaVex.Error error)
	{
		Debug.LogError("Generic Cloud Error: " + error);
	}
	
	
	/// <summary>
	/// Removing a handler that is not subscribed does nothing, so callers can unsubscribe before
	/// subscribing to keep a handler from being attached twice.
	/// </summary>
	private void DisconnectSPLoginEvents(FSocialPlatform.LoginSuccessDelegate success, FSocialPlatform.LoginFailedDelegate failure)
	{
		FSocialPlatform.onLoginSuccess -= success;
		FSocialPlatform.onLoginFailed -= failure;
	}
	
	void ConnectSPLoginEvents(FSocialPlatform.LoginSuccessDelegate success, FSocialPlatform.LoginFailedDelegate failure)
	{
		FSocialPlatform.onLoginSuccess += success;
		FSocialPlatform.onLoginFailed += failure;
	}
	
	
	/// <summary>
	/// Fills in the default handlers, then calls failure at once if there is no platform or it
	/// cannot generate signatures. If the platform is already logged in, success runs immediately;
	/// otherwise the handlers are subscribed, the platform login starts, and each handler
	/// unsubscribes itself when it runs.
	/// </summary>
	public void LoginThroughSocialPlatform(
		bool loginOnly = false,
		FSocialPlatform.LoginSuccessDelegate success = null, 
		FSocialPlatform.LoginFailedDelegate failure = null
	)
	{
		if(success == null)
		{
			success = this.FinishSPLoginOrFastRegister;
		}
		
		if(failure == null)
		{
			failure = this.SPLoginFailed;
		}
		
		if(FSocialPlatform.ActiveSocialPlatform == null)
		{
			failure("No social platform to login to");
			return;
		}
		else if(FSocialPlatform.ActiveSocialPlatform.CanGenerateIdentityVerificationSignature == false)
		{
			failure("Current Social Platform is not supported for login operations");
			return;
		}

		Debug.Log(string.Format("<b>Login Through Social Platform</b> FSocialPlatform.IsLoggedIn: {0} loginOnly: {1}", FSocialPlatform.ActiveSocialPlatform.IsLoggedIn, loginOnly));
		
		this.DisconnectSPLoginEvents(success, failure);
		
		// Stored in a field because the success delegate takes no parameters;
		// FinishSPLoginOrFastRegister reads it and resets it.
		m_rtsp_loginOnly = loginOnly;
			
		if(FSocialPlatform.ActiveSocialPlatform.IsLoggedIn == false)
		{
			string socialPlatformName = FSocialPlatform.ActiveSocialPlatform.HumanReadableName;
			
			MainController.persistantGUI.ShowStatusPanel("Login " + socialPlatformName + " account ...");
		
			ConnectSPLoginEvents(success, failure);
	
			FSocialPlatform.ActiveSocialPlatform.Login();
		}
		else
		{
			success();
		}
		
	}
	
	/// <summary>
	/// Login-only mode for the pending social-platform verification; reset to false each time it is
	/// read.
	/// </summary>
	private bool m_rtsp_loginOnly;
	
	/// <summary>
	/// Password held from LinkActualAccountToSocialPlatform until the signature callback, which
	/// takes it and sets it to null.
	/// </summary>
	private string m_ltsp_Pwd;

	
	/// <summary>
	/// Unsubscribes the default handlers, then asks the platform for an identity signature. A valid
	/// signature starts the server login under the platform user name, or the local player name if
	/// the platform is not logged in. On a signature error in offline login-only mode, it uses a
	/// local shadow account with that name; otherwise it shows an error and the fast-register
	/// panel.
	/// </summary>
	private void FinishSPLoginOrFastRegister()
	{
		this.DisconnectSPLoginEvents(this.FinishSPLoginOrFastRegister, this.SPLoginFailed);
		
		string socialPlatformName = FSocialPlatform.ActiveSocialPlatform.HumanReadableName;
		
		MainController.persistantGUI.ShowStatusPanel("Verifying " + socialPlatformName + " account ...");
		
		FSocialPlatform.ActiveSocialPlatform.GenerateIdentityVerificationSignature(
				idSig => { 
				
					// Captured and reset at once, so a later verification does not inherit this
					// call's mode.
					bool iAmLoginOnly = m_rtsp_loginOnly;
				
					m_rtsp_loginOnly = false;
				
					if(idSig != null)
					{
						if(string.IsNullOrEmpty(idSig.Error))
						{
							string userName = FSocialPlatform.ActiveSocialPlatform.IsLoggedIn ? FSocialPlatform.ActiveSocialPlatform.User.Name : FNetwork.LocalPlayer.Name;
							
							this.DoSpLoginWithUserName(userName, idSig, iAmLoginOnly);
						}
						else
						{
							Debug.LogError("FastRegister Error: idSig.error: " + idSig.Error);
							
							bool iNeedRegisterOnlinePopup = true;
							
							if(iAmLoginOnly)
							{
								if(FAccountsManager.sharedManager.offlineMode)
								{
									string userName = FSocialPlatform.ActiveSocialPlatform.IsLoggedIn ? FSocialPlatform.ActiveSocialPlatform.User.Name : FNetwork.LocalPlayer.Name;
									
									FAccountShadow shadowAccount = FAccountsManager.sharedManager.FindShadowAccountByAlias(userName);
									
									if(shadowAccount == null)
									{
										// No shadow account has that name, so one is created; if
										// creation fails, the error dialog path below runs.
										shadowAccount = FAccountsManager.sharedManager.CreateShadowAccount(userName);
									}
									
									if(shadowAccount != null)
									{
										iNeedRegisterOnlinePopup = false;
										AutoLogin(shadowAccount);
									}
									
								}	
							}
							
							if(iNeedRegisterOnlinePopup)
							{
								MainController.persistantGUI.HideStatusPanel();
								
								MainController.persistantGUI.ShowAcceptWindow(null, "Account Verification Failed", "GameCenter reported the following error: " + idSig.HumanReadableError);
								
								this.ShowFastRegisterPanel();
							}
						}
					}
					else
					{
						MainController.persistantGUI.HideStatusPanel();
								
						MainController.persistantGUI.ShowAcceptWindow(null, "Account Verification Failed", "Sorry, a valid signature for your account could not be generated.\nPlease, try later.");
								
						this.ShowFastRegisterPanel();
						
						Debug.LogError("FastRegister Error: idSig == null");
					}
		
				}
		);
	}
	
	/// <summary>
	/// Runs the server social-platform login as a coroutine. On success it logs in with the
	/// returned alias and password. A taken name while registering asks for another name and calls
	/// itself again with the same signature. RegistrationRequired in login-only mode opens fast
	/// register; any other error shows a dialog and then fast register.
	/// </summary>
	private void DoSpLoginWithUserName(string userAlias, LorsaVex.IDSignature idSig, bool loginOnly)
	{

		this.StartCoroutine(
			LorsaVexConnection.SPLogin(
				userAlias, 
                idSig, 
                loginOnly, 
                (result, context) => 
                {
                    if (result.error == LorsaVex.Error.OperationSuccess)
                    {
                        MainController.persistantGUI.HideStatusPanel();

						string loginAlias;
						// If "ua" or "pwd" is missing, the value stays null; a null alias then
						// makes Login report LoginDataRequired, which ends on the first-login
						// panel.
						result.hashTable.TryGetValue("ua", out loginAlias); // login alias equals provided userName except when there was a naming conflict
						string passWord;
						result.hashTable.TryGetValue("pwd", out passWord);

                        bool isTemporaryPassword;
                        bool rememberPassword;
                        
                        // The temporary flag makes later authentication failures go back through
                        // social-platform login in HandleLoginError instead of the password panel.
                        isTemporaryPassword = true;
                        rememberPassword = true;
                        
                        bool isPlainTextPassword = false;

						LogInToAccount(loginAlias, passWord, rememberPassword, isPlainTextPassword, isTemporaryPassword, idSig);
                    }
                    else if(!loginOnly && result.error == LorsaVex.Error.UnavailableUserAlias)
                    {
                    	MainController.persistantGUI.HideStatusPanel();
                    	
                    	MainController.persistantGUI.ShowTextFieldPanel
						(
							"Unavailable User Name", 
							"Please, choose another user name:",
							"Cancel", 
							"Register", 
							delegate (bool accepted, string val){
								
								if(!accepted)
								{
									ShowFastRegisterPanel();
								}
								else
								{
									MainController.persistantGUI.ShowStatusPanel("Retrying registration ...");
									
									// retry registering
									DoSpLoginWithUserName(val, idSig, loginOnly);
								}
								
							}, 
							
							userAlias, false
						);
                    }
                    else if(loginOnly && result.error == LorsaVex.Error.RegistrationRequired)
                    {
                    	// ShowFastRegisterPanel hides the status panel itself.
                    	ShowFastRegisterPanel();
                    }
                    else
                    {
                        MainController.persistantGUI.HideStatusPanel();
                    
                        MainController.persistantGUI.ShowAcceptWindow(null, "Account Verification Failed", "Account verification failed with the following error:\n" + 
                                LorsaVexConst.GetHumanReadableErrorDescription(result.error)
                        );
                        
                        ShowFastRegisterPanel();
                        
                        Debug.LogError("FastRegister Error: " + result.error);
                    }
                }, 
                null
            ) 		
		);
	}
	
	
	
	private void SPLoginFailed(string error)
	{
		this.DisconnectSPLoginEvents(this.FinishSPLoginOrFastRegister, this.SPLoginFailed);
		
		MainController.persistantGUI.HideStatusPanel();
		
		MainController.persistantGUI.ShowAcceptWindow(FSocialPlatform.ActiveSocialPlatform ? FSocialPlatform.ActiveSocialPlatform.HumanReadableName : "Social Login", "Login Failed:\n" + error, "Ok");
		
		Debug.LogWarning("Sorry, but login to social platform failed! " + error);
		
		this.ShowFastRegisterPanel();
	}
	
	
	
	/// <summary>
	/// Keeps the account in accountThatMayRegisterOnline and asks the player;
	/// PassToAnOnlineAccountCallback either registers it or clears it.
	/// </summary>
	private void AskToFastRegisterOnline(FAccountBase account)
	{
		if(account != null)
		{
			accountThatMayRegisterOnline = account;
			
			MainController.persistantGUI.ShowAcceptWindow(PassToAnOnlineAccountCallback, "Create Online Account", "You may create an online account to sync your progress!");
		}
	}
	
	private void PassToAnOnlineAccountCallback(int choice)
	{
		if(choice == 1)
		{
			FastRegisterSignaledAccountOnline();
		}
		else
		{
			accountThatMayRegisterOnline = null;
		}
	}
	
	
	/// <summary>
	/// The field is cleared before registering, so a neutral scene load during registration does
	/// not start a second registration of the same account.
	/// </summary>
	private void FastRegisterSignaledAccountOnline()
	{
		if(accountThatMayRegisterOnline != null)
		{
			FAccountShadow shadowAccount = accountThatMayRegisterOnline as FAccountShadow;
			
			accountThatMayRegisterOnline = null;
			
			FastRegister(shadowAccount);
		}
	}
	
	/// <summary>
	/// Finds or creates a shadow account with the alias and registers it online; if no shadow
	/// account can be created, it shows an error and the fast-register panel.
	/// </summary>
	public void FrozenFastRegister(string userAlias)
	{
		FAccountShadow shadowAccount = FAccountsManager.sharedManager.FindShadowAccountByAlias(userAlias);
		
		if(shadowAccount == null)
		{
			shadowAccount = FAccountsManager.sharedManager.CreateShadowAccount(userAlias);
		}
		
		if(shadowAccount == null)
		{
				
				MainController.persistantGUI.ShowAcceptWindow(null, "Fast Register", "Operation failed:\nCould not create local account.");
				
				this.ShowFastRegisterPanel();
				
				Debug.LogError("FrozenFastRegister Error: Could not create local account");
		}
		else
		{
			FastRegister(shadowAccount);
		}
	}
	
	/// <summary>
	/// Creates an online account from the shadow account, named userAlias or, when that is empty,
	/// the shadow account's alias. Success auto-logs in the online account. A taken alias lets the
	/// player pick another name, prefilled with a suggestion; accepting calls this method again.
	/// Declining, or any other error, auto-logs in the shadow account.
	/// </summary>
	public void FastRegister(FAccountShadow shadowAccount, string userAlias = null)
	{
		if(shadowAccount == null)
		{
			Debug.LogError("FastRegister: shadowAccount == null");
			
			return;
		}
		
		if(string.IsNullOrEmpty(userAlias))
		{
			userAlias = shadowAccount.UserAlias;	
		}

		MainController.persistantGUI.ShowStatusPanel("Registering " + userAlias + " online ...");
		
		shadowAccount.AutoCreateOnlineAccount(
			
			(LorsaVex.Error error, FAccount onlineAccount) => {
				
				MainController.persistantGUI.HideStatusPanel();

				switch(error)
				{
					case LorsaVex.Error.OperationSuccess : 
					{
							if(onlineAccount != null)
							{
								AutoLogin(onlineAccount);				
							}
							else
							{
								Debug.LogError("onlineAccount == null BUG");
							}
						
						} break;
						
						
					case LorsaVex.Error.UnavailableUserAlias : 
					{
								
							MainController.persistantGUI.ShowAcceptWindow(
								
								(choice) => {
					
									if(choice == 1) // YES
									{
										// Example: "pilot" becomes "pilot" plus a number from 0 to
										// 999, such as "pilot417".
										userAlias = SuggestFastRegisterAlias(userAlias);
										
										MainController.persistantGUI.ShowTextFieldPanel
										(
											"Insert Username", 
											"", 
											"Cancel", 
											"Ok", 
											(accepted, value) => { 
			
												if(accepted)
												{
													userAlias = value;
													
													FastRegister(shadowAccount, userAlias);
												}
												else
												{
													AutoLogin(shadowAccount);
												}
												
												MainController.persistantGUI.HideTextFieldPanel();
											},
											
											userAlias, true
										);
									}
									else
									{
										AutoLogin(shadowAccount);
									}
									
								}, 
								
								"Username already in use", 
								"To complete your account online registration and sync your progress you must choose another username."
							);
					} break;
					
					default :
					{
							MainController.persistantGUI.ShowAcceptWindow(null, "Fast Register", LorsaVexConst.GetHumanReadableErrorDescription(error));
							
							Debug.LogError("FrozenFastRegister Error: " + error);
							
							AutoLogin(shadowAccount);
					
					} break;
				}
				
			}, 
			
			userAlias
		);
					
	}
	
	/// <summary>
	/// Random.Range with int arguments excludes the maximum, so the suffix is 0–999; the result is
	/// not checked for availability, and a null or empty alias comes back unchanged.
	/// </summary>
	private static string SuggestFastRegisterAlias(string unavailableUserAlias)
	{
		string result = unavailableUserAlias;
		
		if(!string.IsNullOrEmpty(unavailableUserAlias))
		{
			result = unavailableUserAlias + Random.Range(0, 1000);
		}
		
		return result;
	}
	
	/// <summary>
	/// Needs a current account and a platform that can generate signatures. The password is kept
	/// for the asynchronous step; if the platform is not logged in, its login runs first with the
	/// link handlers, otherwise linking continues at once.
	/// </summary>
	public void LinkActualAccountToSocialPlatform(string actualAccountPasswordInPlainText)
	{
		if(actualAccount == null)
		{
			Debug.LogError("LinkActualAccountToSocialPlatform But No Account Logged In.");
			return;
		}
		
		if(FSocialPlatform.ActiveSocialPlatform == null)
		{
			Debug.LogError("No active social platform");
			return;
		}

		if(FSocialPlatform.ActiveSocialPlatform.CanGenerateIdentityVerificationSignature == false)
		{
			MainController.persistantGUI.ShowAcceptWindow(null, "Login Failure", "Sorry, but current network protocol is unable to generate an identity verification signature.");
			Debug.LogWarning("Sorry, but current network protocol is unable to generate an identity verification signature.");
			return;
		}
		
		Debug.Log(string.Format("<b>Link to Social Platform</b> FSocialPlatform.IsLoggedIn: {0}", FSocialPlatform.ActiveSocialPlatform.IsLoggedIn));
		
		MainController.persistantGUI.ShowStatusPanel("Linking to " + FSocialPlatform.ActiveSocialPlatform.HumanReadableName + " account");
		
		m_ltsp_Pwd = actualAccountPasswordInPlainText;
		

		
		if(FSocialPlatform.ActiveSocialPlatform.IsLoggedIn == false)
		{
			this.DisconnectSPLoginEvents(this.OnSPLoginSuccessLinkAccount, this.OnSPLoginFailureLinkAccount);
			
			this.ConnectSPLoginEvents(this.OnSPLoginSuccessLinkAccount, this.OnSPLoginFailureLinkAccount);
	
			Debug.Log("LinkActualAccountToSocialPlatform  calling FSocialPlatform.ActiveSocialPlatform.Login()");
			
			FSocialPlatform.ActiveSocialPlatform.Login();
		}
		else
		{
			OnSPLoginSuccessLinkAccount();
		}
	}
	
	/// <summary>
	/// Unsubscribes the link handlers, generates a signature and links actualAccount with the
	/// stored password. A wrong password reopens the link panel only for accounts without a
	/// temporary password; UnavailableUserAlias means another account already holds this platform
	/// link.
	/// </summary>
	private void OnSPLoginSuccessLinkAccount()
	{
		this.DisconnectSPLoginEvents(this.OnSPLoginSuccessLinkAccount, this.OnSPLoginFailureLinkAccount);
		
		FSocialPlatform.ActiveSocialPlatform.GenerateIdentityVerificationSignature(
				idSig => { 

					// Takes the password out of the field and clears it before the asynchronous
					// link call.
					string passWord = m_ltsp_Pwd;
					
					m_ltsp_Pwd = null;
					
					actualAccount.LinkToSocialPlatform(
					
						passWord, 
						
						idSig, 
						
						(err) => {
						
							if(err == LorsaVex.Error.OperationSuccess)
							{
								MainController.persistantGUI.HideStatusPanel("Your Frozen Account is now linked to your GameCenter account.", 2);
								
								Debug.Log("Account linked.");
							}
							else if(err == LorsaVex.Error.AuthenticationFailed)
							{
								MainController.persistantGUI.HideStatusPanel("The password is wrong.\nPlease, reinsert your password.", 2);
	
								if(!actualAccount.UsesTemporaryPassword)
								{
									MainController.persistantGUI.ShowLinkAccountPanel();
								}
							}
							else if(err == LorsaVex.Error.UnavailableUserAlias)
							{
								MainController.persistantGUI.HideStatusPanel("Another account is already linked to this GameCenter account.", 2);
							}
							else
							{
								Debug.LogError("LinkAccount Error: " + err);
								
								MainController.persistantGUI.HideStatusPanel();
								
								MainController.persistantGUI.ShowAcceptWindow("Link Account", "We are sorry.\nOur system seems unable to process your request.\nPlease, try later.");
							}
							
						}
					);		
				}
		);
	}
	
	/// <summary>
	/// Unsubscribes both link handlers, so a later platform login does not continue linking.
	/// </summary>
	private void OnSPLoginFailureLinkAccount(string error)
	{
		this.DisconnectSPLoginEvents(this.OnSPLoginSuccessLinkAccount, this.OnSPLoginFailureLinkAccount);
		
		MainController.persistantGUI.HideStatusPanel();
		
		MainController.persistantGUI.ShowAcceptWindow("Link Account Failed", error, "Ok");
		
		Debug.LogWarning("Sorry, but login to social platform failed! " + error);
	}
	
}
