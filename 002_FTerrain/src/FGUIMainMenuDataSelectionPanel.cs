using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Base of the main-menu panels that pick one item of a kind (scenario, game mode level, vehicle):
/// on show it gets the list, restores the saved choice and displays it; Next stores the choice in
/// FGameData and moves on, unless the item is locked or not purchased.
/// </summary>
public class FGUIMainMenuDataSelectionPanel : FGUIMenuPanelBase
{
	public FGameDataType type;

	public List<FGameItemBase> itemList;
	public int selectedId;
	public FGameItemBase actualItem;
	public FGameItemBase prevItem;

	public dfLabel itemNameDisp;
	public dfLabel itemDescription;

	public FGUIMenuSubPanelInfo[] itemSubPanels;

	public dfSprite dropdownSprite;
	bool dropdownIsOpen;

	public virtual void OnDestroy()
	{
	}

	/// <summary>
	/// The list is read and the saved choice restored before the panel and camera show.
	/// </summary>
	public override void ShowPanel()
	{
		if(actualStatus) return;

		GetData();
		LoadSavedItemId();
		SelectedID(selectedId);

		base.ShowPanel();
	}

	//data------------------------------------------------------------
	public virtual void GetData()
	{
		itemList = MainController.gameData.GetDataForType(type);

		HandleData();
	}

	/// <summary>
	/// Keeps selectedId inside the list; an empty list gives -1. A panel about to show starts from
	/// its saved item, so the first item a subclass displays while showing is that one.
	/// </summary>
	public virtual void HandleData()
	{
		if(itemList == null) itemList = new List<FGameItemBase>();

		if(itemList.Count == 0)
		{
			selectedId = -1;
		}
		else if(selectedId < 0 || selectedId >= itemList.Count)
		{
			selectedId = 0;
		}

		if(!actualStatus) SelectSavedItem();
	}

	public virtual void LoadSavedItemId()
	{
		SelectSavedItem();
	}

	/// <summary>
	/// Selects the item shown on the rcp panel of this type that opened this one, else the item
	/// FGameData already holds for this type, when it is in the list.
	/// </summary>
	void SelectSavedItem()
	{
		FGameGUI_Menu_ItemSelect_rcp from = prevPanel as FGameGUI_Menu_ItemSelect_rcp;
		FGameItemBase current = from != null && from.type == type && from.actualItem != null ? from.actualItem : FGameData.GetActualItem(type);

		if(current != null && itemList != null)
		{
			int id = FindId(itemList, current.name);
			if(id >= 0) selectedId = id;
		}
	}

	public int FindId(List<FGameItemBase> list, string itemName)
	{
		if(list != null)
		{
			for(int i = 0; i < list.Count; i++)
			{
				if(list[i] != null && list[i].name == itemName) return i;
			}
		}
		return -1;
	}

	//selection-------------------------------------------------------
	/// <summary>
	/// A negative id or an empty list shows the no-item display; an id past the end selects the
	/// first item.
	/// </summary>
	public virtual void SelectedID(int id)
	{
		if(itemList == null || itemList.Count == 0 || id < 0)
		{
			selectedId = -1;
			actualItem = null;
			HandleNoItemDisplay();
			return;
		}

		if(id >= itemList.Count) id = 0;

		selectedId = id;
		actualItem = itemList[id];

		DisplayItem(actualItem);
	}

	public virtual void NextItem()
	{
		if(itemList == null || itemList.Count == 0) return;

		SelectedID(selectedId + 1 >= itemList.Count ? 0 : selectedId + 1);
	}

	public virtual void PrevItem()
	{
		if(itemList == null || itemList.Count == 0) return;

		SelectedID(selectedId - 1 < 0 ? itemList.Count - 1 : selectedId - 1);
	}

	public virtual void DisplayItem(FGameItemBase item)
	{
		if(itemNameDisp != null) itemNameDisp.Text = item.name;
		if(itemDescription != null) itemDescription.Text = item.description;
	}

	public virtual void HandleNoItemDisplay()
	{
		if(itemNameDisp != null) itemNameDisp.Text = string.Empty;
		if(itemDescription != null) itemDescription.Text = string.Empty;
	}

	//output----------------------------------------------------------
	/// <summary>
	/// Stores the item and saves it as the menu panels save a choice ("p_" and the kind), so it
	/// comes back at the next start; a scenario's photos go on the boards.
	/// </summary>
	public virtual void SetDataItem()
	{
		MainController.gameData.SetItem(type, actualItem);
		FPlayerPrefs.SetString("p_" + type.ToString(), actualItem.name, true);

		FGameGUIControllerMenu_rcp rcpMenu = menuController as FGameGUIControllerMenu_rcp;
		if(type == FGameDataType.Scenario && rcpMenu != null)
			rcpMenu.StartCoroutine(rcpMenu.ProcessScenarioDefaultPhotos());
	}

	/// <summary>
	/// Called once the choice is accepted, before the next panel shows.
	/// </summary>
	public virtual void NextOk()
	{
	}

	/// <summary>
	/// A locked item shows why and an item not bought opens the purchase; neither is stored.
	/// </summary>
	public override void Next()
	{
		if(actualItem == null) return;

		if(actualItem.gameLock != null && !actualItem.gameLock.IsAvailable())
		{
			string msg = string.IsNullOrEmpty(actualItem.gameLock.description) ? "This item needs to be unlocked in-game" : actualItem.gameLock.description;
			MainController.persistantGUI.ShowAcceptWindow("Item Locked", msg, true);
			return;
		}

		if(actualItem.inApp != null && !actualItem.inApp.IsAvailable())
		{
			if(FInAppStore.instance != null) FInAppStore.instance.PurchaseItem(actualItem.inApp);
			return;
		}

		SetDataItem();
		NextOk();

		base.Next();
	}

	//sub panels of the item (info, colour...)------------------------
	public void ActivateSubPanel(int id)
	{
		if(itemSubPanels == null) return;

		for(int i = 0; i < itemSubPanels.Length; i++)
		{
			if(itemSubPanels[i] == null) continue;

			if(i == id)
			{
				itemSubPanels[i].Activate();

				if(dfControl != null && itemSubPanels[i].mainPanelSize != Vector2.zero)
					dfControl.Size = itemSubPanels[i].mainPanelSize;
			}
			else
			{
				itemSubPanels[i].Disable();
			}
		}
	}

	//dropdown events: the arrow sprite flips once per open/close----
	protected void DropdownOpen(dfDropdown dropdown, dfListbox popup, ref bool overridden)
	{
		if(dropdownIsOpen) return;
		dropdownIsOpen = true;

		if(dropdownSprite != null) dropdownSprite.transform.Rotate(Vector3.forward, 180);
	}

	protected void DropdownClose(dfDropdown dropdown, dfListbox popup, ref bool overridden)
	{
		if(!dropdownIsOpen) return;
		dropdownIsOpen = false;

		if(dropdownSprite != null) dropdownSprite.transform.Rotate(Vector3.forward, -180);
	}
}
