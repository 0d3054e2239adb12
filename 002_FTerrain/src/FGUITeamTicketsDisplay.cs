/*
 * Shows per-team ticket counts. Setup shows only the first nTeams team roots. UpdateDisplay writes
 * each value to its label and lights the green LED only for the local player's team.
 */
using UnityEngine;

public class FGUITeamTicketsDisplay : MonoBehaviour 
{
	public	dfControl[]			teamGUIRoots;
	public	dfControl[]			flagIcons;
	public	dfControl[]			greenLeds; //the led that says wich is our team
	public	dfLabel[]			teamTickets_disp;
	
	public	void Setup(int nTeams)
	{
		for(int i=0;i<teamGUIRoots.Length;i++)
		{
			teamGUIRoots[i].IsVisible = (i<nTeams);
		}
	}
	
	public	void UpdateDisplay(int[] vls)
	{
		// The loop follows vls, so greenLeds and teamTickets_disp need at least vls.Length
		// entries.
		for(int i=0;i<vls.Length;i++)
		{
			if(GameController.localPlayer != null)
			{
				if(GameController.localPlayer.teamId == i && greenLeds[i].IsVisible == false) greenLeds[i].IsVisible = true;
				else if(GameController.localPlayer.teamId != i && greenLeds[i].IsVisible) greenLeds[i].IsVisible = false;
			}
			
			teamTickets_disp[i].Text = string.Empty +vls[i];
		}
	}
}
