/*
 * Lets the local player step through the vehicle homes available to them and respawn at the chosen
 * one. CUpdate reloads the list, hides the panel when the list is empty, shows the arrows only for
 * two or more homes, and points the selection at the player's current home. NextInList and
 * PreviousInList cycle selectedHomeId with wraparound. GoToActualHome records the home on the
 * game-mode player and spawns there, then calls CUpdate again so the moved-to home becomes the new
 * reference.
 */
using UnityEngine;

public class FGUIStartLocationPanel : FGUIGeneralSubPanel 
{
	public	System.Collections.Generic.List<FVehicleHome>		homes;
	public	FVehicleHome	actualHome;
	public	FVehicleHome	actualPlayerHome;
	public	dfLabel		actualHomeNameDisplay;
	public	dfControl		nextButton;
	public	dfControl		prevButton;
	public	dfButton		goButton;
	
	public	int			selectedHomeId;
	
	public override void ShowSubPanel()
	{
		CUpdate();
		base.ShowSubPanel();
	}
	
	public override void CUpdate()
	{
		base.CUpdate();
		
		homes = GameController.vehicleHomesController.GetAvailableForLocalPlayer();
		
		if(homes == null || homes.Count == 0)
		{
			HideSubPanel();	
		}
		
		
		// A null list fails this test and reaches the else branch, which leaves both arrows
		// visible.
		if(homes != null && homes.Count < 2)
		{
			nextButton.IsVisible	= false;
			prevButton.IsVisible	= false;	
		}
		else
		{
			nextButton.IsVisible = true;
			prevButton.IsVisible = true;
		}
		
		if(GameController.actualPlayerHome != null)
		{
			actualPlayerHome	= GameController.actualPlayerHome;
			actualHome			= GameController.actualPlayerHome;
			
			// If the player's home is not in the list, selectedHomeId keeps its previous value.
			for(int i=0;homes != null && i<homes.Count;i++)
			{
				if(homes[i] == actualHome)
					selectedHomeId = i;
			}
			
		}
		
		UpdateGUI();
	}
	
	public void NextInList()
	{
		
		selectedHomeId++;
		
		// Wraps past the end: with 3 homes, index 2 steps to 0.
		if(selectedHomeId >= homes.Count)
			selectedHomeId = 0;
		
		actualHome = homes[selectedHomeId];
		
		UpdateGUI();
	}
	public void PreviousInList()
	{
		selectedHomeId--;
		
		if(selectedHomeId < 0)
			selectedHomeId = homes.Count-1;
		
		actualHome = homes[selectedHomeId];
		
		UpdateGUI();
	}
	public void	 UpdateGUI()
	{
		if(actualHome != null)
		{
			actualHomeNameDisplay.Text = actualHome.name;
		}
		
		
		// The go button is hidden when the shown home is the one the player already starts from.
		if(actualHome == actualPlayerHome)
		{
			goButton.IsVisible		= false;
		}
		else
		{
			goButton.IsVisible		= true;
		}
	}
	
	public virtual void GoToActualHome()
	{
		if(actualHome == null)
		{
			Debug.Log("FGUIStartLocationPanel GoHome... ERROR actualHome is null");	
			return;
		}
		
		//SET HOME
		if(GameController.localPlayer != null && GameController.localPlayer.actualVehicle!=null)
		{
			FGameModePlayer	gmPlayer	= GameController.gameMode.GetGMPlayer(GameController.localPlayer);
			// The start position is stored on the game-mode player before SpawnPlayer runs below.
			gmPlayer.startPosition		= actualHome;
			gmPlayer.startPositionName	= actualHome.name; 
			
			GameController.OnVehicleAtBase(actualHome,GameController.localPlayer.actualVehicle);
			GameController.gameMode.SpawnPlayer(GameController.localPlayer, false);
		}
		
		CUpdate();
		
	}
}
