/*
 * Loads scenario data in Start and selects the first entry. Each shown scenario's texture is
 * loaded into scenarioDisplay after the previous item's resource has been unloaded.
 */
using UnityEngine;
using UnityEngine.UI;

public class FGUIMenuScenarioSelectionPanel : FGUIMainMenuDataSelectionPanel 
{
	public RawImage scenarioDisplay;

	//unity functions
	public override void Awake ()
	{
		base.Awake();
	}

	public override void Start()
	{
		base.Start();
		GetData();

		SelectedID(0);
	}

	public override void DisplayItem(FGameItemBase item)
	{
		base.DisplayItem(item);

		if(scenarioDisplay != null)
		{
            if (prevItem != null && prevItem.displayResource != null)
            {
                // The texture is cleared before the unload, so the image no longer points at the
                // unloaded resource.
                scenarioDisplay.texture = null;
                prevItem.displayResource.Unload();
            }

			scenarioDisplay.texture = item.displayResource.Load() as Texture2D;
		}

		prevItem = item;
	}

	public override void OnDestroy ()
	{
		if(scenarioDisplay != null && scenarioDisplay.texture != null)
		{
			scenarioDisplay.texture = null;
		}

		base.OnDestroy ();
	}
}
