/*
 * Shows the vehicle settings panel. It embeds the shared vehicle selection panel taken from
 * persistantGUI as its only sub panel. Each ShowPanel runs Setup, which reparents that panel,
 * sizes it to fill this panel, enables it, and enables or grays vehicleSetup according to
 * MainController.scenarioSettings. The visibility handler, subscribed in Awake and removed in
 * OnDestroy, activates the sub panels when this panel is shown and deactivates them when it is
 * hidden.
 */
using UnityEngine;

public class FGUISettings_Vehicle : FGUIBasePanel 
{
	public FGUIGeneralSubPanel vehicleSetup;

	FGUIGeneralSubPanel vehicleSelect;

	GameObject vehicleSelectGO;
	dfControl dfVehicleSelect;

	public Vector3 vehicleSelectPanelPosition = Vector2.zero;

	public override void ShowPanel() 
	{
		base.ShowPanel();

		Setup();
	}

	public override void Awake()
	{
		base.Awake();

		if (dfControl != null)
		{
			dfControl.IsVisibleChanged += CVisible;
		}
	}

	public void OnDestroy()
	{
		if (dfControl != null)
		{
			dfControl.IsVisibleChanged -= CVisible;
		}
	}

	private void CVisible(dfControl cnt, bool st)
	{
		if (!st) 
		{ 
			DeActivateSubPanels();  
		}  else  { 
			ActivateSubPanels();         
		}
	}

	public void Setup()
	{
		if (vehicleSelectGO == null)
		{
			vehicleSelectGO = MainController.persistantGUI.GetVehicleSelectPanel();
		}
		
		if (vehicleSelectGO != null)
		{
			vehicleSelect = vehicleSelectGO.GetComponent<FGUIGeneralSubPanel>();
			if (dfVehicleSelect == null)
			{
				dfVehicleSelect = vehicleSelectGO.GetComponent<dfControl>();
			}
			
			// Any sub panels set elsewhere are replaced, so the base class's list holds only
			// vehicleSelect.
			subPanels = new FGUIGeneralSubPanel[1];
			subPanels[0] = vehicleSelect;
			
			vehicleSelectGO.transform.parent = transform;
			vehicleSelect.ShowPanelRaw(Vector2.zero, new Vector2(dfControl.Size.x, dfControl.Size.y));
		}
		else
		{
			Debug.LogError("MainController.persistantGUI.GetVehicleSelectPanel return NULL");
		}

		// vehicleSelect may still hold the panel from an earlier Setup even when this lookup
		// failed.
		if (vehicleSelect != null)
		{
			vehicleSelect.disabled = false;
			vehicleSelect.DeGrayOut();
		}
		
		if (vehicleSetup != null)
		{
			if (MainController.scenarioSettings.allowVehicleSetup) 
			{
				vehicleSetup.disabled = false;
				vehicleSetup.DeGrayOut();
			}
			else
			{
				vehicleSetup.disabled = true;
				vehicleSetup.GrayOut();
			}
		}
	}
}
