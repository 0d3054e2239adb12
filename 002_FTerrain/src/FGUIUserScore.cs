using UnityEngine;

/// <summary>
/// A leaderboard entry ready for display: the ranking row with its score formatted for the score
/// type, and whether it is the local player's (best or latest) result.
/// </summary>
public class FGUIUserScore
{
	public ulong rank;
	public string userId;
	public string userAlias;
	public long rawScore;
	public string score;
	public FGameModeScoreType scoreType;
	public bool isLocalPlayer;
	public bool isLocalLastScore;
	/// <summary>
	/// Position in the displayed list.
	/// </summary>
	public int order;

	public FGUIUserScore(LorsaVex.Ranking rk, bool isLocal, FGameModeScoreType tp)
		: this(rk, isLocal, tp, 0, false)
	{
	}

	public FGUIUserScore(LorsaVex.Ranking rk, bool isLocal, FGameModeScoreType tp, int ord, bool isLastScore)
	{
		rank = rk.rank;
		userId = rk.userId;
		userAlias = rk.userAlias;
		rawScore = rk.score;
		scoreType = tp;
		isLocalPlayer = isLocal;
		isLocalLastScore = isLastScore;
		order = ord;

		// Leaderboards keep scores as fixed-point integers (FGameModeStat.ConvertScoreToInt64).
		score = new FGameModeStat(null, FGameModeStat.ConvertScoreToFloat(rawScore), 0, tp).GetFormatted();
	}
}
