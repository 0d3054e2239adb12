/*
 * Shows livery browsing controls for the vehicle held by a vehicle-select panel. The panel opens
 * only if that vehicle lists at least one livery, and the next and previous buttons appear only
 * when it lists more than one. NextLivery and PrevLivery step selectedIndex with wraparound, while
 * SelectLivery sets it and shows that livery's name.
 */
using UnityEngine;

public class FGUILiverySelectPanel : FGUIBasePanel 
{
	public dfLabel liveryNameLabel;

	public dfControl nextLiveryButton;
	public dfControl prevLiveryButton;

	public string[] liveries;

	public FGUIMenuVehicleSelectPanel gmPanel;
	private int selectedIndex;
	
	public override void ShowPanel()
	{
		if(gmPanel!=null && gmPanel.actualVehicleInfo!= null && gmPanel.actualVehicleInfo.availableLiveries!=null && gmPanel.actualVehicleInfo.availableLiveries.Length>0)
		{
			base.ShowPanel();
			// Both buttons are hidden first and shown again only for two or more liveries, so a
			// vehicle with a single livery gets no browsing controls.
			nextLiveryButton.IsVisible = false;
			prevLiveryButton.IsVisible = false;
			if(gmPanel!=null && gmPanel.actualVehicleInfo!= null && gmPanel.actualVehicleInfo.availableLiveries!=null && gmPanel.actualVehicleInfo.availableLiveries.Length>0)
			{
				if(gmPanel.actualVehicleInfo.availableLiveries.Length > 1)
				{
					nextLiveryButton.IsVisible = true;
					prevLiveryButton.IsVisible = true;
				}
			}
			else
			{
				liveryNameLabel.Text = "No liveries available";
			}
		
		}
	}
	
public void NextLivery()
	{
		selectedIndex++;
		if( selectedIndex > gmPanel.actualVehicleInfo.availableLiveries.Length)
		{
			selectedIndex = 0;
		}
	}
	
	
	public void PrevLivery()
	{
		selectedIndex--;
		if( selectedIndex < 0)
		{
			selectedIndex = gmPanel.actualVehicleInfo.availableLiveries.Length;
		}	
		
	}
	
	
	public void SelectLivery(int id)
	{
		selectedIndex = id;
		liveryNameLabel.Text = gmPanel.actualVehicleInfo.availableLiveries[id];
	}

}
