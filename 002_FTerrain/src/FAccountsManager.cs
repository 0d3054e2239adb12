using UnityEngine;
using System;
using System.Collections;
using Random = UnityEngine.Random;

/// <summary>
/// LoggedInAccount: the account that holds character, lives and loot when playing the game.
/// One either online or offline/shadow account in logged in state.
/// 
/// DefaultAccount: fallback local account that hold character, lives and loot when no other account is logged in.
/// This is a shadow account (so it cannot have lvl/loot progress saved remotely).
/// 
/// CurrentAccount: returns LoggedInAccount if present. Otherwise returns DefaultAccount.
/// 
/// 
/// _LINKING:_
/// If an account is logged in and the device switches between Online and Offline modes,
/// the progress is preserved. A link is made between an Account and its Shadow Account
/// to preserve this progress.
/// 
/// Linking is done by having a "linkedAccount" property in FAccount / FAccountShadow.
/// So if account A is linked with account B, A's and B's progress are equal.
/// 
/// Found an unlinked account? (with character progress)
/// 
/// A) In Online mode?
/// 
/// 1. Online Login (offline account logs in online)
/// -> Check if server has data for this account (tip: maybe ask user if data exists locally in shadow account -
///													through use of OnAccountDataLoaded event).
/// 
/// 	a) Yes (server data exists, overwrite?):
/// 		Login online, fill data from server.
/// 		Link both together.
/// 
/// 	a.i) Server data exists, but local data is newer:
/// 		Save local data online.
/// 
/// 	b) No (new account):
/// 		Login online, save local data online.
/// 		Link both together.
/// 
/// 2. Offline login (offline account working offline)
/// 
/// Error. Nothing to do with linked accounts in online mode.
/// 
/// 
/// B) In Offline mode?
/// 
/// 1. Online login IMPOSSIBLE!
/// 
/// 2. Offline Login (offline account logs in offline)
/// 
/// 	a) There's an earlier linked online account:
/// 		Log online account out, logout offline account, login linked account,
///			-> copy to online logged in account who maybe has saved data online. (See A.1.a. above)
/// </summary>
public sealed class FAccountsManager : MonoBehaviour
{
	public const string DefaultAccountID = "default";
	public const string DefaultAccountAliasAfterLink = "Guest";
	public const float CONNECTION_CHECK_INTERVAL_SECONDS = 120.0f;	// #: 2 min.
	
	public delegate void FinishAndCallbackDelegate(bool finish, Action<LorsaVex.Error> finished);
	public delegate void UIFeedbackDelegate(FAccountBase account, FinishAndCallbackDelegate callback);
	
	public static event Action onWillRefreshConnectionStatus;
	
	public static event Action<ConnStatus> onConnectionStatusUpdated;
	public static event Action<ConnStatus, ConnStatus> onConnectionStatusChanged;
	
	public static event Action<FAccountBase> onAccountLoggedIn;
	public static event Action<FAccountBase> onAccountLoggedOut;
	
	public static event UIFeedbackDelegate onAccountLoginNeedsUIFeedbackToSwitch;
	public static event Action<FAccountBase> onAccountMayRegisterOnline;
	public static event Action<FAccountBase> onAccountSwitchedDueToConnStatus;
	public static event Action onAccountDataLoaded;
	
	public enum ConnStatus {
		Unknown = 0,
		Offline = 1,
		Online  = 2
	};
		
	private static string c_PingHost { get { return new Uri(LorsaVexConst.kLoginServerURLBase).Host; } }	/* without http: the cloud server's host (a setting) */
	private const int c_PingTimeoutMillis = 3000;			/* millis */
	
	public string gameIdentifier = string.Empty;
	private string gameIdentifierSandbox = string.Empty;
	private string gameIdentifierRelease = string.Empty;
	
	private const string offlinePoolName = "OffPool";
	private const string onlinePoolName = "OnPool";
	
	[NonSerialized] private FAccountBase	m_LoggedInAccount;
	[NonSerialized] private FAccountShadow	m_DefaultAccount;
	
	private bool			m_IsInitialized = false;
	
	private FAccountPool	offlineAccounts;
	private FAccountPool	onlineAccounts;
	
	[Tooltip("Use different game ids for sandbox and release builds.")]
	public bool autoGameID = false;
	
	[Tooltip("Act like Debug.isDebugBuild equals false even when it's true. (Use release-mode game ID.)")]
	public bool forceReleaseMode = false;
	
	private ConnStatus m_cachedConnectionStatus;
	private bool forcedOfflineMode = false;
	private DateTime statusTimestamp;
	
	private float m_CurrConnCheckInterval = CONNECTION_CHECK_INTERVAL_SECONDS;
	
	// shared manager stuff:
	private static FAccountsManager m_sharedManager = null;
	
	public static FAccountsManager sharedManager {
		get {
			// Lazy lookup for callers that run before this object's Awake. Calling Awake here is
			// safe to repeat because of the awakened guard.
			if (m_sharedManager == null) {
				m_sharedManager = GameObject.FindObjectOfType<FAccountsManager>();
				
				if (m_sharedManager != null) {
					m_sharedManager.Awake();
				};
			};
				
			return m_sharedManager;
		}
	}
	
	public FAccountBase LoggedInAccount {
		get {
			return m_LoggedInAccount;
		}
	}
	
	public FAccountBase CurrentAccount {
		get {
			FAccountBase returnAccount = LoggedInAccount;
			
			if (returnAccount == null) {
				Debug.LogError(string.Format("FAccountsManager: No account is actually logged in. Returning default account. IsInitialized: {0}, IsProcessingAccountLogin: {1}", IsInitialized, IsProcessingAccountLogin));

				// Debug: login default account if not logged in.
				FAccountShadow defaultAccount = this.DefaultAccount;
				// Logs in the default account with its locally stored data as a last resort. If
				// the load fails, the account is returned without being logged in.
				if (!defaultAccount.IsLoggedIn) {
					if (defaultAccount.LoadOfflineGameData () == LorsaVex.Error.OperationSuccess) {
						defaultAccount.IsLoggedIn = true;
					};
				}
				
				returnAccount = defaultAccount;
			}
			
			return returnAccount;
		}
	}
	
	public FAccountShadow DefaultAccount {
		get {
			if (m_DefaultAccount == null){
				if (offlineAccounts != null) {
					// The default account is found by the reserved DefaultAccountID. If it is
					// missing, a new one is created and added to the offline pool.
					this.m_DefaultAccount = this.offlineAccounts.Find (ac => ac != null && ac.UserID.CompareTo(DefaultAccountID) == 0) as FAccountShadow;
					if (this.m_DefaultAccount == null) {
						this.m_DefaultAccount = CreateDefaultAccount ();
					};
				} else {
					if (!m_IsInitialized) {
						string errorMessage = "FAccountsManager: cannot access accounts before initialization!";
						Debug.LogError (errorMessage);
						this.m_DefaultAccount = __Emergency_CreateDefaultAccount ();
					} else {
						string errorMessage = "FAccountsManager: <b>critical</b>: m_IsInitialized == true but offlineAccounts == null!";
						Debug.LogError (errorMessage);
						this.m_DefaultAccount = __Emergency_CreateDefaultAccount ();
					}
				}
			};
			
			return m_DefaultAccount;
		}
	}
	
	public System.Collections.Generic.List<FAccountBase> LinkableShadowAccounts {
		get {
			return (offlineAccounts != null) ? offlineAccounts.NonLinkedAccountsWithProgress : new System.Collections.Generic.List<FAccountBase> ();
		}
	}
	
	public bool IsInitialized {
		get {
			return m_IsInitialized;
		}
	}
	
	public FAccountPool Accounts {
		get {
			return GetAccountPool (this.cachedConnectionStatus);
		}
	}
	
	public int OfflineAccountCount {
		get {
			return (this.offlineAccounts != null) ? this.offlineAccounts.Count : 0;
		}
	}
	
	public int OnlineAccountCount {
		get {
			return (this.onlineAccounts != null) ? this.onlineAccounts.Count : 0;
		}
	}

	public string GameIdentifier {
		get {
			if (autoGameID) {
				// With autoGameID, debug builds use a sandbox ID and release builds a release ID.
				// For example "game1" becomes "game1.s" or "game1.r". Each ID is computed once and
				// cached.
				if (!forceReleaseMode && Debug.isDebugBuild) {
					if (string.IsNullOrEmpty(gameIdentifierSandbox)) {
						gameIdentifierSandbox = gameIdentifier + ".s";
					};
					return gameIdentifierSandbox;
				} else {
					if (string.IsNullOrEmpty(gameIdentifierRelease)) {
						gameIdentifierRelease = gameIdentifier + ".r";
					};
					return gameIdentifierRelease;
				};
			} else {
				return gameIdentifier;
			};
		}
	}
	
	public ConnStatus cachedConnectionStatus {
		get {
			// A forced offline mode hides the real cached status without changing it.
			// RefreshConnectionStatus clears the force, so the next check can bring the game back
			// online.
			if (forcedOfflineMode) {
				return ConnStatus.Offline;
			}
			
			return m_cachedConnectionStatus;
		}
		protected set {
			// The previous status is read before the field is overwritten, because
			// HandleConnStatusChange and onConnectionStatusChanged both need the old and new
			// values.
			bool statusChanged = (value != m_cachedConnectionStatus);
			ConnStatus previousStatus = m_cachedConnectionStatus;
			
			m_cachedConnectionStatus = value;
			
			// HandleConnStatusChange runs before any event fires, so listeners see the account
			// switch it made.
			if(statusChanged) this.HandleConnStatusChange(previousStatus, m_cachedConnectionStatus);
			
			// fire event even if the connection status haven't changed!
			// it's just the new status to update the cache.
			if (onConnectionStatusUpdated != null) {
				try{
					onConnectionStatusUpdated(m_cachedConnectionStatus);
				} catch(Exception e){
					Debug.LogException(e);
				};
			}
			
			// external users will use this event.
			if (statusChanged && onConnectionStatusChanged != null) {
				try{
					onConnectionStatusChanged(previousStatus, m_cachedConnectionStatus);
				} catch(Exception e){
					Debug.LogException(e);
				};
			}
		}
	}
	
	public bool isForcedOfflineMode {
		get {
			return forcedOfflineMode;
		}
	}
	
	public bool offlineMode {
		get {
			if(m_IsInitialized){
				// if we're offline by cache, also check server, otherwise the
				// player may stay offline for the rest of the session even if internet is back.
				if(!this.forcedOfflineMode && (DateTime.UtcNow - this.statusTimestamp).TotalSeconds > 10.0){
					// make sure we don't run the check every frame:
					this.RefreshConnectionStatus(null, true);
				}
			}
			
			// can't be unknown, because Start calls RefreshConnectionStatus, which
			// will trigger this property with an updated cache value.
			return cachedConnectionStatus != ConnStatus.Online;
		}
	}
	
	public bool isCurrentAccountOnlineAndLoggedIn {
		get {
			return (CurrentAccount is FAccount) && CurrentAccount.IsLoggedIn;
		}
	}
	
	public bool IsProcessingAccountLogin {
		get {
			return (m_LoggingInAccount != null);
		}
	}
	
	private FAccountBase m_LoggingInAccount;
	
	private void Awake()
	{
		// The awakened guard stops a second run when both sharedManager and Unity call Awake.
		if (!this.awakened) {
			this.awakened = true;
			
			if (m_sharedManager == null) {
				m_sharedManager = this;
			} else if (m_sharedManager != this) {
				Debug.LogError("There's no way that two FAccountsManagers can stay in one room.");
				GameObject.Destroy (this.gameObject);
				return;
			}
			
			m_LoggedInAccount = null;
			m_DefaultAccount = null;
			offlineAccounts = null;
			onlineAccounts = null;
			
			m_IsInitialized = false;
			m_LoggingInAccount = null;
			
			this.m_cachedConnectionStatus = ConnStatus.Unknown;
			this.statusTimestamp = DateTime.MinValue;
			
			this.m_BeenPaused = false;
			this.m_PauseTime = DateTime.UtcNow;

			Initialize(null);
		}
	}
	
	private bool awakened = false;
	private bool m_BeenPaused = false;
	private DateTime m_PauseTime;
	
	
	private bool isInitializing = false;

	
	private void OnDestroy()
	{
		StopAllCoroutines();
		
		if (m_sharedManager == this) {
			m_sharedManager = null;
		}
	}
	
	private void OnApplicationPause(bool paused)
	{
		if(paused){
			this.m_PauseTime = DateTime.UtcNow;
			this.m_BeenPaused = true;
			
			// try to save locally only.
			this.SaveAccounts();
			
			// forcibly save progress if the online account is logged in and stops running
			// 
			// Sync even if player if offline now. This will cause "Pause Save" flag
			// to be set and server will try to update later.
			this.SyncOnlineAccountProgress();
		} else if(this.m_BeenPaused){
			this.m_BeenPaused = false;
			
			// after resume, try game-started actions:
			TimeSpan pauseDuration = DateTime.UtcNow - this.m_PauseTime;
			double sec = pauseDuration.TotalSeconds;
			Debug.Log("FAccountsManager: paused for " + sec + " second(s).");
			
			// re-check connection status:
			this.RefreshConnectionStatus (null, true);
			
			// start checking for connections only if the player didn't restart the app and changed it's connection while resuming.
			if (sec > this.m_CurrConnCheckInterval && this.m_ConnCheckProcess != null) {
				this.StartCheckingConnectionWithInterval (this.m_CurrConnCheckInterval);
			};
		}
	}
	
	private void OnApplicationQuit()
	{
		// onBeforeQuit is passed down to each pool's Serialize.
		SaveAccounts(true);
	}
	
	/// <summary>
	/// Initialize the specified CompletitionHandler.
	/// Offline connection with no network by convention.
	/// It will fire when the manager is initialized or not possible to initialize.
	/// It is NEVER a requirement to initialize the manager.
	/// It also wont be called more than one time.
	/// </summary>
	/// <param name="CompletitionHandler">Completition handler.</param>
	public void Initialize(Action CompletitionHandler)
	{
		// A call made during initialization waits for it to finish instead of loading the pools
		// twice.
		if (isInitializing) {
			StartCoroutine(WaitForInitializationAndCallback(CompletitionHandler));
			return;
		};
		
		if (IsInitialized) {
			if (CompletitionHandler != null) {
				CompletitionHandler ();
			};
			return;
		};
		
		isInitializing = true;
		
		forcedOfflineMode = false;
		
		// Debug builds read and write separate pools ("OffPool.s" and "OnPool.s"), so test
		// accounts never mix with release data.
		if (Debug.isDebugBuild) {
			Debug.Log("FAccountsManager: <b>Loading Sandbox Account Pools</b>");
			offlineAccounts = LoadAccountPool (offlinePoolName + ".s");
			onlineAccounts =  LoadAccountPool (onlinePoolName + ".s");
		} else {
			offlineAccounts = LoadAccountPool (offlinePoolName);
			onlineAccounts =  LoadAccountPool (onlinePoolName);
		};

		// try to login default account w/o actually logging in.
		// this will load progress if the default account has and wont fire any events to external listeners.
		DefaultAccount.Login (new Action<LorsaVex.Error> (
			(LorsaVex.Error loginerr) => {
				Debug.Log (string.Format ("Account Manager Initialized.\nConnection status: <b>{0}</b>", cachedConnectionStatus));
				isInitializing = false;
				m_IsInitialized = true;
				
				if (CompletitionHandler != null) {
					CompletitionHandler ();
				}
			}
		)
		);
	}
	
	private void Start()
	{
		// The periodic check starts only after the first status is known. This first refresh fires
		// no onWillRefreshConnectionStatus event.
		this.RefreshConnectionStatus (()=>{
			this.StartCheckingConnectionWithInterval (CONNECTION_CHECK_INTERVAL_SECONDS);
		}, false);
	}
	
	private IEnumerator WaitForInitializationAndCallback(Action CompletitionHandler)
	{
		if (CompletitionHandler == null) {
			yield break;
		}
		
		while(isInitializing) {
			yield return null;
		};
		
		CompletitionHandler ();
		
		yield break;
	}
	
	private void HandleConnStatusChangeOnlineLoginNeedsUIToLogin(FAccountBase linked)
	{
		if (onAccountLoginNeedsUIFeedbackToSwitch != null) {
			// The UI callback decides. On continue, the login waits until any other login in
			// progress is done, so two logins never overlap.
			onAccountLoginNeedsUIFeedbackToSwitch (linked, delegate(bool bContinue, Action<LorsaVex.Error> finishCallback) {
				
				if (bContinue) {
					StartCoroutine (WaitForLoginAndCallback (delegate {
						linked.Login (finishCallback);
					}));
				}
					
			});
		} else {
			Debug.LogWarning("HandleConnStatusChange: current logged in account's linked account is not logged in.\nWill not handle this case by design.\nRegister to <b>onAccountLoginNeedsUIFeedbackToSwitch</b> event to handle this.");
		}
	}
	
	private void HandleConnStatusChange(ConnStatus oldStatus, ConnStatus newStatus)
	{
		Debug.Log (string.Format("<b>Conn Status Changed</b> {0} -> {1}", oldStatus, newStatus));
		
		// Changes that arrive while initializing are dropped, not queued. The status stays cached,
		// and the next change is compared against it.
		if (isInitializing) {
			Debug.Log("HandleConnStatusChange: will not handle status changed during initialization.");
			// we'll handle this after we're initialized.
			return;
		};
		
		FAccountBase curr = LoggedInAccount;
		if (curr != null) {
			// is logged in account beeing able to handle
			// the conn status? even if it's a default account ... 
			if (curr.ConnectionType != newStatus) {
				// if it has a linked account ...
				if (curr.isLinked) {
					// and if that linked account is an account beeing able to handle the conn status
					if(curr.linkedAccount.Value.ConnectionType == newStatus) {
						if(curr.linkedAccount.Value.IsLoggedIn){
							// Going offline to a linked account that is already logged in only
							// changes which account counts as logged in.
							// Internal_OnAccountLoggedIn sees the link and fires
							// onAccountSwitchedDueToConnStatus, not onAccountLoggedIn.
							if(newStatus != ConnStatus.Online){
								// if offline, switch by hand. we're assuming it's all loaded.
								Internal_OnAccountLoggedIn(curr.linkedAccount.Value);
							} else {
								// online: copy progress online is possible.
								
								// the server wont accept a linked account without a shadow account,
								// so the progress is saved locally only for now and sync'd upwards when 
								// both accounts are logged in.
								
								curr.linkedAccount.Value.OnLoggedIn(delegate (LorsaVex.Error err) {
									if(err != LorsaVex.Error.OperationSuccess) {
										Debug.LogError("HandleConnStatusChange: errors reloading online account data: " + err);
										HandleConnStatusChangeOnlineLoginNeedsUIToLogin(curr.linkedAccount.Value);
									};
								});
							};
							
						} else {
							// if account is not logged in and now we're online: ask to continue (handler will call linkedAccount.Login() )
							// when continuing.
							if (newStatus == ConnStatus.Online) {
								HandleConnStatusChangeOnlineLoginNeedsUIToLogin (curr.linkedAccount.Value);
							} else {
								// offline?: call login implicitly to load data:
								curr.linkedAccount.Value.Login (null);
							};
						};
					};
				} else {
					// it has no linked account: it's a shadow account stand alone (non-linked)
					if (!curr.IsDefaultAccount) {
						if (newStatus == ConnStatus.Online) {
							if (onAccountMayRegisterOnline != null) {
								Debug.Log ("Accounts Manager: signaling that current logged in account may register online.");
								onAccountMayRegisterOnline(curr);
							}
						} else {
							Debug.LogError ("HandleConnStatusChange: bug, an online account without shadow account should not exist!");
						}
					}
				}
			} else {
				// curr account can handle it.
				Debug.Log ("HandleConnStatusChange: current logged in account '" + curr.UserAlias + "' can already handle this conn status.");
			}
		} else {
			Debug.Log ("HandleConnStatusChange: no account was logged in.");
		}
	}
	
	private IEnumerator WaitForLoginAndCallback(Action callback)
	{
		if (callback != null) {
			float timeout = CONNECTION_CHECK_INTERVAL_SECONDS;
			// Gives up silently after CONNECTION_CHECK_INTERVAL_SECONDS (120 s) of scaled game
			// time. Because Time.deltaTime is used, the timer stops while timeScale is 0.
			while(IsProcessingAccountLogin && timeout > 0.0f) {
				yield return null;
				timeout -= Time.deltaTime;
			};

			if (timeout > 0.0f) {
				callback();
			};
		};
	}
	
	/// <summary>
	/// Forces the offline mode.
	/// </summary>
	/// <returns>Nil</returns>
	/// <param name="CompletitionHandler">Completition handler.</param>
	/// <param name="force">If set to <c>false</c> connection status is checked instead of forced into offline mode.</param>
	public void ForceOfflineMode(Action CompletitionHandler, bool force = true)
	{
		if (isInitializing) {
			this.StartCoroutine(WaitForInitializationAndCallback(delegate {
				Internal_ForceOfflineMode(CompletitionHandler, force);
			}));
		} else {
			Internal_ForceOfflineMode(CompletitionHandler, force);
		};
	}
	
	private void Internal_ForceOfflineMode(Action CompletitionHandler, bool force)
	{
		ConnStatus oldstatus = this.cachedConnectionStatus;
		
		this.forcedOfflineMode = force;
		
		HandleConnStatusChange (oldstatus, this.cachedConnectionStatus);
		
		if (CompletitionHandler != null) {
			CompletitionHandler();
		}
	}
	
	/// <summary>
	/// Async connection check with a completition handler.
	/// Will set status to offline if it is forced offline.
	/// </summary>
	public void RefreshConnectionStatus(Action CompletitionHandler = null, bool fireEvent = true)
	{
		// Concurrent refreshes are merged. Later callers only get their callback after the running
		// refresh finishes, and their fireEvent value is ignored.
		if (isRefreshingStatus) {
			// apparently another request is already being run, so wait instead:
			this.StartCoroutine(WaitForStatusRefreshAndCallback(CompletitionHandler));
			return;
		}
		
		this.isRefreshingStatus = true;
		
		if (fireEvent && onWillRefreshConnectionStatus != null) {
			try{
				onWillRefreshConnectionStatus();
			} catch(Exception e){
				Debug.LogException(e);
			};
		};
		
		
		// async:
		this.GetConnectionStatus(delegate (ConnStatus status) {
			// A completed check always cancels a forced offline mode before storing the measured
			// status.
			this.forcedOfflineMode = false;
			// will call HandleConnStatusChange if caching a new connection status like this
			this.cachedConnectionStatus = status;
			this.statusTimestamp = DateTime.UtcNow;
			
			// The flag is cleared before the handler runs, so a handler can start another refresh
			// without being queued behind this one.
			this.isRefreshingStatus = false;
			
			if (CompletitionHandler != null) {
				CompletitionHandler();
			}
		});
	}
	
	public void StartCheckingConnectionWithInterval(float interval = CONNECTION_CHECK_INTERVAL_SECONDS)
	{
		StopCheckingConnection();
		m_CurrConnCheckInterval = interval;
		m_ConnCheckProcess = ConnStatusCheckProcess();
		StartCoroutine(m_ConnCheckProcess);
	}
	
	public void StopCheckingConnection()
	{
		if (m_ConnCheckProcess != null) {
			StopCoroutine (m_ConnCheckProcess);
			m_ConnCheckProcess = null;
		}
	}
	
	private IEnumerator m_ConnCheckProcess;
	private bool isRefreshingStatus = false;
	
	private IEnumerator ConnStatusCheckProcess()
	{
		while (true) {

			float t = 0.0f;
			// Uses unscaled time, so checks continue while the game is paused through timeScale.
			while (t < m_CurrConnCheckInterval) {
				t += Time.unscaledDeltaTime;
				yield return null;
			};
			
			// No checks while forced offline, because a refresh would cancel the forced mode.
			if (!forcedOfflineMode) {
				
				if(!isRefreshingStatus){
					
					Debug.Log ("<b>Checking Connection Status</b>");
					RefreshConnectionStatus (null, true);
					
					while(isRefreshingStatus){
						yield return null;
					};
				} else {
					Debug.Log ("<b>Checking Connection Status</b> aborted due to status refresh running.");
				};
				
			};
			
			yield return null;
		}
	}
	
	private IEnumerator WaitForStatusRefreshAndCallback(Action CompletitionHandler)
	{
		if (CompletitionHandler == null) {
			yield break;
		}
		
		while(isRefreshingStatus) {
			yield return null;
		};
		
		CompletitionHandler ();
		
		yield break;
	}
	
	private IEnumerator m_GetConnProcess;
	private ConnStatus m_GetConnResult;
	
	public void GetConnectionStatus(Action<ConnStatus> CompletitionHandler){
		
		// Only one lookup runs at a time. A second caller waits for the running one and receives
		// its result instead of starting a new query.
		if (m_GetConnProcess != null) {
			Debug.LogWarning("GetConnectionStatus is already running.");
			this.StartCoroutine(WaitForConnStatusCheckAndCallback(CompletitionHandler));
			return;
		}
		
		m_GetConnProcess = Internal_GetConnectionStatus(CompletitionHandler);
		
		StartCoroutine(m_GetConnProcess);
	}

	private IEnumerator Internal_GetConnectionStatus(Action<ConnStatus> CompletitionHandler) {

		yield return null;
		
		m_GetConnResult = ConnStatus.Unknown;
		DateTime start = DateTime.UtcNow;
		
		DateTime callbackTime = DateTime.UtcNow;
		bool asyncCallbackCalled = false;
		bool timedout = false;
		
		// The completion callback sets a flag that the wait loop below needs, so a lookup only
		// counts as finished when both the result reports completion and the callback has run.
		// After a timeout the callback ends the lookup itself, because this coroutine has already
		// dropped the result and will never call EndGetHostAddresses on it.
		var dnsResult = System.Net.Dns.BeginGetHostAddresses(c_PingHost, delegate(IAsyncResult res) {
			// async callback must be called to prevent leaks
			// when BeginGetHostAddresses is used.
			asyncCallbackCalled = true;
			callbackTime = DateTime.UtcNow;
			if(timedout){
				System.Net.Dns.EndGetHostAddresses(res);
			}
		}, null);
		
		// wait for callback or timeout.
		
		while (!dnsResult.IsCompleted || !asyncCallbackCalled) {

			double ms = (DateTime.UtcNow - start).TotalMilliseconds;
			if (ms > c_PingTimeoutMillis) {
				
				// async op takes too long:
				Debug.LogWarning(String.Format("Internal_GetConnectionStatus: dns query timedout (took: {0} millis timeout: {1} millis)", ms, c_PingTimeoutMillis));
				dnsResult = null;
				timedout = true;
			
				break;
			}
			
			yield return null;
		}
		
		TimeSpan duration = (DateTime.UtcNow - start);
		TimeSpan asyncDelay = callbackTime - start;
		
		// Offline is the default result. Only a lookup that completed in time and returned at
		// least one address gives Online. Exceptions from EndGetHostAddresses are swallowed and
		// leave the result Offline.
		m_GetConnResult = ConnStatus.Offline;
		if (dnsResult != null && dnsResult.IsCompleted && asyncCallbackCalled) {
			
			try{
				var addresses = System.Net.Dns.EndGetHostAddresses(dnsResult);
				
				if (addresses != null && addresses.Length > 0) {
					m_GetConnResult = ConnStatus.Online;
				}
			}catch{
				
			}
		}
		
		Debug.Log (String.Format("GetConnectionStatus took <b>{0}</b> async delay <b>{1}</b> ", duration, asyncDelay));
		
		if (CompletitionHandler != null) {
			CompletitionHandler(m_GetConnResult);
		}
		
		// Cleared only after the handler has run, so callers queued in
		// WaitForConnStatusCheckAndCallback read the m_GetConnResult of this run.
		m_GetConnProcess = null;
		yield break;
	}

	private IEnumerator WaitForConnStatusCheckAndCallback(Action<ConnStatus> CompletitionHandler)
	{
		if (CompletitionHandler == null) {
			yield break;
		}
		
		while(m_GetConnProcess != null) {
			yield return null;
		};
		
		CompletitionHandler (m_GetConnResult);
		
		yield break;
	}
		
	public FAccountPool GetAccountPool(ConnStatus status)
	{
		FAccountPool pool = null;
		
		switch(status) {
			case ConnStatus.Unknown:
				if (!isInitializing) {
					Debug.LogWarning("FAccountsManager:GetAccountPool(status: "+status+") <b>returning offline pool</b>");
				};
				// Unknown is treated as offline. The warning is not logged during initialization,
				// when Unknown is expected.
				pool = offlineAccounts; // change to online here if our default behaviour for offline/unkown
				break;
			case ConnStatus.Offline:
				pool = offlineAccounts;
				break;
			case ConnStatus.Online:
				pool = onlineAccounts;
				break;
		}
		
		// Throws until the pools are loaded, so callers must wait for Initialize.
		if (pool == null) {
			throw new System.InvalidOperationException("You cannot request account information at this time.\nYou must wait for initialization.");
		}
		
		return pool;
	}
	
	
	public bool SaveAccounts(bool onBeforeQuit = false)
	{
		Debug.Log ("FAccountsManager: <b>Saving Accounts</b>.");
		// The && stops early, so the online pool is not saved when the offline pool fails.
		return (this.SaveAccountPool (offlineAccounts, onBeforeQuit))
				&& (this.SaveAccountPool (onlineAccounts, onBeforeQuit));
	}
	
	private FAccountPool LoadAccountPool(string name)
	{		
		FAccountPool pool = null;
		
		// A missing key gives a new empty pool. A stored value that cannot be deserialized gives
		// null, and that pool is left unnamed.
		if (!FilePrefs.HasKey (name)) {
			// no pool yet.
			Debug.Log ("<b>Creating Pool</b> '" + name + "'");
			pool = new FAccountPool();
		} else {
			// load pool.
			
			string serializedAccounts = FilePrefs.GetString (name, null);
			
			pool = FAccountPool.Deserialize(serializedAccounts);
		}
		
		if (pool != null) {
			pool.name = name;
			Debug.Log ("Loaded Account Pool: '" + name + "'");
		}
		
		return pool;
	}
	
	public bool SaveAccountPool(FAccountPool pool, bool onBeforeQuit = false)
	{
		if (pool == null || pool.name == null) {
			return false;
		}
		
		string serializedAccounts = null;
		// An empty result counts as a failure, so a stored pool is never overwritten with an empty
		// string.
		if (!pool.Serialize(out serializedAccounts, onBeforeQuit) || string.IsNullOrEmpty(serializedAccounts)) {
			Debug.LogError("Could not serialize account pool '" + pool.name + "'.");
			return false;
		}
		
		if (serializedAccounts != null) {
			FilePrefs.SetString (pool.name, serializedAccounts);
		}
		
		return true;
	}

	
	public FAccountShadow FindShadowAccountByID(string uid)
	{		
		return offlineAccounts.FindByUserID(uid) as FAccountShadow;
	}
	
	public FAccount FindOnlineAccountByID(string uid)
	{
		return onlineAccounts.FindByUserID(uid) as FAccount;
	}
	
	
	public FAccountShadow FindShadowAccountByAlias(string alias)
	{
		return offlineAccounts.FindByUserAlias(alias) as FAccountShadow;
	}
	
	public FAccount FindOnlineAccountByAlias(string alias)
	{
		return onlineAccounts.FindByUserAlias(alias) as FAccount;
	}

	
	private FAccountShadow __Emergency_CreateDefaultAccount()
	{
		FAccountShadow defaultAccount = new FAccountShadow ();
		
		defaultAccount.UserID = DefaultAccountID;
		
		defaultAccount.ClearGameData();
		
		return defaultAccount;
	}
	
	private FAccountShadow CreateDefaultAccount()
	{
		return CreateShadowAccount (DefaultAccountID);
	}
	
	public FAccountShadow CreateShadowAccount(string id)
	{	
		FAccountShadow account = null;
		if (offlineAccounts != null) {
			account = new FAccountShadow ();
			account.UserID = id;
			// A pool that refuses the account, for example because of a duplicate ID, makes this
			// return null.
			if (!offlineAccounts.AddAccount (account)) {
				account = null;
			} else {
				Debug.Log ("<b>Created shadow account</b> '" + account.UserAlias + "' using password: " + account.HasPassword);
			}
		}
		return account;
	}
	    
    public FAccount CreateOnlineAccount(string id)
	{
		FAccount account = null;
		if (onlineAccounts != null) {
			account = new FAccount ();
			account.UserID = id;
			if (!onlineAccounts.AddAccount (account)) {
				account = null;
			} else {
				Debug.Log ("Created online account '" + account.UserAlias + "' using password: " + account.HasPassword);
			}
		}
		return account;
	}
	
	public bool RemoveShadowAccountByID(string uid)
	{
		return DeleteAccount (FindShadowAccountByID (uid));
	}
	                      
    public bool RemoveOnlineAccountByID(string uid)
	{
		return DeleteAccount (FindOnlineAccountByID (uid));
	}
	
	public bool RemoveShadowAccountByAlias(string alias)
	{
		return DeleteAccount (FindShadowAccountByAlias (alias));
	}
	                      
    public bool RemoveOnlineAccountByAlias(string alias)
	{
		return DeleteAccount (FindOnlineAccountByAlias (alias));
	}
		
	public bool DeleteAccount(FAccountBase account)
	{	
		if (account != null) {
			// The link is read before removal, since removing the account may clear it. The linked
			// account is removed only if the first removal succeeded.
			FAccountBase linked = account.isLinked ? account.linkedAccount.Value : null;
			if (account.RemoveFromPool ()) {
				if(linked != null){
					linked.RemoveFromPool();
				}
				return true;
			}
		} else {
			Debug.LogError("Cannot remove an inexistant account.");
		}
		return false;
	}
	
	internal void Internal_OnAccountStartsLoggingIn(FAccountBase account)
	{
		// The first account to start logging in stays recorded until it succeeds or fails. Later
		// starts are ignored.
		if (m_LoggingInAccount == null) {
			m_LoggingInAccount = account;
		}
	}
	
	internal void Internal_OnAccountFailedLogin(FAccountBase account)
	{
		if (m_LoggingInAccount == account) {
			m_LoggingInAccount = null;
		}
	}

	public void Internal_OnAccountLoggedIn(FAccountBase account)
	{
		bool accountSwitchedLinkedAccounts = false;
		
		// Only the login in progress is cleared. A login by another account leaves
		// m_LoggingInAccount unchanged.
		if (m_LoggingInAccount == account) {
			m_LoggingInAccount = null;
		}
		
		if (m_LoggedInAccount != null) {
			// there's already an account logged in; check if it belongs to the same user:
			accountSwitchedLinkedAccounts = (m_LoggedInAccount.isLinked && m_LoggedInAccount.linkedAccount.Value == account);
			if (!accountSwitchedLinkedAccounts) {
				// A different user ID means a different player, so that account is logged out
				// before the new one takes its place. The same ID logging in again keeps its
				// session.
				if (m_LoggedInAccount.UserID.CompareTo (account.UserID) != 0) {
					if (Debug.isDebugBuild) {
						Debug.Log ("FAccountsManager: There was another logged in account: '" + m_LoggedInAccount.UserAlias  
							+ "' (" + m_LoggedInAccount.UserID + " != " + account.UserID + ")");
					};
					m_LoggedInAccount.Logout ();
				}
			}
		}
		
		m_LoggedInAccount = account;
		
		if (m_LoggedInAccount != null) {
			if (Debug.isDebugBuild) {
				Debug.Log ("FAccountsManager: <b>LoggedInAccount: " + m_LoggedInAccount.UserAlias + "</b>");
			};
			
			if(accountSwitchedLinkedAccounts){
				// account switched seamlessly when switching between online and offline mode while logged in.
				FireAccountSwitchedEvent();
			} else {
				// account logged in regulary.
				FireAccountLoggedInEvent();
			}
		} else {
			Debug.LogError ("FAccountsManager: <b>LoggedInAccount is NULL!</b>");
		}
	}
	
	private void FireAccountSwitchedEvent()
	{
		Debug.Log("HandleConnStatusChange: account seamlessly switched. LoggedInAccount type: " + m_LoggedInAccount.ConnectionType);
		if(onAccountSwitchedDueToConnStatus != null){
			try{
				onAccountSwitchedDueToConnStatus(this.m_LoggedInAccount);
			} catch(Exception e){
				Debug.LogException(e);
			}
		}
	}
	
	private void FireAccountLoggedInEvent()
	{
		if (onAccountLoggedIn != null) {
			if (Debug.isDebugBuild) {
				Debug.Log ("FAccountsManager: <b>event onAccountLoggedIn</b>(account: '" + m_LoggedInAccount.UserAlias + "') -> FIRE");
			};
			try{
				onAccountLoggedIn (m_LoggedInAccount);
			} catch(Exception e){
				Debug.LogException(e);
			};
		} else {
			if (Debug.isDebugBuild) {
				Debug.Log ("FAccountsManager: <b>event onAccountLoggedIn</b>(account: '" + m_LoggedInAccount.UserAlias + "') -> No one listening.");
			}
		}
	}
	
	public void Internal_OnAccountLoggedOut(FAccountBase account)
	{
		// Accounts are matched by user ID, not by reference. onAccountLoggedOut fires even when
		// the account was not the current one.
		if (m_LoggedInAccount != null && m_LoggedInAccount.UserID.CompareTo (account.UserID) == 0) {
			m_LoggedInAccount = null;
		}
		
		if (onAccountLoggedOut != null) {
			try{
				onAccountLoggedOut (account);
			} catch(Exception e){
				Debug.LogException(e);
			};
		}
	}
	
	internal void Internal_OnAccountDataLoaded(FAccountBase account)
	{
		// Data-loaded events are suppressed during initialization, so the default account's first
		// load in Initialize stays silent.
		if (this.IsInitialized && onAccountDataLoaded != null) {
			if (Debug.isDebugBuild) {
				Debug.Log("AccountsManager <b>OnAccountDataLoaded:</b> account '" + account.UserAlias + "' type '" + account.ConnectionType + "' ");
			};
			try{
				onAccountDataLoaded();
			} catch(Exception e){
				Debug.LogException(e);
			};
		};
	}
	
	// public methods:
	
	/// <summary>
	/// Uploads the player's current online progress to the cloud only if the current account is an online account.
	/// Called upon quitting the game or pausing the game, usually.
	/// </summary>
	public void SyncOnlineAccountProgress(Action<LorsaVex.Error> callback = null)
	{
		FAccount curr = this.CurrentAccount as FAccount;
		if (curr != null) {
			// online account is being forced to sync by Quit or Pause methods,
			// wait for result or before-quit timeout.
			curr.SyncProgress(callback);
		} else if(callback != null) {
			callback(LorsaVex.Error.OperationSuccess);
		}
	}

	/// <summary>
	/// sends to server the number corresponding to certain action.
	/// this is to provide anonymous statistics for gameplay elements.
	/// Though it is triggered by an action related with gameplay, will
	/// not be bound to any single account and therefore can be
	/// tracked even if there are no logged in accounts.
	/// Currently is an HTTP POST task that is run by coroutine. </summary>
	/// <param name="key"></param>
	/// <param name="stat">A long that will be sent to server which will most likely add it to a pre-existant stat.</param>
	public void SendAnonymousStat(string key, long stat){
		
		// Sent under the current game identifier with append mode, so the server adds to the
		// stored value. Errors are only logged.
		StartCoroutine(LorsaVexConnection.UploadAnonymousStat(GameIdentifier, new LorsaVex.GameDatum(key, stat.ToString(), LorsaVex.GDBKeyType.Stat, LorsaVex.GDBValueType.Int, LorsaVex.GDBSetMode.AppendAlways, LorsaVex.GameDatumMergeCondition.Always, LorsaVex.GameDatumScope.Game), delegate(LorsaVex.CloudResult r, System.Object ctx) {
			if (r.error != LorsaVex.Error.OperationSuccess) {
				Debug.LogError(string.Format("SendAnonymousStat '{0}' error : {1}", key, r.error));
			}
		}, null));
		
	}

}
