/*
 * Base sub-panel for browsing a list of game items and acting on the selected one. UpdateMainItems
 * takes the list and shows the arrows only for more than one item. It runs the
 * HandlePlayerOriginalSelection hook, then calls SelectedID, which picks actualItem and sets the
 * select button to hidden, "Locked", "Load" or "BUY". LoadSelection acts on that state. A locked
 * item opens a message window. An unpurchased item starts a store purchase, and its success
 * callback reselects the item. An available item calls the ProcessSelection hook unless
 * dontProcessSelection is set. While the window or purchase is open, the 3D GUI camera may be
 * turned off, and its earlier state is restored afterwards.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class FGUISubPanelSelectableData : FGUIGeneralSubPanel 
{
	public	List<FGameItemBase>	mainItems;
	public	int					selectedMainItemId;
	public	FGameItemBase		actualItem;
	public	FGameItemBase		actualPlayerMainItem;
	
	public	bool				dontProcessSelection;
	public	dfButton			selectButton;
	public	dfControl			nextArrow;
	public	dfControl			prevArrow;
	
	public	GameObject			actualMainItemDisplay;
	
		
	public	dfDropdown			mainDropdown;
	public	dfLabel				actualMainItemNameDisplay;
	public	dfLabel				actualMainItemDescriptionDisplay;
	
	public	bool				hideItemOnSelectionProcess;
	
	protected	int				playerItemId;	
	
	protected	string[]		dropDownItems;
	
	
	/// <summary>
	/// Keeps the dropdown handlers from being added twice, or removed when none were added.
	/// </summary>
	private	bool eventsRegistered = false;
	
	void RegisterEvents()
	{
		if(eventsRegistered)
			return;
		
		mainDropdown.SelectedIndexChanged += new PropertyChangedEventHandler<int>(DropDownSelectionChange);
		mainDropdown.DropdownOpen += new dfDropdown.PopupEventHandler(DropdownOpen);
		mainDropdown.DropdownClose += new dfDropdown.PopupEventHandler(DropdownClose);
		eventsRegistered = true;
	}
	
	void DeRegisterEvents()
	{
		if(!eventsRegistered)
			return;
		
		// Removing with a newly built delegate works because delegate equality compares the target
		// and the method.
		mainDropdown.SelectedIndexChanged -= new PropertyChangedEventHandler<int>(DropDownSelectionChange);
		mainDropdown.DropdownOpen -= new dfDropdown.PopupEventHandler(DropdownOpen);
		mainDropdown.DropdownClose -= new dfDropdown.PopupEventHandler(DropdownClose);

		eventsRegistered = false;
	}
	
	public override void Awake()
	{
		base.Awake();
		actualItem	= null;
		
		RegisterEvents();
	}
	
	public virtual void OnDestroy()
	{
		DeRegisterEvents();
	}
	
	public override void ShowSubPanel()
	{
		base.ShowSubPanel();
	}
	
	public override void HideSubPanel()
	{
		base.HideSubPanel();
		
		ClearDisplay();
		
	}
	
	public virtual void UpdateDropDown(string[] itms)
	{
		if(mainDropdown != null && itms!=null)
		{
			mainDropdown.Items = itms;
		}
	}
	
	public virtual void ClearDisplay()
	{
		if(actualMainItemNameDisplay != null)actualMainItemNameDisplay.Text = " NONE ";
		if(actualMainItemDescriptionDisplay != null)actualMainItemDescriptionDisplay.Text = " NONE ";
		
		// The field is not cleared, so later calls test the same reference again.
		if(actualMainItemDisplay!=null) Destroy(actualMainItemDisplay);
	}
	
	public virtual void UpdateMainItems(List<FGameItemBase> itms)
	{
		mainItems = itms;
		
		bool s = mainItems.Count > 1;
		
		nextArrow.IsVisible = s;
		prevArrow.IsVisible = s;
		
		HandlePlayerOriginalSelection();
		
		ClearDisplay();
		
		// The previous selectedMainItemId is reused on the new list. SelectedID clamps a negative
		// index to 0 and handles an index past the end through SelectedCustomItem.
		SelectedID(selectedMainItemId);
	}
	
	public virtual void HandlePlayerOriginalSelection()
	{
		
	}
	
	public virtual void NextItem()
	{
		selectedMainItemId++;
		
		// Wraps around: with 4 items, index 3 steps to 0, and PreviousItem from 0 goes to 3.
		if(selectedMainItemId >= mainItems.Count)
			selectedMainItemId = 0;
		
		SelectedID(selectedMainItemId);
	}
	public virtual void PreviousItem()
	{
		selectedMainItemId--;
		
		if(selectedMainItemId < 0)
			selectedMainItemId = mainItems.Count-1;
		
		SelectedID(selectedMainItemId);
	}
	
	
	public virtual void SelectedID(int id)
	{		
		ClearDisplay();
		
		selectedMainItemId = id;
		
		// An id at or beyond Count, such as 5 with 3 items, takes the SelectedCustomItem fallback
		// while selectedMainItemId stays 5.
		if(selectedMainItemId<0)selectedMainItemId=0;
		if((mainItems.Count > selectedMainItemId) && (selectedMainItemId >= 0))
		{
			actualItem		= mainItems[selectedMainItemId];
		}
		else
		{
			actualItem		= SelectedCustomItem();
		}
		
		// The lock is checked before the purchase, so a locked item shows "Locked" even if it is
		// unpurchased. "Load" means the item is both unlocked and purchased.
		if(actualItem == actualPlayerMainItem)
		{
			selectButton.IsVisible		= false;	
		}
		else
		{
			selectButton.IsVisible		= true;
			
			if(actualItem == null)
			{
				Debug.LogError("FGUISubPanelSelectableData - actualItem is NULL!");	
			}
			else if(!actualItem.gameLock.IsAvailable())
			{
				FGUIButton.SetText(selectButton,"Locked");
			}
			else if(actualItem.inApp.IsAvailable())
			{
				if(dontProcessSelection)
					selectButton.IsVisible		= false;
						
				FGUIButton.SetText(selectButton,"Load");	
			}
			else
			{
				FGUIButton.SetText(selectButton,"BUY");	
			}
		}
		
		UpdateGUI();
	}
	
	/// <summary>
	/// Subclasses can override this to supply an item for an out-of-range id. The base returns the
	/// first item, or null for an empty list.
	/// </summary>
	public virtual FGameItemBase SelectedCustomItem()
	{
		if(mainItems!=null && mainItems.Count>0)
		{
			return (mainItems[0]);	
		}
		
		return null;
	}
	
	public virtual void UpdateGUI()
	{
		if(actualItem == null)
		{
			Debug.LogError("ActualITEM == NULL!!! ERROR");
			return;
		}
		
		if(actualMainItemNameDisplay != null)actualMainItemNameDisplay.Text = actualItem.name;
		if(actualMainItemDescriptionDisplay != null)actualMainItemDescriptionDisplay.Text = actualItem.description;
	}
		
	public virtual void LoadSelection()
	{
		
		if(actualItem == null)
		{
			Debug.LogError("LoadSelection error");
			return;
		}
		else if(!actualItem.gameLock.IsAvailable())
		{
			string msg;
			
			// The lock's own description is used when present, otherwise a generic message.
			if(!string.IsNullOrEmpty(actualItem.gameLock.description)) msg = actualItem.gameLock.description;
			else msg = "This item needs to be unlocked in-game";
			
			// The camera is turned off before the window opens, and ItemLockedDelegate turns it
			// back on when the window is answered.
			DisableActualSelectableItem();
			
			MainController.persistantGUI.ShowAcceptWindow( new FGUIWindowDelegate(ItemLockedDelegate),
														"Item Locked", 
														msg,
														true,
														null);
		}
		else if(!actualItem.inApp.IsAvailable())
		{
			DisableActualSelectableItem();
			
			// Success reselects the item so the button text refreshes, then restores the camera.
			// Failure restores the camera. The window result restores it for any value other than
			// 1.
			FInAppStore.instance.PurchaseItemCompleteCallback(actualItem.inApp,new System.Action(InAppSuccess_s),new System.Action(InAppFail),new System.Action<int>(InAppWindowresult));
		}
		else if(!dontProcessSelection)
		{
			ProcessSelection();	
		}
	}
	
	public virtual void ProcessSelection()
	{
		
	}
	
	
	#region GUI Delegates
	private void ItemLockedDelegate(int vl)
	{
		EnableActualSelectableItem();
	}
	
	public void InAppFail()
	{
		EnableActualSelectableItem();
	}
	
	public void InAppWindowresult(int vl)
	{
		if(vl != 1)
			EnableActualSelectableItem();
	}
	public void InAppSuccess_s()
	{
		SelectedID(selectedMainItemId);
		EnableActualSelectableItem();
	}
	
	public void InAppSuccess(int vl)
	{
		SelectedID(selectedMainItemId);
	}
	#endregion
	
	/// <summary>
	/// Holds the camera's enabled state from before the last disable, so EnableActualSelectableItem
	/// restores that state rather than forcing it on.
	/// </summary>
	bool gui3DCamera_enabled = true;
	
	void DisableActualSelectableItem()
	{
		Debug.LogWarning("::::::: DisableActualSelectableItem ["+hideItemOnSelectionProcess+"] ::::::");
		if(hideItemOnSelectionProcess)
		{
			gui3DCamera_enabled = MainController.persistantGUI.gui3DCamera.enabled;
			MainController.persistantGUI.gui3DCamera.enabled = false;
		}
	}
	void EnableActualSelectableItem()
	{
		
		Debug.LogWarning("::::::: EnableActualSelectableItem ["+hideItemOnSelectionProcess+"]::::::");
		if(hideItemOnSelectionProcess)
		{
			if(gui3DCamera_enabled == false)
				Debug.LogWarning("::::::: EnableActualSelectableItem BUT gui3DCamera_enabled is FALSE ::::::");
			
			MainController.persistantGUI.gui3DCamera.enabled = gui3DCamera_enabled;
		}
	}
	
	//Dropdown Events
	public virtual void DropDownSelectionChange(dfControl cnt, int id)
	{
		
	}
	
	public dfSprite dropdownSprite;
	/// <summary>
	/// This flag keeps the arrow sprite's rotation balanced: an open turns it 180 degrees only when
	/// the dropdown was closed, and only a matching close turns it back.
	/// </summary>
	bool dropdownIsOpen	= false;
	
	private void DropdownOpen( dfDropdown dropdown, dfListbox popup, ref bool overridden )
	{
		if( dropdownIsOpen )
			return;
		dropdownIsOpen = true;
		
		if( dropdownSprite )
			dropdownSprite.gameObject.transform.Rotate( Vector3.forward, 180 );
	}
	private void DropdownClose( dfDropdown dropdown, dfListbox popup, ref bool overridden )
	{
		if( !dropdownIsOpen )
			return;
		dropdownIsOpen = false;
		
		if( dropdownSprite )
			dropdownSprite.gameObject.transform.Rotate( Vector3.forward, -180 );
	}
}
