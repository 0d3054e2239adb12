using UnityEngine;

/// <summary>
/// Mount point description for an optional vehicle addon, with either one holder or many.
/// </summary>
[System.Serializable]
public class FVehicleAddonBay 
{
	/// <summary>
	/// Used if a single holder.
	/// </summary>
	public Transform holder;
	/// <summary>
	/// The holders.
	/// </summary>
	public Transform[] holders;
	public FVehicleAddon addon;
	public int addonResourceId;
	public string addonResourceName;
	public bool hasAddon;
}
