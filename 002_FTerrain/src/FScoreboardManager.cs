/*
 * Maps each leaderboard's fixed identifier to per-platform score settings, and routes submissions,
 * rankings and high scores to the current account, the active social platform and the local
 * scoreboard. The first manager instance copies its inspector array into the static Scoreboards in
 * Awake, and the static methods read that array, so Awake has to run first. ActiveScoreboards
 * lazily collects each board's score object for the current platform. SubmitScore drops values
 * that fail the board's merge condition. Rankings and high scores come either from the local
 * scoreboard or from the server, and the local scoreboard is saved on pause and quit.
 */
using System.Collections;
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;
using UnityEngine.Serialization;


/// <summary>
/// One leaderboard's settings: the identifier it is looked up by, how the server merges values, and
/// one entry per social platform holding that platform's score object.
/// </summary>
[Serializable]
public class FScoreboard
{
	[Serializable]
	public class SocialPlatformInfo
	{
		public FNetSocialPlatform			platform;
		public FNetPlayerScore				score;

		public SocialPlatformInfo()
		{
			platform						= FNetSocialPlatform.GameCenter;
			score							= new FNetPlayerScore();
		}
	}

	public string							frozenIdentifier					= string.Empty;
	public LorsaVex.GDBSetMode					setMode								= LorsaVex.GDBSetMode.Overwrite;
	public LorsaVex.GameDatumMergeCondition		mergeCondition						= LorsaVex.GameDatumMergeCondition.IfBigger;
	public FScoreboard.SocialPlatformInfo[] 			supportedPlatforms 					= new FScoreboard.SocialPlatformInfo[0];


	#region Constructors
	public FScoreboard()
	{
		frozenIdentifier					= string.Empty;
		setMode								= LorsaVex.GDBSetMode.Overwrite;
		mergeCondition						= LorsaVex.GameDatumMergeCondition.IfBigger;
		supportedPlatforms					= new FScoreboard.SocialPlatformInfo[0];
	}
	#endregion

	#region Interface
	/// <summary>
	/// Turns the server set mode into the score's set mode: Overwrite and Add both give Overwrite,
	/// and any other mode gives Append.
	/// </summary>
	public FNetPlayerScoreSetMode			NetScoreSetMode
	{
		get
		{
			switch(setMode)
			{
			case LorsaVex.GDBSetMode.Overwrite:
				return FNetPlayerScoreSetMode.Overwrite;
			case LorsaVex.GDBSetMode.Add:
				return FNetPlayerScoreSetMode.Overwrite;
			}

			return FNetPlayerScoreSetMode.Append;
		}
	}

	/// <summary>
	/// Returns the first non-null entry whose platform matches, or null when none matches or the
	/// array is null; null entries are logged and skipped by the search.
	/// </summary>
	public FScoreboard.SocialPlatformInfo	GetSocialPlatformInfo(FNetSocialPlatform socialPlatform)
	{
		if (supportedPlatforms != null)
		{
			for (int i = 0; i < supportedPlatforms.Length; i++)
			{
				if (supportedPlatforms[i] == null)
				{
					Debug.LogError("FScoreboard " + frozenIdentifier + " supported platform " + i + " is NULL!");
				}
			}

			return Array.Find(supportedPlatforms, p => p != null && p.platform == socialPlatform);
		}

		Debug.LogError("FScoreboard " + frozenIdentifier + " supportedPlatforms: == null");

		return null;
	}
	#endregion
}


public class FScoreboardManager : MonoBehaviour
{
	/// <summary>
	/// Set by the first instance to run Awake and cleared only by that same instance in OnDestroy;
	/// GetHighScores starts its remote coroutine on it.
	/// </summary>
	public static FScoreboardManager							sharedManager						= null;

	/// <summary>
	/// Becomes true once the platform reports a score load, whether or not it succeeded;
	/// OnArcadeModeSet reloads only after that.
	/// </summary>
	public static bool											platformScoresProcessed				=  false;

	#region Scoreboards
	/// <summary>
	/// Static copy of the inspector array that every static method reads; it is null before Awake
	/// and again after the owning instance is destroyed.
	/// </summary>
	protected static FScoreboard[]								Scoreboards;

	/// <summary>
	/// None when no social platform is active, so a board's lookup then only succeeds if it lists
	/// an entry for None.
	/// </summary>
	private static FNetSocialPlatform							PlatformType
	{
		get
		{
			return FSocialPlatform.ActiveSocialPlatform ? FSocialPlatform.ActiveSocialPlatform.PlatformType : FNetSocialPlatform.None;
		}
	}

	/// <summary>
	/// Built on the first read of ActiveScoreboards and kept until OnDestroy nulls it, so the
	/// platform active at that first read decides its contents.
	/// </summary>
	protected static FNetPlayerScore[]							m_ActiveScoreboards;

	[SerializeField]
	protected FScoreboard[]										scoreboards;
	#endregion

	protected FNetSocialPlatform								debugPlatform;
	protected FNetPlayerScore[]									degubActiveScores;
	#region Properties
	/// <summary>
	/// Two passes: the first counts boards that have an entry for the current platform so the array
	/// is sized exactly, and the second fills it in board order. Example: boards 0 and 2 list
	/// GameCenter, board 1 does not, and GameCenter is active, giving length 2 holding board 0's
	/// and board 2's scores. The array holds the boards' own score objects, so
	/// SetupActiveScoreboards and later GetScore changes show up through it.
	/// </summary>
	public static FNetPlayerScore[]								ActiveScoreboards
	{
		get
		{
			if (m_ActiveScoreboards == null)
			{
				int 												count 						= 0;
				FNetSocialPlatform									pt							= PlatformType;

				FScoreboard.SocialPlatformInfo						socialPlatform;

				for (int i=0; i < Scoreboards.Length; i++)
				{
					if (Scoreboards[i] != null)
					{
						socialPlatform								= Scoreboards[i].GetSocialPlatformInfo(pt);
						if (socialPlatform != null)
						{
							count ++;
						}
					}
				}

				m_ActiveScoreboards									= new FNetPlayerScore[count];

				if (count > 0)
				{
					int 												counter 					= 0;

					for (int i=0; i < Scoreboards.Length; i++)
					{
						if (Scoreboards[i] != null)
						{
							socialPlatform							= Scoreboards[i].GetSocialPlatformInfo(pt);
							if (socialPlatform != null)
							{
								// this is straight forward, since we have a buffer with length crafted
								m_ActiveScoreboards[counter++]		= socialPlatform.score;
							}
						}
					}
				}


				// remains the same, so no need to store a copy for the local purpose
				SetupActiveScoreboards();
			}

			return m_ActiveScoreboards;
		}
	}
	#endregion


	#region Scoreboard Interface
	/// <summary>
	/// Writes each board's identifier into its platform score's category unless manualSetup is set,
	/// and always overwrites setMode from the board; boards with no entry for the current platform
	/// are skipped.
	/// </summary>
	protected static void										SetupActiveScoreboards()
	{
		for (int i=0; i<Scoreboards.Length; i++)
		{
			if (Scoreboards[i] != null)
			{
				FScoreboard.SocialPlatformInfo						platformInfo				= Scoreboards[i].GetSocialPlatformInfo(PlatformType);

				if (platformInfo == null )
					continue;

				FNetPlayerScore										score						= platformInfo.score;

				if (!score.manualSetup)
				{
					score.category								= Scoreboards[i].frozenIdentifier;
				}

				score.setMode								= Scoreboards[i].NetScoreSetMode;
			}
		}
	}
	#endregion

	#region Loading
	/// <summary>
	/// Has the active platform load the current player's scores into the shared ActiveScoreboards
	/// objects, building that cache first if needed; with no active platform it only logs a
	/// warning.
	/// </summary>
	public static void											LoadActivePlatformScores()
	{
		if (FSocialPlatform.ActiveSocialPlatform)
		{
			Debug.Log("FScoreboardManager::LoadActivePlatformScores()");
			FSocialPlatform.ActiveSocialPlatform.LoadCurrentPlayerScores(ActiveScoreboards);
		}
		else
		{
			Debug.LogWarning("FScoreboardManager::LoadActivePlatformScores() - no active social platform!");
		}
	}
	#endregion

	#region Get Score
	/// <summary>
	/// Gets the score for submission, to modify the internal social platform score
	/// </summary>
	/// <returns>The score.</returns>
	/// <param name="frozenIdentifier">Frozen identifier.</param>
	public static FNetPlayerScore								GetScore(string frozenIdentifier, long defaultScoreValue = 0, bool socialPlatform = false)
	{
		FScoreboard													scoreboard;
		FScoreboard.SocialPlatformInfo								platformInfo;
		FNetPlayerScore												score;

		// Null means the board is unknown or its platform entry has no score. Otherwise the result
		// is either the board's own platform score, shared with ActiveScoreboards, or a fresh
		// object when the board has no entry for the current platform.
		if ( !GetScore(frozenIdentifier, out scoreboard, out platformInfo, out score, socialPlatform, defaultScoreValue) )
			return null;

		return score;
	}

	/// <summary>
	/// Gets the score for submission, to modify the internal social platform score
	/// </summary>
	/// <returns>The score.</returns>
	/// <param name="frozenIdentifier">Frozen identifier.</param>
	private static bool											GetScore(string frozenIdentifier, out FScoreboard scoreboard, out FScoreboard.SocialPlatformInfo platformInfo, out FNetPlayerScore score, bool socialPlatform, long defaultScoreValue)
	{
		scoreboard													= null;
		platformInfo												= null;
		score 														= null;
		// The first board whose frozenIdentifier compares equal wins, so later boards with the
		// same identifier are never reached.
		scoreboard													= Scoreboards.FirstOrDefault(sb => sb != null && sb.frozenIdentifier.CompareTo(frozenIdentifier) == 0);

		if (scoreboard == null)
		{
			Debug.LogError("FScoreboardManager: [ERROR] score with id: " + frozenIdentifier + " was not found!");
			return false;
		}

		platformInfo											= scoreboard.GetSocialPlatformInfo(FScoreboardManager.PlatformType);
		// Without a platform entry, a throwaway score is built so callers still get the account
		// value; the error is logged only when a platform is active.
		if (platformInfo == null)
		{
			if (FSocialPlatform.ActiveSocialPlatform)
				Debug.LogError("FScoreboardManager: [ERROR] score with id: " + frozenIdentifier + " was not found!");

			score												= new FNetPlayerScore();
			score.category										= frozenIdentifier;
		}
		else
		{
			score												= platformInfo.score;
			if (score == null)
			{
				Debug.LogError("FScoreboardManager: [ERROR] score with id: " + frozenIdentifier + " was not found!");
				return false;
			}
		}

		score.setMode											= scoreboard.NetScoreSetMode;

		// The value is reloaded from the account, under the arcade-suffixed id, unless the caller
		// wants the platform value and the platform has loaded it. Asking for the platform value
		// before the load logs an error and falls back to the account.
		if (!socialPlatform || !score.wasLoaded)
		{
			if (socialPlatform && !score.wasLoaded)
				Debug.LogError("FScoreboardManager: GetScore: requested social platform score: " + score.category + " <b>but it is not loaded, yet</b>.");

			score.Value											= FAccountsManager.sharedManager.CurrentAccount.GetScore( MakeScoreId(frozenIdentifier), defaultScoreValue, -1);
		}




		return true;
	}
	#endregion

	#region Submit Score
	/// <summary>
	/// Appends MainController.arcadeModeSuffix while arcadePhysics is set, so arcade and normal
	/// play keep separate scores. Null or empty input comes back unchanged. Example: "lap" with
	/// suffix "_a" becomes "lap_a".
	/// </summary>
	public static string										MakeScoreId(string frozenIdentifier)
	{
		if (string.IsNullOrEmpty(frozenIdentifier))
			return frozenIdentifier;

		return 	MainController.arcadePhysics ?
			string.Format("{0}{1}", frozenIdentifier, MainController.arcadeModeSuffix) :
			frozenIdentifier;
	}

	/// <summary>
	/// Reads the current value, with defaultScoreValue as the fallback, then filters. On Overwrite
	/// boards whose current value differs from the default, IfBigger and Default accept only
	/// strictly larger values and IfSmaller only strictly smaller ones. Example: with current 120
	/// on an IfBigger board, 120 is dropped and 121 passes. A current value equal to the default
	/// accepts anything. Accepted values go to the account, then the active platform, then the
	/// local scoreboard.
	/// </summary>
	public static void											SubmitScore(string frozenIdentifier, long newValue, long defaultScoreValue)
	{
		Debug.Log(string.Format("FScoreboardManager::<b>SubmitScore</b>(frozenIdentifier: '{0}', newValue: {1})", frozenIdentifier, newValue));

		FScoreboard													scoreboard;
		FScoreboard.SocialPlatformInfo								platformInfo;
		FNetPlayerScore												score;

		// gets the current score data
		if ( !GetScore(frozenIdentifier, out scoreboard, out platformInfo, out score, false, defaultScoreValue) )
			return;

		// skips scores that would not improve the current one
		if (scoreboard.setMode == LorsaVex.GDBSetMode.Overwrite && score.Value != defaultScoreValue)
		{
			if (scoreboard.mergeCondition == LorsaVex.GameDatumMergeCondition.IfBigger ||
				scoreboard.mergeCondition == LorsaVex.GameDatumMergeCondition.Default)
			{
				if (newValue <= score.Value)
					return;
			}

			if (scoreboard.mergeCondition == LorsaVex.GameDatumMergeCondition.IfSmaller && newValue >= score.Value)
				return;
		}

		string														scoreIdentifier	= MakeScoreId(frozenIdentifier);
		if (Debug.isDebugBuild && MainController.arcadePhysics)
			Debug.Log("FScoreboardManager: we are in arcade mode scoreIdentifier: " + scoreIdentifier);

		// updates the current score data
		score.Value												= newValue;
			
		// submits score to platform
		FAccountBase												account								= FAccountsManager.sharedManager.CurrentAccount;
		// The platform receives the shared score object whose Value was just set, not the raw
		// number.
		account.SubmitScore(scoreIdentifier, score.Value, scoreboard.setMode, scoreboard.mergeCondition, LorsaVex.GameDatumScope.Game);
		if (FSocialPlatform.ActiveSocialPlatform)
			FSocialPlatform.ActiveSocialPlatform.SubmitScore(score);

		// submits also a local score
		int order = FLocalScoreboard.Score.OrderDefault;
		// IfBigger and Default boards use OrderDesc locally so larger scores sort first; IfSmaller
		// keeps ascending order. The local board is only flagged dirty here and is saved on pause
		// or quit.
		if (scoreboard.mergeCondition == LorsaVex.GameDatumMergeCondition.IfBigger ||
			scoreboard.mergeCondition == LorsaVex.GameDatumMergeCondition.Default)
			order = FLocalScoreboard.Score.OrderDesc;

		FLocalScoreboard.SubmitScore(account.UserID, account.UserAlias, scoreIdentifier, newValue, order, false);
	}
	#endregion

	#region Get Ranking
	/// <summary>
	/// Answers through callback, with an empty list when the board is unknown. Local mode builds
	/// the window around scoreValue from the local scoreboard, using the current account's id and
	/// alias. Remote mode asks the account, sorting descending for IfBigger and Default boards and
	/// ascending otherwise.
	/// </summary>
	public static void											GetRanking(string frozenIdentifier, long scoreValue, FDTTimeScope timeScope, Action<string, FNetPlayerScore, List<LorsaVex.Ranking>> callback, int entryRange = 5, bool local = false) 
	{
		FNetPlayerScore												score;

		// focus should be on the local profile when it comes to rankings (even if you joined social platforms)
		List<LorsaVex.Ranking>										firstHalf 							= new List<LorsaVex.Ranking>( 2*entryRange + 1);
		FScoreboard													scoreboard;
		FScoreboard.SocialPlatformInfo								platformInfo;
		if ( !GetScore(frozenIdentifier, out scoreboard, out platformInfo, out score, false, 0) )
		{
			if (callback != null)
				callback(frozenIdentifier, score, firstHalf);
			return;
		}

		string														scoreIdentifier						= MakeScoreId(frozenIdentifier);
		if (Debug.isDebugBuild && MainController.arcadePhysics)
			Debug.Log("FScoreboardManager: we are in arcade mode scoreIdentifier: " + scoreIdentifier);


		// A mismatch is only logged; the ranking is still built around scoreValue, not the stored
		// value.
		if (scoreValue != score.Value)
			Debug.LogError("FScoreboardManager: <b>requested rank for score " + scoreIdentifier + " with wanted value " + scoreValue + " but score has actual value " + score.Value + "</b>");

		if (local)
		{
			FAccountBase											account								= FAccountsManager.sharedManager.CurrentAccount;

			List<FLocalScoreboard.Score>							results								= FLocalScoreboard.GetRanking(scoreIdentifier, account.UserID, account.UserAlias, scoreValue, timeScope, entryRange);
			for (int i=0; i<results.Count; i++)
			{
				firstHalf.Add( results[i].ToLorsaVexRanking() );
			}

			if (callback != null)
				callback(frozenIdentifier, score, firstHalf);
		}
		else
		{
			LorsaVex.LDBSortMode 										sortMode							= LorsaVex.LDBSortMode.Ascending;
			if (scoreboard.mergeCondition == LorsaVex.GameDatumMergeCondition.IfBigger ||
				scoreboard.mergeCondition == LorsaVex.GameDatumMergeCondition.Default)
				sortMode											= LorsaVex.LDBSortMode.Descending;

			// Replies are checked against the suffixed id, so a reply for the other mode's board
			// is logged and not passed on.
			FAccountsManager.sharedManager.CurrentAccount.GetRanking(scoreIdentifier, scoreValue.ToString(), timeScope, delegate(string scIdE, List<LorsaVex.Ranking> ranking) {
				if (scoreIdentifier.CompareTo(scIdE) == 0)
					callback(frozenIdentifier, score, ranking);
				else
					Debug.LogError("Received ranking for id: " + scIdE + " instead that for " + scoreIdentifier);
			}, entryRange, sortMode);
		}
	}
	#endregion


	#region Get Scores By TimeScope
	/// <summary>
	/// Same routing as GetRanking, but for a page of at most range entries starting at startIndex.
	/// The remote path runs as a coroutine on sharedManager, so an instance must exist.
	/// </summary>
	public static void											GetHighScores(string frozenIdentifier, int startIndex, int range, FDTTimeScope timeScope, Action<string, List<LorsaVex.Ranking>> callback, bool local = false)
	{
		List<LorsaVex.Ranking>										ranks								= new List<LorsaVex.Ranking>(range);

		FNetPlayerScore												result;
		FScoreboard													scoreboard;
		FScoreboard.SocialPlatformInfo								platformInfo;
		if ( !GetScore(frozenIdentifier, out scoreboard, out platformInfo, out result, false, 0) )
		{
			if (callback != null)
				callback(frozenIdentifier, ranks);
			return;
		}

		string														scoreIdentifier						= MakeScoreId(frozenIdentifier);
		if (Debug.isDebugBuild && MainController.arcadePhysics)
			Debug.Log("FScoreboardManager: we are in arcade mode scoreIdentifier: " + scoreIdentifier);

		if (local)
		{
			List<FLocalScoreboard.Score>							results								= FLocalScoreboard.GetHighScores(scoreIdentifier, startIndex, range, timeScope);
			for (int i=0; i<results.Count; i++)
			{
				ranks.Add( results[i].ToLorsaVexRanking() );
			}

			if (callback != null)
				callback(frozenIdentifier, ranks);
		}
		else
		{
			LorsaVex.LDBSortMode 										sortMode							= LorsaVex.LDBSortMode.Ascending;
			if (scoreboard.mergeCondition == LorsaVex.GameDatumMergeCondition.IfBigger ||
				scoreboard.mergeCondition == LorsaVex.GameDatumMergeCondition.Default)
				sortMode											= LorsaVex.LDBSortMode.Descending;


			sharedManager.StartCoroutine(Internal_GetHighScore(scoreIdentifier, startIndex, range, sortMode, timeScope, delegate(string scIdE, List<LorsaVex.Ranking> ranking) {
				if (scoreIdentifier.CompareTo(scIdE) == 0)
					callback(frozenIdentifier, ranking);
				else
					Debug.LogError("Received hiscores for id: " + scIdE + " instead of " + scoreIdentifier);
			}));		
		}
	}

	#region Internal
	/// <summary>
	/// Runs two server steps in order inside one coroutine: it first finds which host holds the
	/// key, then fetches the page from that host. Each inner enumerator is stepped by hand and its
	/// yielded values are passed up, so Unity waits on whatever they wait on. When the lookup gives
	/// no host for the key, callback gets a null list.
	/// </summary>
	static IEnumerator											Internal_GetHighScore(string key, int startIndex, int range, LorsaVex.LDBSortMode sortMode, FDTTimeScope timeScope, Action<string, List<LorsaVex.Ranking>> callback)
	{
		Dictionary<string, string>									key2host							= null;
		IEnumerator													ie									= LorsaVexConnection.WhereIsKey(FAccountsManager.sharedManager.GameIdentifier, key, LorsaVex.GDBKeyType.Score, delegate(Dictionary<string, string> k2h) {
			// A null map leaves key2host null, which leads to the error branch below.
			if (k2h != null)
				key2host												= k2h;
		});
		while (ie.MoveNext())
		{
			yield return ie.Current;
		}

		if (key2host != null && key2host.ContainsKey(key))
		{
			ie															= LorsaVexConnection.GetHighScores(FAccountsManager.sharedManager.GameIdentifier, key2host[key], key, startIndex, range, sortMode, timeScope, delegate(string k, LorsaVex.LDBResult res, object ctx) {
				if (callback != null)
					callback(k, res != null ? res.ranking : null);
			}, null);
			while (ie.MoveNext())
			{
				yield return ie.Current;
			}
		}
		else
		{
			Debug.LogError(string.Format("Key '<b>{0}</b>' location could not be retrieved", key));
			if (callback != null)
				callback(key, null);
		}
		yield break;
	}
	#endregion
	#endregion


	#region Unity Callback

	#region Awake
	/// <summary>
	/// Only the first instance registers; later instances touch no static state or handlers, and
	/// their inspector arrays are ignored.
	/// </summary>
	private void												Awake()
	{
		if (sharedManager == null)
		{
			sharedManager											= this;

			Scoreboards												= scoreboards;

			FSocialPlatform.onLoginSuccess 							+= OnNetworkLoginSuccess;
			FSocialPlatform.onGameScoresLoaded						+= OnGameScoresLoaded;
			MainController.onArcadeModeSet							+= OnArcadeModeSet;
		}
	}
	#endregion

	#region Start
	/// <summary>
	/// Reading ActiveScoreboards here builds the cache in Start, after Awake has filled
	/// Scoreboards.
	/// </summary>
	void														Start()
	{
		debugPlatform												= PlatformType;
		degubActiveScores											= ActiveScoreboards;
	}
	#endregion

	#region OnDestroy
	private void												OnDestroy()
	{
		// Only the registered instance unhooks its handlers and clears shared state, so destroying
		// a duplicate changes nothing.
		if (sharedManager == this)
		{
			FSocialPlatform.onLoginSuccess 							-= OnNetworkLoginSuccess;
			FSocialPlatform.onGameScoresLoaded						-= OnGameScoresLoaded;
			MainController.onArcadeModeSet							-= OnArcadeModeSet;
			sharedManager											= null;

			// The cache of active scores is dropped with the boards, so a new manager builds its own.
			Scoreboards												= null;
			m_ActiveScoreboards										= null;


		}
	}
	#endregion

	#region OnApplicationPause
	/// <summary>
	/// Save writes only when the local scoreboard is dirty, since it is called without force.
	/// </summary>
	private void												OnApplicationPause(bool paused)
	{
		if (paused)
		{
			FLocalScoreboard.Save();
		}
	}
	#endregion

	#region OnApplicationQuit
	private void												OnApplicationQuit()
	{
		FLocalScoreboard.Save();
	}

	#endregion



	#endregion

	#region On Network Success
	private void												OnNetworkLoginSuccess()
	{
		LoadActivePlatformScores();
	}

	/// <summary>
	/// A mode switch changes the suffixed ids, so platform scores are reloaded, but only after a
	/// first load has been reported.
	/// </summary>
	private void												OnArcadeModeSet(bool st)
	{
		if (FScoreboardManager.platformScoresProcessed)
		{
			if (Debug.isDebugBuild)
				Debug.Log("FScoreboardManager: OnArcadeModeSet: <b>reloading platform scores</b>.");

			LoadActivePlatformScores();
		}
		else
		{
			if (Debug.isDebugBuild)
				Debug.Log("FScoreboardManager: OnArcadeModeSet: platform scores were never processed, <b>will not reload platform scores</b>.");
		}
	}

	/// <summary>
	/// Set whatever the outcome, so a failed load still lets mode changes trigger reloads.
	/// </summary>
	private void												OnGameScoresLoaded(bool success)
	{
		FScoreboardManager.platformScoresProcessed				= true;
	}
	#endregion
}
