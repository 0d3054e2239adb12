/*
 * Fills one row of the live ranking with a player's rank, name and gap, or with placeholders when
 * no player is given, and colours the row green when highlighted and white otherwise.
 */
using UnityEngine;

public class FGUIRaceLiveRanking_line : MonoBehaviour
{
		public dfLabel rank;
		public dfLabel playerName;
		
		public dfLabel gap;
		public FGameModePlayer player;
		public bool highlighted;
		
		public void UpdateDisplay(FGameModePlayer pl,string gp, bool hl)
		{
				player = pl;
				
				
				if(player == null)
				{
						rank.Text = "- - ";
						playerName.Text = " --------- ";
						
						// Without a player, a passed-in gap text such as -- is still shown; only
						// an empty text falls back to dashes, and the row is never highlighted.
						if(string.IsNullOrEmpty(gp))
						{
								gap.Text = " ---- ";
						}
						else
						{
								gap.Text = gp;
						}
						SetHighlight(false);
				}
				else
				{
						rank.Text = string.Empty + player.rank + " - ";
						playerName.Text = player.player.PlayerName;
						gap.Text = string.Empty + gp;
						SetHighlight(hl);
				}
				
				
		}
		
		public void SetHighlight(bool st)
		{
				highlighted = st;
				
				if(highlighted)
				{
						rank.Color = Color.green;
						playerName.Color = Color.green;
						gap.Color = Color.green;
				}
				else
				{
						rank.Color = Color.white;
						playerName.Color = Color.white;
						gap.Color = Color.white;
				}
		}
		
}
