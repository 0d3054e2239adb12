/*
 * Shows a three-line ranking around one player at a checkpoint: the player at rank minus one, the
 * player itself highlighted, and the player at rank plus one. Each neighbour gets a time gap
 * measured at the same checkpoint on the given player's current lap.
 */
using UnityEngine;

public class FGUIRaceLiveRanking : MonoBehaviour
{
		public FGUIRaceLiveRanking_line[] lines;
		public dfControl dfCnt;
		
		
		public void Awake()
		{
				if(dfCnt == null)
				{
						dfCnt = gameObject.GetComponent<dfControl>();
				}
				
		}
		
		public void TogglePanel(bool st)
		{
				if(dfCnt != null)
				{
						dfCnt.IsVisible = st;
				}
				else
				{
						gameObject.SetActive(st);
				}
		}
		
		
		public void ResetDisplay()
		{
				lines[0].UpdateDisplay(null, string.Empty,false);
				lines[1].UpdateDisplay(null, string.Empty,false);
				lines[2].UpdateDisplay(null, string.Empty,false);
				
		}
		
		public void DisplayGap(FGameMode gameMode, FGameModePlayer tmpPl, int ckpId)
		{
				FGameModePlayer back = null;
				FGameModePlayer front = null;
				
				if(tmpPl.rank > 0)
				{
						back = gameMode.GetPlayerAtRank(tmpPl.rank-1);
						
				}
				// For rank r, the rank+1 neighbour is requested while r is at most
				// players.Count-1; a missing neighbour or checkpoint shows --.
				if(tmpPl.rank <= gameMode.players.Count-1)
				{
						front = gameMode.GetPlayerAtRank(tmpPl.rank+1);
						
				}
				float gap = 0;
				FGameModePlayerCheckpointInfo cp1 = null;
				FGameModePlayerCheckpointInfo cp2 = null;
				
				if(back != null)
				{
						cp1 = back.GetCheckpointInfo(ckpId,tmpPl.actualLap);
						cp2 = tmpPl.GetCheckpointInfo(ckpId,tmpPl.actualLap);
						
						
						if(cp1 != null && cp2 != null)
						{
									gap =  cp1.totalTime -  cp2.totalTime;
									lines[0].UpdateDisplay(back,string.Empty + FTools.RoundFloat(gap,2),false);
						}
						else
						{
									lines[0].UpdateDisplay(back,"--",false);
						}
						
				}
				else
				{
						lines[0].UpdateDisplay(back,"--",false);
				}
				lines[1].UpdateDisplay(tmpPl," GAP",true);
				cp1 = null;
				cp2 = null;
				if(front != null)
				{
						cp1 = tmpPl.GetCheckpointInfo(ckpId,tmpPl.actualLap);
						cp2 = front.GetCheckpointInfo(ckpId,tmpPl.actualLap);
						
						
						if(cp1 != null && cp2 != null)
						{
									gap =  cp1.totalTime -  cp2.totalTime;
									// Example: player 60.00 s and rank+1 neighbour 61.30 s give
									// -1.3, shown as +1.3 because the absolute value is taken.
									lines[2].UpdateDisplay(front,"+" +  Mathf.Abs(FTools.RoundFloat(gap,2)),false);
						}
						else
						{
									lines[2].UpdateDisplay(front,"--",false);
						}
				}
				else
				{
						lines[2].UpdateDisplay(front,"--",false);
				}
		}
		
}
