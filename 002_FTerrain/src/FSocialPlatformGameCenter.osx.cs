/*
 * Game Center platform for macOS that behaves like the iOS class except that PlatformType reports
 * GameCenterOSX. Login fails immediately, scores always load as failed, and the leaderboard and
 * achievement calls only log when the user is not logged in. Signature requests are held in static
 * fields until a synchronous local plugin call drives the static callback, which then invokes the
 * stored handler.
 */
using AOT;
using System;
using System.Text;


using UnityEngine;

public class FSocialPlatformGameCenter_OSX : FSocialPlatform {
	private const float kFloatPrecision = 100.0f;
	
	private const string kHumanReadableName = "Game Center";
	
	#region Runtime

		[Header("Runtime")]
	public bool m_isLoggedIn  = false;
	public bool m_isLoggingIn = false;

	public FGameCenterUser m_User = null;

	#endregion

	#region Setup
	
	[Header("Setup")]
	public float loginTimeoutInSec = 60.0f;
	
	#endregion
	
	#region FSocialPlatform
	
	FNetPlayerScore[]   __internal_loading_scoreboards = null;
	int					__internal_loaded_scoreboards_count = 0;
	
	/// <summary>
	/// Called only when this instance becomes the active platform, so the inspector-visible runtime
	/// fields start cleared.
	/// </summary>
	protected override void Constructor() {
		m_User       = null;
		m_isLoggedIn = false;
		m_isLoggingIn = false;
	}

	protected override void Destructor() {
		m_User        = null;
		m_isLoggingIn = false;
		m_isLoggedIn  = false;
	}
	
	protected override LorsaVex.SocialPlatform Internal_GetFNSSocialPlatformType() {
		return LorsaVex.SocialPlatform.GameCenter;
	}
	
	protected override string Internal_GetHumanReadableName() {
		return kHumanReadableName;
	}
	
	protected override bool Internal_GetIsLoggedIn() {
		return m_isLoggedIn;
	}
	
	protected override FNetSocialPlatform Internal_GetPlatformType() {
		// This value, unlike the shared GameCenter identity type, separates this class from the
		// iOS one.
		return FNetSocialPlatform.GameCenterOSX;
	}
	
	protected override FSocialPlatformUser Internal_GetUser() {
		return m_User;
	}
	
	/// <summary>
	/// m_isLoggingIn is not set on the immediate failure, so later Login calls run this block
	/// again.
	/// </summary>
	protected override void Internal_Login() {
		if(!m_isLoggingIn) {
			m_isLoggedIn = false;
			OnLoggedIn(false, "Unsupported Platform!");
		}
	}
	
	protected override void Internal_Logout() {
		// Does nothing while m_isLoggingIn is true; otherwise it drops the user and raises
		// onLogout.
		if(!m_isLoggingIn) {
			m_isLoggingIn = false;
			m_isLoggedIn  = false;
			m_User   = null;
			
			OnLoggedOut();
		}
	}

	protected override float Internal_GetLoginTimeout() {
		return loginTimeoutInSec;
	}
	
	protected override void Internal_LoginTimedOut() {
		// Both flags are reset before OnLoggedIn, so the next Login call is not blocked.
		m_isLoggingIn = false;
		m_isLoggedIn  = false;
		OnLoggedIn(false, "Operation Timedout");
	}

	public override bool SupportsGameScores  {
		get {
			return true;
		}
	}

	protected override void Internal_LoadCurrentPlayerScores (FNetPlayerScore[] scoreboards)  {
		if( !IsLoggedIn ) {
			Debug.LogError("FSocialPlatformGameCenter_OSX: cannot load scores if !IsLoggedIn");
		}
		
		// The IsLoggedIn check only logs; the load is reported as failed in either case.
		this.OnGameScoresLoaded(false);
	}

	protected override void Internal_ShowAllLeaderBoards()  {
		
	}

	protected override void Internal_ShowLeaderboard (string leaderboardId, long timeScope)  {
		
	}

	protected override void Internal_SubmitScore(FNetPlayerScore score)  {		
		if(IsLoggedIn) {
			
		} else {
			if(Debug.isDebugBuild) {
				Debug.LogWarning("FSocialPlatformGameCenter_iOS: cannot submit scores !IsLoggedIn");
			}
		}
	}

	public override bool SupportsAchievements  {
		get {
			return true;
		}
	}

	protected override void Internal_ResetAchievements()  {
		if(IsLoggedIn) {
			
		} else {
			if(Debug.isDebugBuild) {
				Debug.LogWarning("FSocialPlatformGameCenter_iOS: cannot reset achievements !IsLoggedIn");
			}
		}
	}

	protected override void Internal_ShowAchievements()  {
		if(IsLoggedIn) {
			
		} else {
			if(Debug.isDebugBuild) {
				Debug.LogWarning("FSocialPlatformGameCenter_iOS: cannot show achievements !IsLoggedIn");
			}
		}
	}

	protected override void Internal_SubmitAchievement(float value, string achievementID, bool isCompleteNotification)  {
		if(IsLoggedIn) {
		
		} else {
			if(Debug.isDebugBuild) {
				Debug.LogWarning("FSocialPlatformGameCenter_iOS: cannot submit achievements !IsLoggedIn");
			}
		}
	}
	
	#endregion
	
	#region ID Signature
	
    /// <summary>
    /// The static callback below must match this signature so the AOT callback attribute can
    /// marshal it.
    /// </summary>
    private delegate void GCGenIdVerSigCompletionHandler(string playerId, string bundleId, string plublicKeyUrl, string signature, string salt, ulong timestamp, string error);
	
	/// <summary>
	/// Shared by every instance through the static callback; a new request overwrites both fields
	/// before any earlier one completes.
	/// </summary>
	private static LorsaVex.GameCenterIDSignature 	_cIdSig = null;
	private static FSocialPlatform.GenIdVerSigHandler 	_cSigHandler = null;

	public override bool CanGenerateIdentityVerificationSignature {
		get {
			// Because this is false, the base method throws before any request is stored.
			return false;
		}
	}

	protected override void Internal_GenIdVerificationSig (FSocialPlatform.GenIdVerSigHandler completionHandler)  {
		_cIdSig = new LorsaVex.GameCenterIDSignature();
		_cSigHandler = completionHandler;
		
		// The local plugin method calls back before returning, so the handler has run by the time
		// this method ends.
		_FNetOSXPluginGCGenerateIdentityVerificationSignatureWithCompletitionHandler(GCGenIdVerSigCompletionHandlerImpl);
	}

    [MonoPInvokeCallback (typeof (GCGenIdVerSigCompletionHandler))]
	private static void GCGenIdVerSigCompletionHandlerImpl(string playerId, string bundleId, string plublicKeyUrl, 
	                                                       string signature, string salt, ulong timestamp, string error)
	{
        if(error != null) {
            Debug.LogError(error);
			
			_cIdSig.error = error;

			// An empty error keeps the empty string as humanReadableError; otherwise the text
			// inside the last quoted pair is used, or the whole error when it has no quote.
			if(!string.IsNullOrEmpty(error)) {
				string[] parts = error.Split('"');
				if(parts.Length > 1) {
					_cIdSig.humanReadableError = parts[parts.Length - 2];
				} else {
					_cIdSig.humanReadableError = error;
				}
			} else {
				_cIdSig.humanReadableError = error;
			}
        } else {
			// Every string must be present, or the handler receives null. The IDs are stored as
			// UTF-8 bytes, and signature and salt are decoded from Base64.
			if(_cIdSig != null && playerId != null && bundleId != null && plublicKeyUrl != null && signature != null && salt != null) {
		        UTF8Encoding encoder = new UTF8Encoding();
		        _cIdSig.playerID = encoder.GetBytes(playerId);
		        _cIdSig.bundleID = encoder.GetBytes(bundleId);
				_cIdSig.publicKeyURL = plublicKeyUrl;
				_cIdSig.signature = Convert.FromBase64String(signature);
				_cIdSig.salt = Convert.FromBase64String(salt);
				_cIdSig.timestamp = timestamp;
			} else {
				_cIdSig = null;
				Debug.LogError("FNetGCProto: GCGenIdVerSigCompletionHandlerImpl: invalid parameters");
			}
        }
		
		// The handler is called on both the error and the success paths, once per callback.
		if(_cSigHandler != null) {
			_cSigHandler(_cIdSig);
		} else {
			Debug.LogError("FNetGCProto: _cSigHandler == null");
		}
	}
	
	#endregion
	
	#region OSX .dll Proto

    private static bool _FNetOSXPluginGCCanGenerateIdentityVerificationSignature() {
		return false;
	}

	private static void _FNetOSXPluginGCGenerateIdentityVerificationSignatureWithCompletitionHandler(GCGenIdVerSigCompletionHandler completionHandler) {
		// Calls the callback synchronously with only an error set and a zero timestamp.
		completionHandler(null, null, null, null, null, 0, "Not suported for this platform.");
	}
	
	#endregion
}
