using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Menu poster with the top scores of a game mode's scoreboard.
/// </summary>
public class FGameGUI_Menu_ULeaderboardPanel_rcp : MonoBehaviour
{
	public dfLabel titleLabel;
	public dfLabel[] scoreLines;
	public dfControl emptyMessage;

	FGameModeStat actualStat;

	/// <summary>
	/// Clears the lines and asks the scoreboard manager for the top scores; a null stat leaves the
	/// poster empty.
	/// </summary>
	public void DisplayScores(FGameModeStat stat)
	{
		actualStat = stat;

		ClearLines();

		if(titleLabel != null) titleLabel.Text = stat != null ? stat.name : string.Empty;

		if(stat == null || string.IsNullOrEmpty(stat.leaderboardId)) return;

		FScoreboardManager.GetHighScores(stat.leaderboardId, 0, scoreLines != null ? scoreLines.Length : 0, FDTTimeScope.All,
		                                 ScoresReceived, FAccountsManager.sharedManager == null || FAccountsManager.sharedManager.offlineMode);
	}

	void ScoresReceived(string identifier, List<LorsaVex.Ranking> results)
	{
		// A late answer for a scoreboard no longer shown is dropped.
		if(actualStat == null || actualStat.leaderboardId != identifier || results == null) return;

		if(emptyMessage != null) emptyMessage.IsVisible = results.Count == 0;

		for(int i = 0; scoreLines != null && i < scoreLines.Length && i < results.Count; i++)
		{
			if(scoreLines[i] == null) continue;

			scoreLines[i].Text = (results[i].rank) + ". " + results[i].userAlias + "  " + actualStat.GetFormatted(FGameModeStat.ConvertScoreToFloat(results[i].score));
		}
	}

	void ClearLines()
	{
		if(emptyMessage != null) emptyMessage.IsVisible = false;

		for(int i = 0; scoreLines != null && i < scoreLines.Length; i++)
		{
			if(scoreLines[i] != null) scoreLines[i].Text = string.Empty;
		}
	}
}
