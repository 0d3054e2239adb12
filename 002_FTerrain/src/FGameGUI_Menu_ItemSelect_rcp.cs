using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 3D-poster menu panel that browses a list of items of one kind; the chosen item is stored in
/// FGameData when Next is accepted, unless it is locked or not purchased.
/// </summary>
public class FGameGUI_Menu_ItemSelect_rcp : FGameGUI_Menu_base_rcp
{
	public FGameDataType type;

	public List<FGameItemBase> itemList;
	public FGameItemBase actualItem;
	protected int selectedId;

	public dfLabel itemNameDisp;
	public dfLabel itemDescription;

	public override void ShowPanel()
	{
		if(actualStatus) return;

		base.ShowPanel();

		GetData();
	}

	/// <summary>
	/// Every item of the kind; the vehicles are those the chosen level takes (its own list, else its
	/// vehicle types and classes), as the series' vehicle panels list them.
	/// </summary>
	public virtual void GetData()
	{
		FGameModeLevelInfo level = type == FGameDataType.Vehicle ? FGameData.actualTrack : null;

		if(level != null && level.customVehicleList != null && level.customVehicleList.Length > 0)
			itemList = MainController.vehicleHandler.GetVehicles(level.customVehicleList).ConvertAll<FGameItemBase>(v => v);
		else if(level != null)
			itemList = MainController.vehicleHandler.GetVehicles(level.vehicleType, level.vehicleClasses).ConvertAll<FGameItemBase>(v => v);
		else
			itemList = MainController.gameData.GetDataForType(type);

		HandleData();
	}

	/// <summary>
	/// Starts from the item last chosen on this panel (saved by SetDataItem, also across starts),
	/// else from the item FGameData already holds for this kind, else from the first one, and
	/// displays it.
	/// </summary>
	public virtual void HandleData()
	{
		if(itemList == null || itemList.Count == 0)
		{
			selectedId = -1;
			actualItem = null;
			return;
		}

		string saved = FPlayerPrefs.GetString(SaveKey(), true);
		int id = itemList.FindIndex(i => i.name == saved);

		FGameItemBase current = FGameData.GetActualItem(type);

		if(id < 0 && current != null)
			id = itemList.IndexOf(current);

		SelectItem(id >= 0 ? id : 0);
	}

	/// <summary>
	/// "p_" and the kind, as the menu panels save a choice; a level's key also names its game mode
	/// ("p_Trackg_" and the mode), so each mode keeps its own level.
	/// </summary>
	string SaveKey()
	{
		if(type == FGameDataType.Track && FGameData.actualGameMode != null)
			return "p_" + type.ToString() + "g_" + FGameData.actualGameMode.name;

		return "p_" + type.ToString();
	}

	public void SelectItem(int id)
	{
		if(itemList == null || id < 0 || id >= itemList.Count) return;

		selectedId = id;
		actualItem = itemList[id];

		DisplayItem(actualItem);
	}

	public virtual void NextItem()
	{
		if(itemList == null || itemList.Count == 0) return;

		SelectItem(selectedId + 1 >= itemList.Count ? 0 : selectedId + 1);
	}

	public virtual void PrevItem()
	{
		if(itemList == null || itemList.Count == 0) return;

		SelectItem(selectedId - 1 < 0 ? itemList.Count - 1 : selectedId - 1);
	}

	public virtual void DisplayItem(FGameItemBase item)
	{
		if(itemNameDisp != null) itemNameDisp.Text = item.name;
		if(itemDescription != null) itemDescription.Text = item.description;
	}

	/// <summary>
	/// Stores and saves the item; a scenario's photos go on the boards.
	/// </summary>
	public virtual void SetDataItem()
	{
		MainController.gameData.SetItem(type, actualItem);

		FPlayerPrefs.SetString(SaveKey(), actualItem.name, true);

		FGameGUIControllerMenu_rcp rcpMenu = menuController as FGameGUIControllerMenu_rcp;
		if(type == FGameDataType.Scenario && rcpMenu != null)
			rcpMenu.StartCoroutine(rcpMenu.ProcessScenarioDefaultPhotos());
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

		base.Next();
	}
}
