using UnityEngine;
using static Start.GameHost;

namespace Start
{
	/// <summary>
	/// The vehicle select panel: the persistent GUI's one (persistantGUI.vehicleSelectPanel), which
	/// the settings' vehicle section shows (the pause menu's vehicle button), and the game HUD's in
	/// its in-game setup panel.
	/// </summary>
	public static partial class PersistentGuiBuilder
	{
		/// <summary>
		/// A vehicle select panel (hidden): the class dropdown, the arrows, the select button with its
		/// label, the vehicle's name and description and the holder of its 3D preview.
		/// </summary>
		public static FGUIVehicleSelectPanel VehicleSelect(Transform parent)
		{
			FGUIVehicleSelectPanel panel = Panel<FGUIVehicleSelectPanel>("VehicleSelectPanel", parent, p => p.displayScale = Vector3.one);
			Transform t = panel.transform;
			panel.mainDropdown = Control<dfDropdown>("Classes", t, true);
			panel.nextArrow = Button("NextArrow", t, panel.gameObject, "NextItem");
			panel.prevArrow = Button("PrevArrow", t, panel.gameObject, "PreviousItem");
			panel.selectButton = Button("SelectButton", t, panel.gameObject, "LoadSelection");
			Control<dfLabel>("Label", panel.selectButton.transform, true);
			panel.actualMainItemNameDisplay = Control<dfLabel>("Name", t, true);
			panel.actualMainItemDescriptionDisplay = Control<dfLabel>("Description", t, true);
			panel.vehicleHolder = Obj("VehicleHolder", t).transform;
			return panel;
		}
	}
}
