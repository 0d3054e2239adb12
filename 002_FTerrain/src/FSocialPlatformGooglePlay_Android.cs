using System;
using UnityEngine;
#if UNITY_ANDROID && !FROZEN_NO && !NO_FNET
using SA.Android.App;
#endif
using UnityEngine;

#if UNITY_ANDROID && !FROZEN_NO && !NO_FNET
public class FSocialPlatformGooglePlay_Android : FSocialPlatform
{
	const float kFloatPrecision = 100;
	const string kHumanReadableName = "Google Play";

	#region Properties

	#region Platform

	[Tooltip("This is the Client ID for a Web Application that you can create through the Developer Console.\nThis is not the Application ID!")]
	public string m_googleAPIWebClientID;

	[Header("Setup")]
	public float loginTimeoutInSec = 60;

	#endregion // Platform

	#region Player

	[Header("Runtime")]

	public bool m_isLoggedIn;
	public bool m_isLoggingIn;

	public FGooglePlayUser m_User;

	#endregion // Player

	#endregion // Properties

	#region Events

	void OnValidate()
	{
		if(!string.IsNullOrEmpty(m_googleAPIWebClientID)){
			m_googleAPIWebClientID = m_googleAPIWebClientID.Trim();
		}
	}

	#endregion // Events

	#region FSocialPlatform Overrides

	protected override void Constructor()
	{
		m_User = null;
		m_isLoggedIn = false;
		m_isLoggingIn = false;
	}

	protected override void Destructor()
	{
		m_User = null;
		m_isLoggingIn = false;
		m_isLoggedIn = false;

		GooglePlayConnection.ActionConnectionResultReceived -= OnAndroidNativeAuth;
		GooglePlayConnection.ActionConnectionStateChanged -= OnConnectionStateChanged;
	}

	protected override LorsaVex.SocialPlatform Internal_GetFNSSocialPlatformType()
	{ return LorsaVex.SocialPlatform.GooglePlay; }

	protected override string Internal_GetHumanReadableName()
	{ return kHumanReadableName; }

	protected override bool Internal_GetIsLoggedIn()
	{ return m_isLoggedIn; }

	protected override FNetSocialPlatform Internal_GetPlatformType()
	{ return FNetSocialPlatform.GooglePlay; }

	protected override FSocialPlatformUser Internal_GetUser()
	{ return m_User; }

	protected override void Internal_Login()
	{
		if(!m_isLoggingIn){
			m_isLoggingIn = true;
			m_isLoggedIn = false;

			//Listen for connection outcome
			GooglePlayConnection.ActionConnectionResultReceived -= OnAndroidNativeAuth;
			GooglePlayConnection.ActionConnectionResultReceived += OnAndroidNativeAuth;
			SA_Singleton<GooglePlayConnection>.Instance.Connect();
		}
	}

	void OnAndroidNativeAuth(GooglePlayConnectionResult result)
	{
		//Listen for future disconnection result
		GooglePlayConnection.ActionConnectionStateChanged -= OnConnectionStateChanged;
		GooglePlayConnection.ActionConnectionStateChanged += OnConnectionStateChanged;

		if(result.IsSuccess){
            if (m_User == null) {
                m_User = new FGooglePlayUser();
            }

			if(Debug.isDebugBuild){
				Debug.Log(string.Format("Google Play login: {0} / {1}", SA_Singleton<GooglePlayManager>.Instance.player.name, SA_Singleton<GooglePlayManager>.Instance.player.playerId));
            }

            m_User.Alias = SA_Singleton<GooglePlayManager>.Instance.player.name;
            m_User.Id = SA_Singleton<GooglePlayManager>.Instance.player.playerId;

            m_isLoggedIn = true;
			m_isLoggingIn = false;

			OnLoggedIn(true);
		}
		else{
			m_isLoggingIn = false;
			m_isLoggedIn = false;
			m_User = null;

			OnLoggedIn(false, "Error: " + result.code);
		}
	}

	void OnConnectionStateChanged(GPConnectionState result)
	{
		Debug.Log(this + " GPConnectionState == " + result);
		if(result == GPConnectionState.STATE_DISCONNECTED){
            m_isLoggingIn = false;
            m_isLoggedIn = false;
			m_User = null;

			OnLoggedOut();
		}
	}

	protected override void Internal_Logout()
	{
		if(!m_isLoggingIn){
			GooglePlayConnection.ActionConnectionResultReceived -= OnAndroidNativeAuth;
			GooglePlayConnection.ActionConnectionStateChanged -= OnConnectionStateChanged;

			if(m_isLoggedIn){
				SA_Singleton<GooglePlayConnection>.Instance.Disconnect();
			}

			m_isLoggingIn = false;
			m_isLoggedIn = false;
			m_User = null;

			OnLoggedOut();
		}
	}

	protected override float Internal_GetLoginTimeout()
	{
		return loginTimeoutInSec;
	}

	protected override void Internal_LoginTimedOut()
	{
		GooglePlayConnection.ActionConnectionResultReceived -= OnAndroidNativeAuth;
		GooglePlayConnection.ActionConnectionStateChanged -= OnConnectionStateChanged;

		m_isLoggingIn = false;
		m_isLoggedIn = false;

		OnLoggedIn(false, "Operation Timedout");
	}

	public override bool SupportsGameScores { get { return true; } }

	protected override void Internal_LoadCurrentPlayerScores(FNetPlayerScore[] scoreboards)
	{
		if(!IsLoggedIn){
			Debug.LogError("FSocialPlatformGooglePlay_Android: cannot load scores if !IsLoggedIn");
        }

        __internal_loading_scoreboards = scoreboards;

        //Listen for lb loaded
        GooglePlayManager.ActionLeaderboardsLoaded -= OnLeaderBoardsLoaded;
        GooglePlayManager.ActionLeaderboardsLoaded += OnLeaderBoardsLoaded;
        SA_Singleton<GooglePlayManager>.Instance.LoadLeaderBoards();
	}

    FNetPlayerScore[] __internal_loading_scoreboards = null;

    void OnLeaderBoardsLoaded(GooglePlayResult result)
    {
        GooglePlayManager.ActionLeaderboardsLoaded -= OnLeaderBoardsLoaded;

        bool success = result.IsSucceeded;
        if (success)
        {
            if (__internal_loading_scoreboards != null)
            {
                for (int i = 0; i < __internal_loading_scoreboards.Length; ++i)
                {
                    FNetPlayerScore score = __internal_loading_scoreboards[i];
                    if (score != null)
                    {
                        GPLeaderBoard lb = SA_Singleton<GooglePlayManager>.Instance.GetLeaderBoard(score.category);
                        if (lb != null)
                        {
                            GPScore gscore = lb.GetCurrentPlayerScore(GPBoardTimeSpan.ALL_TIME, GPCollectionType.GLOBAL);
                            if (gscore != null)
                            {
                                score.date = System.DateTime.UtcNow;

                                score.Value = FGameModeStat.ConvertScoreToInt64(gscore.LongScore / kFloatPrecision);
                                score.rank = gscore.Rank;
								score.isFriend = (gscore.Collection == GPCollectionType.FRIENDS);
                                score.wasLoaded = true;

                                if (Debug.isDebugBuild)
                                {
                                    Debug.Log(string.Format("Google Play Score '{0}' loaded. Value:<b>{1}</b>", lb.Id, gscore.LongScore));
                                }
                            }
                        }
                        else
                        {
                            Debug.LogError("GameCenter Score '" + score.category + "' not found in local scoreboards.");
                        }
                    }
                }

                // check if all were loaded
                for (int i = 0; i < __internal_loading_scoreboards.Length; ++i)
                {
                    FNetPlayerScore score = __internal_loading_scoreboards[i];
                    if (score != null && !score.wasLoaded)
                    {
                        success = false;
                        if (Debug.isDebugBuild)
                        {
                            Debug.Log("FSocialPLatformGooglePlay_Android: score: '" + score.category + "' was not loaded.");
                        }
                    }
                }
            }
            else
            {
                Debug.LogError("Score loaded but no scoreboards array setted. This is a bug.");
                success = false;
            }
        }
        else
        {
            Debug.LogError("Leader-Boards Loaded error: " + result.Message);
        }

        if (Debug.isDebugBuild)
        {
            Debug.Log("FSocialPLatformGooglePlay_Android: DONE LOADING SCORES success: " + success);
        }

        OnGameScoresLoaded(success);

        __internal_loading_scoreboards = null;
    }

	protected override void Internal_ShowAllLeaderBoards()
	{
		SA_Singleton<GooglePlayManager>.Instance.ShowLeaderBoardsUI();
	}

	protected override void Internal_ShowLeaderboard(string leaderboardId, long timeScope)
	{
		SA_Singleton<GooglePlayManager>.Instance.ShowLeaderBoardById(leaderboardId);
	}

	protected override void Internal_SubmitScore(FNetPlayerScore score)
	{
        if (IsLoggedIn)
        {
            var googleScore = (long)System.Math.Round((FGameModeStat.ConvertScoreToFloat(score.Value) * kFloatPrecision));
            SA_Singleton<GooglePlayManager>.Instance.SubmitScoreById(score.category, googleScore);
        }
        else if (Debug.isDebugBuild)
        {
            Debug.LogWarning("FSocialPlatformGooglePlay_Android: cannot submit score !IsLoggedIn");
        }
    }

	public override bool SupportsAchievements { get { return true; } }

	protected override void Internal_ResetAchievements()
	{
		if(IsLoggedIn){
		}
		else if(Debug.isDebugBuild){
			Debug.LogWarning("FSocialPlatformGooglePlay_Android: cannot reset achievements !IsLoggedIn");
		}
	}

	protected override void Internal_ShowAchievements()
	{
		if(IsLoggedIn){
            SA_Singleton<GooglePlayManager>.Instance.ShowAchievementsUI();
		}
		else if(Debug.isDebugBuild){
			Debug.LogError("FSocialPlatformGooglePlay_Android: cannot show achievements !IsLoggedIn");
		}
	}

	protected override void Internal_SubmitAchievement(float value, string achievementID, bool isCompleteNotification)
	{
		if(IsLoggedIn){
		 	if(isCompleteNotification){
				SA_Singleton<GooglePlayManager>.Instance.UnlockAchievementById(achievementID);
            }
			
		}
		else if(Debug.isDebugBuild){
			Debug.LogWarning("FSocialPlatformGooglePlay_Android: cannot submit achievements !IsLoggedIn");
		}
	}

	public override bool CanGenerateIdentityVerificationSignature
	{
		get { 
			return !string.IsNullOrEmpty(m_googleAPIWebClientID);
		}
	}

	static LorsaVex.GooglePlayIDSignature	_cIdSig 	  = null;
	static GenIdVerSigHandler			_cSigHandler  = null;

	protected override void Internal_GenIdVerificationSig(GenIdVerSigHandler completionHandler)
	{
		var sig  = new LorsaVex.GooglePlayIDSignature();
		if(!m_isLoggedIn){
			sig.error = "Cannot generate a valid identification signature while not logged in.";
			sig.humanReadableError = sig.error;
			completionHandler(sig);
			return;
		}

		sig.playerID       = m_User.Id;

		_cIdSig 	  = sig;
		_cSigHandler  = completionHandler;

        OnOAuthTokenLoaded(
            getTokenWithClientId(SA_Singleton<GooglePlayManager>.Instance.currentAccount, m_googleAPIWebClientID)
        );
	}

	#endregion // FSocialPlatform Overrides

	#region Private OAuth retrieval methods

	// https://github.com/playgameservices/play-games-plugin-for-unity#implementing-identity
	// https://github.com/playgameservices/play-games-plugin-for-unity/blob/0c9788a81642347bb9712a87e6b9209fedd3d386/current/src/PlayGamesPlatform.cs#L946
	static string getTokenWithClientId(string email, string client_id) {
        string scope = string.Format("audience:server:client_id:{0}", client_id);
        return getToken(email, scope);
    }

    static string getToken(string email, string scope){
		string token = null;
        try
        {
			using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			using (AndroidJavaClass authUtil = new AndroidJavaClass("com.google.android.gms.auth.GoogleAuthUtil"))
			using (AndroidJavaObject activity = jc.GetStatic<AndroidJavaObject>("currentActivity"))
			{
				token = authUtil.CallStatic<string>(
					"getToken", activity, email, scope);
			}
		}
        catch (Exception e)
        {
			Debug.LogException(e);
        }
		return token;
	}

	#endregion // Private OAuth retrieval methods

	void OnOAuthTokenLoaded(string token) {
		var sig 	  = _cIdSig;
		var handler   = _cSigHandler;
		_cIdSig 	  = null;
		_cSigHandler  = null;
		
		if(string.IsNullOrEmpty(token)) {
			sig.error = "Google Play returned an empty oauth token.";
			sig.humanReadableError = sig.error;
		}
		else {
			if(Debug.isDebugBuild){
				Debug.Log(this+" oauth token received.");
			}
			sig.oAuthToken 	   = token;
		}

		handler(sig);
	}
}
#endif
