/*
 * Fills a results panel for one game-mode player. UpdateDisplay stores the player and builds five
 * new label/value records: best lap, total time, rank, max speed and average speed. It hands each
 * record to its display line. A missing score entry falls back to a placeholder time string, and
 * missing vehicle stats fall back to a dash placeholder, so every line gets a value.
 */
using UnityEngine;

public class FGUISinglePlayerInfo : MonoBehaviour
{
	public	FGameModePlayer		gmPlayer;
	public	dfLabel						playerNameDisp;
	public	FGUISimpleDataDisplayLine	playerBestLapDisp;
	public	FGUISimpleDataDisplayLine	playerTotalTimeDisp;
	public	FGUISimpleDataDisplayLine	playerMaxSpeedDisp;
	public	FGUISimpleDataDisplayLine	playerAverageSpeedDisp;
	public	FGUISimpleDataDisplayLine	playerRankDisp;
	
	public FSingleDataInfo	bestLap;
	public FSingleDataInfo	totalTime;
	public FSingleDataInfo	maxSpeed;
	public FSingleDataInfo	avgSpeed;
	public FSingleDataInfo	rank;
	
	public void UpdateDisplay(FGameModePlayer gmp)
	{
		Debug.Log("FGUISinglePlayerInfo UpdateDisp()",this);
		gmPlayer		= gmp;
		
		playerNameDisp.Text = gmPlayer.player.PlayerName;
		
		FGameModeStat s = gmPlayer.GetScore("Best Lap");
		
		// The records are rebuilt on each call, so values from an earlier player never carry over.
		// The best-lap and total-time lookups use the same strings as the record titles.
		bestLap 		= new FSingleDataInfo("Best Lap",string.Empty,0);
		totalTime 		= new FSingleDataInfo("Total Time",string.Empty,0);
		rank 			= new FSingleDataInfo("Final Rank",string.Empty,0);
		maxSpeed 		= new FSingleDataInfo("Max Speed",string.Empty,0);
		avgSpeed 		= new FSingleDataInfo("Avg Speed",string.Empty,0);
		
		if(s!=null)
		{
			bestLap.data		= s.GetFormatted();
		}
		else
		{
			bestLap.data		= "--:--:---";	
		}
		
		s = gmPlayer.GetScore("Total Time");
		
		if(s!=null)
		{
			totalTime.data		= s.GetFormatted();
		}
		else
		{
			totalTime.data		= "--:--:---";	
		}
		
		rank.data			= string.Empty + gmPlayer.rank;
		
		
		
		if(gmPlayer.vehicleStats!=null)
		{
			// Speeds are converted to the user's chosen unit and rounded with FTools.RoundFloat at
			// 1. The suffix added in the switch below must name that same unit, and a unit the
			// switch does not list gets no suffix.
			maxSpeed.data 	= string.Empty + FTools.RoundFloat(FUnitConverter.ConvertSpeedToUser(gmPlayer.vehicleStats.maxSpeed),1);
			avgSpeed.data 	= string.Empty + FTools.RoundFloat(FUnitConverter.ConvertSpeedToUser(gmPlayer.vehicleStats.averageSpeed),1);
			
			switch(MainController.wantedSpeedUnit)
			{
			case SpeedUnits.kph:
				maxSpeed.data += " KPH";
				avgSpeed.data += " KPH";
				break;
			case SpeedUnits.mph:
				maxSpeed.data += " MPH";
				avgSpeed.data += " MPH";
				break;
			case SpeedUnits.knots:
				maxSpeed.data += " KN";
				avgSpeed.data += " KN";
				break;
			case SpeedUnits.ms:
				maxSpeed.data += " MS";
				avgSpeed.data += " MS";
				break;
			}
		}
		else
		{
			maxSpeed.data 	= " -- ";
			avgSpeed.data 	= " -- ";
			
		}
		
		
		playerBestLapDisp.Setup(bestLap,-1);
		playerTotalTimeDisp.Setup(totalTime,-1);
		playerMaxSpeedDisp.Setup(maxSpeed,-1);
		playerAverageSpeedDisp.Setup(avgSpeed,-1);
		playerRankDisp.Setup(rank,-1);
		
	}
}
