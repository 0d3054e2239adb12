using UnityEngine;

/// Deathmatch Gamemode
/// The player who gets to the kills limit first wins.
/// Default count is 3, but you can set it in the map definition file,
///
/// Example:
///  <GameMode type="FGameMode_DeathMatch">
///    <Rule>killsToWin</Rule>
///    <Value type="Int">7</Value>
///  </GameMode>
///
public class FGameMode_DeathMatch_rcp3 : FGameMode_CombatBase_rcp3
{
	[Header ("Death Match")]
	public int killsToWin = 3;
	/// <summary>
	/// Not read from level options, unlike killsToWin.
	/// </summary>
	public float deathsToLoose = 5;
	
	override protected void ParseLevelOptions(FGeneralSetup nullCheckedOptions)
	{	
		base.ParseLevelOptions(nullCheckedOptions);
		
		nullCheckedOptions.Get("killsToWin", ref killsToWin);
		
		//Tweakers beware
		killsToWin = Mathf.Max(1, killsToWin);
	}
	public override void OnGMPlayerScoreSet(FGameModePlayer gmPl, string scoreName, float scoreValue)
	{
		base.OnGMPlayerScoreSet(gmPl, scoreName, scoreValue);
		// Each kills or deaths update rechecks win or loss for that player only.
		if(kScoreNameKills.Equals(scoreName))
		{
			CheckVictory(gmPl.player);
		}
		else if(kScoreNameDeaths.Equals(scoreName))
		{
			CheckDefeat(gmPl.player);
		}
	}
		
	protected void CheckVictory (FPlayer player)
	{
		FGameModePlayer gmPl = GetGMPlayer(player);
		if(gmPl != null)
		{
			FGameModeStat stat = gmPl.GetScore(kScoreNameKills);
			if(stat != null
			   && stat.value >= killsToWin)
			{
				GameModeCompletedBy(player);
			}
		}
	}
	
	protected void CheckDefeat (FPlayer player)
	{
		FGameModePlayer gmPl = GetGMPlayer(player);
		if(gmPl != null)
		{
			FGameModeStat stat = gmPl.GetScore(kScoreNameDeaths);
			if(stat != null
			   && stat.value >= deathsToLoose)
			{
				GameModeFailedBy(player);
			}
		}
	}
	
	//have to redefine this disable the game mode music for this gamemode
	public override void GameModeMusicStart ()
	{
		// Music only plays with more than one player in the match.
		if(players.Count > 1){
			base.GameModeMusicStart ();
		}
	}
}
