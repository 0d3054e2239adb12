using UnityEngine;

/// <summary>
/// 3D-poster menu panel that browses the levels of the chosen game mode and shows the level's
/// photos on the menu posters.
/// </summary>
public class FGameGUI_Menu_TrackSelectPanel_rcp : FGameGUI_Menu_ItemSelect_rcp
{
	public override void Awake()
	{
		base.Awake();

		type = FGameDataType.Track;
	}

	public override void GetData()
	{
		itemList = FGameData.instance.GetGameModeLevels(MainController.multiplayerMode);

		HandleData();
	}

	public override void DisplayItem(FGameItemBase item)
	{
		DisplayLevel(item as FGameModeLevelInfo);
	}

	/// <summary>
	/// Shows the level's name and photos; a null level puts back the scenario's default photos.
	/// </summary>
	public void DisplayLevel(FGameModeLevelInfo level)
	{
		if(level != null) base.DisplayItem(level);

		FGameGUIControllerMenu_rcp rcpMenu = menuController as FGameGUIControllerMenu_rcp;
		if(rcpMenu == null) rcpMenu = GameController.menuGUIController as FGameGUIControllerMenu_rcp;

		if(rcpMenu != null)
			rcpMenu.SetDisplayPhotos(level != null ? level.levelScreenshots : null);
	}
}
