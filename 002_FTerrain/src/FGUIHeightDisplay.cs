using UnityEngine;

/// <summary>
/// HUD altitude display: shows the height above sea or above ground, in the user's measure unit.
/// Both heights are fed every update; only the one matching heightType is written. Tapping it
/// (SwitchMode) swaps the mode and saves it.
/// </summary>
public class FGUIHeightDisplay : MonoBehaviour
{
	public enum FGUIHeightDisplayType
	{
		Ground,
		Sea
	}

	public FGUIHeightDisplayType heightType;

	public dfControl control;
	public dfLabel heightDisplay;
	public dfLabel unitDisplay;
	public dfLabel infoLabel;

	const string kPrefKey = "Hg_dis";

	public void Start()
	{
		RegisterEvents();

		HandleonUserMeasureUnitChanged(MainController.wantedMeasureUnit);

		ReadPref();
	}

	public void OnDestroy()
	{
		DeRegisterEvents();
	}

	void RegisterEvents()
	{
		MainController.onUserMeasureUnitChanged += HandleonUserMeasureUnitChanged;
		FAccountsManager.onAccountDataLoaded += ReadPref;
	}

	void DeRegisterEvents()
	{
		MainController.onUserMeasureUnitChanged -= HandleonUserMeasureUnitChanged;
		FAccountsManager.onAccountDataLoaded -= ReadPref;
	}

	/// <summary>
	/// 0 selects ground height and 1 sea height; with no saved value the current mode stays.
	/// </summary>
	void ReadPref()
	{
		if(!FPlayerPrefs.HasKey(kPrefKey, true))
		{
			return;
		}

		int v = FPlayerPrefs.GetInt(kPrefKey, true);
		if(v == (int)FGUIHeightDisplayType.Ground)
		{
			heightType = FGUIHeightDisplayType.Ground;
		}
		else if(v == (int)FGUIHeightDisplayType.Sea)
		{
			heightType = FGUIHeightDisplayType.Sea;
		}
	}

	void HandleonUserMeasureUnitChanged(MeasureUnits mu)
	{
		if(unitDisplay != null)
		{
			unitDisplay.Text = FUnitConverter.GetMeasureTextExtention(mu);
		}
	}

	public void SwitchMode()
	{
		heightType = heightType == FGUIHeightDisplayType.Sea ? FGUIHeightDisplayType.Ground : FGUIHeightDisplayType.Sea;

		if(infoLabel != null)
		{
			CancelInvoke("HideInfoLabel");
			infoLabel.IsVisible = true;
			infoLabel.Text = heightType == FGUIHeightDisplayType.Sea ? "Sea" : "Ground";
			Invoke("HideInfoLabel", 3f);
		}

		FPlayerPrefs.SetInt(kPrefKey, (int)heightType, true, LorsaVex.GameDatumMergeCondition.Always);
	}

	public void HideInfoLabel()
	{
		if(infoLabel != null)
		{
			infoLabel.IsVisible = false;
		}
	}

	public void UpdateSeaHeight(float h)
	{
		if(heightType == FGUIHeightDisplayType.Sea)
		{
			Display(h);
		}
	}

	public void UpdateGroundHeight(float h)
	{
		if(heightType == FGUIHeightDisplayType.Ground)
		{
			Display(h);
		}
	}

	void Display(float h)
	{
		if(heightDisplay != null)
		{
			heightDisplay.Text = string.Empty + FTools.RoundFloat(FUnitConverter.ConvertMeasureToUser(h), 1);
		}
	}
}
