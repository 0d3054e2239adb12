/*
 * Base for main menu panels that point the menu camera at a target when shown and offer a
 * toggleable camera zoom. ShowPanel does nothing while the panel is already active. Otherwise it
 * sets the camera through HandleMenuCamera, registers the panel as the menu controller's actual
 * panel and calls the base. SetCameraZoom toggles zoom on currentCameraPosition, hides the listed
 * panels and swaps the zoom in and zoom out buttons.
 */
using UnityEngine;

public class FGUIMenuPanelBase : FGUIBasePanel 
{
	public bool setMenuCamera;
	public FMenuCameraTargetInfo menuCameraPosition;
	protected FMenuCameraTargetInfo currentCameraPosition;

	public FMenuCameraTargetInfo oculusMenuCameraPosition;

	/// <summary>
	/// -1 means no zoom is active.
	/// </summary>
	protected int actualZoomId = -1;

	public FGameGUIControllerMenu menuController;

	public FGUIBasePanel[] onZoomHidePanels;
	public dfControl[] zoomInbuttons;
	public dfControl[] zoomOutButtons;

	//camera zoom
	public virtual void SetCameraZoom (float idf)
	{
		// Zoom changes are ignored while the panel is not active.
		if(!actualStatus)
		{ return; }

		// Rounds the UI value, so 2.4 becomes 2. Choosing the active id again turns zoom off.
		int id = Mathf.RoundToInt(idf);

		//toggle off
		if(id == actualZoomId)
		{ 
			actualZoomId = -1;
			// currentCameraPosition must already be set by HandleMenuCamera or
			// SetMenuCameraPosition.
			currentCameraPosition.DisableZoom();
			ToggleZoomPanels(true);
		}
		else
		{
			actualZoomId = id;

			currentCameraPosition.ActivateZoom(id);
			ToggleZoomPanels(false);
		}
	}

	public void DisableCameraZoom()
	{
		actualZoomId = -1;
		currentCameraPosition.DisableZoom();
		ToggleZoomPanels(true);
	}

	public void ToggleZoomPanels(bool st)
	{
		// The zoom buttons are updated only when there are panels to hide.
		if(onZoomHidePanels != null && onZoomHidePanels.Length > 0)
		{
			HandleZoomButtons(st);
			
			for(int i = 0; i < onZoomHidePanels.Length; i++)
			{
				if(st)
				{
					onZoomHidePanels[i].ShowPanel();
				}
				else
				{
					onZoomHidePanels[i].HidePanel();
				}
			}
		}
	}

	/// <summary>
	/// True shows the zoom in buttons and hides the zoom out buttons. False does the reverse.
	/// </summary>
	public void HandleZoomButtons(bool st)
	{
		int i;

		if(st)
		{
			if(zoomInbuttons != null)
			{
				for(i = 0; i < zoomInbuttons.Length; i++)
				{
					zoomInbuttons[i].IsVisible = true;
				}
			}
			
			if(zoomOutButtons != null)
			{
				for(i = 0; i < zoomOutButtons.Length; i++)
				{
					zoomOutButtons[i].IsVisible = false;
				}
			}
		}
		else
		{
			if(zoomInbuttons != null)
			{
				for(i = 0; i < zoomInbuttons.Length; i++)
				{
					zoomInbuttons[i].IsVisible = false;
				}
			}
			
			if(zoomOutButtons != null)
			{
				for(i = 0; i < zoomOutButtons.Length; i++)
				{
					zoomOutButtons[i].IsVisible = true;
				}
			}
		}
	}

	public override void ShowPanel() 
	{
		if(actualStatus)
		{ return; }

		HandleMenuCamera();

		if(menuController != null)
		{ menuController.actualPanel = this; }

		base.ShowPanel();
	}

	public virtual void HandleMenuCamera()
	{
		// Moves the camera only when the panel asks for it and a menu camera exists.
		if(setMenuCamera && MainController.mainMenuCamera != null)
		{
			currentCameraPosition = menuCameraPosition;

			SetMenuCameraPosition(currentCameraPosition, true);

		}
	}

	public virtual void SetMenuCameraPosition(FMenuCameraTargetInfo cp, bool refresh = true)
	{
		currentCameraPosition = cp;

		MainController.mainMenuCamera.SetTarget(currentCameraPosition);
	}
}
