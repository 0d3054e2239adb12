/*
 * Social platform that never logs in. Login either fails at once with "Operation not supported"
 * or, when simulateLoginTimeout is set, reports nothing, so the base timer ends it with "Operation
 * Timedout" after loginTimeoutInSec. Score loading always reports failure, and every leaderboard
 * and achievement call does nothing.
 */
using System;

using UnityEngine;


public class FSocialPlatformDebug : FSocialPlatform {
	public LorsaVex.SocialPlatform identitiyVerificationPlatform = LorsaVex.SocialPlatform.None;
	public FNetSocialPlatform    scoresAndAchievementPlatform  = FNetSocialPlatform.None;
	public string humanReadableName = "Debug Social Platform";
	public float loginTimeoutInSec = 60.0f;
	public bool simulateLoginTimeout = false;

	protected override void Constructor() {

	}

	protected override void Destructor()  {
		
	}

	/// <summary>
	/// Follows simulateLoginTimeout; when that is true, GenerateIdentityVerificationSignature
	/// passes its check and reaches the NotSupportedException thrown below.
	/// </summary>
	public override bool CanGenerateIdentityVerificationSignature { get { return simulateLoginTimeout; } }
	protected override void Internal_GenIdVerificationSig (FSocialPlatform.GenIdVerSigHandler completionHandler)  {
		throw new NotSupportedException();
	}

	protected override LorsaVex.SocialPlatform Internal_GetFNSSocialPlatformType()  {
		return this.identitiyVerificationPlatform;
	}

	protected override string Internal_GetHumanReadableName()  {
		return this.humanReadableName;
	}

	protected override bool Internal_GetIsLoggedIn()  {
		return false;
	}

	protected override FNetSocialPlatform Internal_GetPlatformType()  {
		return this.scoresAndAchievementPlatform;
	}

	protected override FSocialPlatformUser Internal_GetUser()  {
		return null;
	}

	protected override void Internal_LoadCurrentPlayerScores (FNetPlayerScore[] scoreboards)  {
		// Always answers with a failed load, so onGameScoresLoaded(false) fires synchronously
		// inside LoadCurrentPlayerScores.
		this.OnGameScoresLoaded(false);
	}

	protected override void Internal_Login()  {
		// With simulateLoginTimeout set, nothing is reported here. If loginTimeoutInSec is also
		// zero or less, the base timer is disabled and no login result arrives at all.
		if(!simulateLoginTimeout) {
			this.OnLoggedIn(false, "Operation not supported");
		}
	}

	/// <summary>
	/// Raises onLogout every time, even though no user was ever logged in.
	/// </summary>
	protected override void Internal_Logout()  {
		this.OnLoggedOut();
	}
	
	protected override float Internal_GetLoginTimeout() {
		return this.loginTimeoutInSec;
	}
	
	protected override void Internal_LoginTimedOut() {
		this.OnLoggedIn(false, "Operation Timedout");
	}

	public override bool SupportsGameScores  {
		get {
			return false;
		}
	}

	public override bool SupportsAchievements  {
		get {
			return false;
		}
	}

	protected override void Internal_ResetAchievements()  {
		
	}

	protected override void Internal_ShowAchievements()  {
		
	}

	protected override void Internal_ShowAllLeaderBoards()  {
		
	}

	protected override void Internal_ShowLeaderboard(string leaderboardId, long timeScope)  {
		
	}

	protected override void Internal_SubmitAchievement(float value, string achievementID, bool isCompleteNotification)  {
		
	}

	protected override void Internal_SubmitScore(FNetPlayerScore score)  {
		
	}
}
