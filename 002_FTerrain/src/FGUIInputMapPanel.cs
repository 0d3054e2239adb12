using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Input re-mapping panel: one FGUI_SingleInputController row per input (the rows below it, or
/// one made from the prefab for each input), and saving of the edited configuration.
/// </summary>
public class FGUIInputMapPanel : FGUIBasePanel
{
	public FGUI_SingleInputController inputPrefab;
	public dfControl inputsHolder;

	/// <summary>
	/// Inputs given a row when none exist yet; empty means every input of the input controller.
	/// </summary>
	public InputId[] inputsToMap;
	public InputNameMap[] inputMaps;

	List<FGUI_SingleInputController> inputRows;

	public override void ShowPanel()
	{
		if(actualStatus) return;

		base.ShowPanel();

		SetupInputs();

		if(inputsHolder != null) inputsHolder.PerformLayout();
	}

	/// <summary>
	/// Rows the maps hide, or leave out, are turned off.
	/// </summary>
	public void SetupInputs()
	{
		if(MainController.inputController == null) return;

		if(inputRows == null) BuildInputRows();

		InputNameMap[] maps = inputMaps != null && inputMaps.Length > 0 ? inputMaps : null;

		for(int i = 0; i < inputRows.Count; i++)
		{
			if(inputRows[i] == null) continue;

			bool shown = inputRows[i].Setup(inputRows[i].inputId, this, maps);
			inputRows[i].gameObject.SetActive(shown);
		}
	}

	void BuildInputRows()
	{
		inputRows = new List<FGUI_SingleInputController>(GetComponentsInChildren<FGUI_SingleInputController>(true));

		if(inputRows.Count > 0 || inputPrefab == null) return;

		List<InputId> ids = new List<InputId>();

		if(inputsToMap != null && inputsToMap.Length > 0)
		{
			ids.AddRange(inputsToMap);
		}
		else
		{
			int count = MainController.inputController.inputs != null ? MainController.inputController.inputs.Length : 0;

			foreach(InputId id in System.Enum.GetValues(typeof(InputId)))
			{
				if((int)id >= 0 && (int)id < count && !ids.Contains(id)) ids.Add(id);
			}
		}

		dfControl holder = inputsHolder != null ? inputsHolder : dfControl;

		for(int i = 0; i < ids.Count; i++)
		{
			GameObject go = holder != null ? holder.AddPrefab(inputPrefab.gameObject, false).gameObject : Instantiate(inputPrefab.gameObject);
			FGUI_SingleInputController row = go.GetComponent<FGUI_SingleInputController>();

			row.inputId = ids[i];
			inputRows.Add(row);
		}
	}

	/// <summary>
	/// The edited bindings go to the input controller, which keeps the user configuration.
	/// </summary>
	public void SaveConfiguration()
	{
		if(MainController.inputController != null)
			MainController.inputController.SaveActualConfiguration();
	}
}
