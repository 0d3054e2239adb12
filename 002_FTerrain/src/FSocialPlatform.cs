/*
 * Abstract base for a social-platform component. It picks one active instance per run, forwards
 * each public call to an abstract Internal_ hook, and raises static events for login, logout and
 * score loading. Each instance tries to claim the static active slot in Awake, and
 * ActiveSocialPlatform searches the scene lazily if none has. The first instance whose
 * supportedPlatforms lists Application.platform wins, and only that one runs Constructor and, when
 * destroyed, Destructor. Login starts a timeout coroutine before asking the subclass to log in;
 * whichever comes first, a subclass call to OnLoggedIn or the timeout, ends the wait. Subclasses
 * report results back through OnLoggedIn, OnLoggedOut and OnGameScoresLoaded.
 */
using UnityEngine;
using System;
using System.Collections;


public abstract class FSocialPlatform : MonoBehaviour {
	#region Events
	
	public delegate void LoginSuccessDelegate();
	public delegate void LoginFailedDelegate(string  error);
		
	/// <summary>
	/// The events are static, so a handler added here hears from whichever instance is active and
	/// stays attached when the active platform changes.
	/// </summary>
	public static event LoginSuccessDelegate onLoginSuccess = null;
	public static event LoginFailedDelegate  onLoginFailed = null;
	
	#endregion
	
	#region Events
	
	public delegate void LogoutDelegate();	
	
	public static event LogoutDelegate   onLogout = null;
	
	#endregion

	#region Events
	
	public delegate void GameScoresLoadedDelegate(bool success);
	
	public static event GameScoresLoadedDelegate  onGameScoresLoaded = null;	
	
	#endregion
	
	#region Static Injection
	
	private static FSocialPlatform m_ActiveSocialPlatform = null;
	/// <summary>
	/// Set when the active instance is destroyed, so the getter does not search the scene during
	/// teardown; it is cleared when another instance becomes active.
	/// </summary>
	private static bool s_destroying = false;
	/// <summary>
	/// Caches a failed search, so later reads return null without calling FindObjectsOfType again;
	/// it is reset once any instance claims the slot.
	/// </summary>
	private static bool noActiveSocialPlatformsAvaialble = false;

	public static FSocialPlatform ActiveSocialPlatform {
		get {			
			if(!s_destroying && !noActiveSocialPlatformsAvaialble && m_ActiveSocialPlatform == null) {
				FSocialPlatform[] plats = FindObjectsOfType<FSocialPlatform>();
				
				// The flag assumes failure first and only a successful claim below clears it, so a
				// scene with no supported platform is searched once, not on every read.
				noActiveSocialPlatformsAvaialble = true;
				for(int i = 0; i < plats.Length; ++i) {
					if( plats[i].BecomeActiveSocialPlatform() ) {
						noActiveSocialPlatformsAvaialble = false;
						break;
					}
				}
			}
			
			return m_ActiveSocialPlatform; 
		}
	}
	
	public string HumanReadableName { get { return Internal_GetHumanReadableName(); } }
	public LorsaVex.SocialPlatform FNSSocialPlatformType { get { return Internal_GetFNSSocialPlatformType(); } }
	public string FNSSocialPlatformIdentifier { get { return LorsaVex.IDSignature.SocialPlatformName(FNSSocialPlatformType); } }
	public FNetSocialPlatform PlatformType { get { return Internal_GetPlatformType(); } }

	/// <summary>
	/// Runtime platforms this component may serve; an empty array means it never becomes active.
	/// </summary>
	public RuntimePlatform[] supportedPlatforms;
		
	private void Awake() {
		BecomeActiveSocialPlatform();
	}
	
	private bool BecomeActiveSocialPlatform() {
		// Claims the slot only while it is free, so the first qualifying instance keeps it and
		// later ones return false. Array.IndexOf throws ArgumentNullException if
		// supportedPlatforms is null.
		if( m_ActiveSocialPlatform == null && System.Array.IndexOf(supportedPlatforms, Application.platform) >= 0 ) {		
			s_destroying = false;
			noActiveSocialPlatformsAvaialble = false;
			// makt this the active platform			
			Constructor();
			// Assigned after Constructor has run, so subclass state is reset before
			// ActiveSocialPlatform can hand out this instance.
			m_ActiveSocialPlatform = this;
			Debug.Log(string.Format("Active Social Platform for Runtime Platform '<b>{0}</b>' will be '<b>{1}</b>'", Application.platform, ActiveSocialPlatform.HumanReadableName));
		}
		
		return m_ActiveSocialPlatform == this;
	}
	
	private void OnDestroy() {
		// Only the active instance tears down; destroying an inactive duplicate leaves the slot
		// and both flags alone.
		if( m_ActiveSocialPlatform == this ) {
			s_destroying = true;
			m_ActiveSocialPlatform = null;
			Destructor();
		}
	}
		
	protected abstract string  Internal_GetHumanReadableName();
	protected abstract LorsaVex.SocialPlatform Internal_GetFNSSocialPlatformType();
	protected abstract FNetSocialPlatform Internal_GetPlatformType();

	protected abstract void Constructor();
	protected abstract void Destructor();
	
	#endregion

	#region Login / Logout
	
	public FSocialPlatformUser User { get { return Internal_GetUser(); } }
	
	/// <summary>
	/// Stops the pending timer first, so a reply that arrives in time is not followed by a second,
	/// timed-out failure.
	/// </summary>
	protected void OnLoggedIn(bool success, string error) {
		if(m_LoginTimeoutCoroutine != null) {
			base.StopCoroutine(m_LoginTimeoutCoroutine);
			m_LoginTimeoutCoroutine = null;	
		}
		
		if(success) {
			if(onLoginSuccess != null) {
				onLoginSuccess();
			}
		} else {
			if(onLoginFailed != null) {
				onLoginFailed(error);
			}
		}
	}
	
	protected void OnLoggedOut() {
		if(onLogout != null) {
			onLogout();
		}
	}
	
	
	protected abstract FSocialPlatformUser Internal_GetUser();
	
	protected abstract bool Internal_GetIsLoggedIn();
	protected abstract void Internal_Login();
	protected abstract void Internal_Logout();
			
	public bool IsLoggedIn { get { return Internal_GetIsLoggedIn(); } }


	private Coroutine m_LoginTimeoutCoroutine = null;
	
	/// <summary>
	/// The timer starts before Internal_Login because subclasses may call OnLoggedIn synchronously,
	/// and that call must find the timer to stop it. A repeated Login restarts the timer from zero.
	/// </summary>
	public void Login() {
		if(m_LoginTimeoutCoroutine != null) {
			base.StopCoroutine(m_LoginTimeoutCoroutine);
			m_LoginTimeoutCoroutine = null;	
		}
		
		m_LoginTimeoutCoroutine = base.StartCoroutine(LoginTimeoutCoroutine());
		Internal_Login();
	}
	
	public void Logout() { Internal_Logout(); }

	private IEnumerator LoginTimeoutCoroutine() {
		// A timeout of zero or less disables the timer, and then no timed-out failure is ever
		// raised.
		float timeout = Internal_GetLoginTimeout();
		if(timeout > 0.0f) {
		
			while(timeout > 0) {
				yield return null;
				// Unscaled time keeps the countdown running while Time.timeScale is 0; a 60 second
				// timeout at 30 frames per second lasts about 1800 frames.
				timeout -= Time.unscaledDeltaTime;
			}
			
			// Cleared before Internal_LoginTimedOut, so the OnLoggedIn call that it makes does not
			// try to stop this still-running coroutine.
			m_LoginTimeoutCoroutine = null;

			Debug.LogWarning(string.Format("Social Platform <b>login timedout</b> (timeout: {0})", Internal_GetLoginTimeout()));
			Internal_LoginTimedOut();
		} else {
			m_LoginTimeoutCoroutine = null;
		}

		yield break;	
	}
		
	protected abstract float Internal_GetLoginTimeout();
	protected abstract void Internal_LoginTimedOut();
	
	#endregion
	
	#region Identity Verification Signature

	public abstract bool CanGenerateIdentityVerificationSignature { get; } 
	
	public delegate void GenIdVerSigHandler(LorsaVex.IDSignature signature);
	
	/// <summary>
	/// Throws when the platform cannot sign. With a null handler it only logs and returns, so no
	/// callback will come.
	/// </summary>
	public void GenerateIdentityVerificationSignature(GenIdVerSigHandler completionHandler) {
		if(!CanGenerateIdentityVerificationSignature) {
			throw new InvalidOperationException("Cannot generate an Identity Verification Signature");
		}
		
		if(completionHandler == null) {
			Debug.LogError("FSocialPlatform: completionHandler == null");
			return;
		}
		
		Internal_GenIdVerificationSig(completionHandler);
	}
	
	protected abstract void Internal_GenIdVerificationSig(GenIdVerSigHandler completionHandler);
	
	#endregion
	
	#region Scores Submission

	public abstract bool SupportsGameScores { get; }

	protected void OnGameScoresLoaded(bool success) {
		if(onGameScoresLoaded != null) {
			onGameScoresLoaded(success);
		}
	}
	
	public void LoadCurrentPlayerScores(FNetPlayerScore[] scoreboards) {
		Internal_LoadCurrentPlayerScores(scoreboards);
	}

	public void SubmitScore(FNetPlayerScore score) {
		
		// Score details go to the console only in debug builds; the submission itself happens in
		// every build.
		if(Debug.isDebugBuild) {
			Console.WriteLine("FSocialPlatform: submitting score: " + score.category + " value: " + score.Value);
		}
		
		Internal_SubmitScore(score);
	}
	
	public void ShowAllLeaderBoards() {
		Internal_ShowAllLeaderBoards();
	}

	public void ShowLeaderboard( string leaderboardId, long timeScope ) {
		Internal_ShowLeaderboard( leaderboardId, timeScope );
	}
	
	protected abstract void Internal_LoadCurrentPlayerScores(FNetPlayerScore[] scoreboards);
	protected abstract void Internal_SubmitScore(FNetPlayerScore score);
	protected abstract void Internal_ShowAllLeaderBoards();
	protected abstract void Internal_ShowLeaderboard(string leaderboardId, long timeScope);
	
	#endregion
	
	#region Achievements Submission

	public abstract bool SupportsAchievements { get; }

	public void ResetAchievements() {
		Internal_ResetAchievements();
	}

	public void ShowAchievements() {
		Internal_ShowAchievements();
	}
	
	public void SubmitAchievement(float percent, string achievementID) {
		
		// Dividing by 100 makes the flag true for any percent of 100 or more: 100 gives 1.0 and
		// true, while 99.5 gives 0.995 and false.
		bool isCompleteNotification = (percent / 100.0f) >= 1.0f;
		
		if(Debug.isDebugBuild) {
			Console.WriteLine("FSocialPlatform: submitting achievement: " + achievementID + " percent: " + percent + " isCompleteNotification: " + isCompleteNotification );
		}
		
		Internal_SubmitAchievement(percent, achievementID, isCompleteNotification);
	}
	
	protected abstract void Internal_ResetAchievements();
	protected abstract void Internal_ShowAchievements();
	protected abstract void Internal_SubmitAchievement(float value, string achievementID, bool isCompleteNotification);

	
	#endregion
}

/// <summary>
/// Base for platform users; Name and Identifier call the subclass getters on every read, with
/// nothing cached.
/// </summary>
public abstract class FSocialPlatformUser {
	public string Name       { get { return Internal_GetName();       } }
	public string Identifier { get { return Internal_GetIdentifier(); } }

	protected abstract string Internal_GetName();
	protected abstract string Internal_GetIdentifier();
}
