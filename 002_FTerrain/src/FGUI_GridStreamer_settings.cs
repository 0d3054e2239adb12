/*
 * Setup must run first: until a streamer is bound, UpdateStreamerDisplay and ApplyStreamer return
 * at once. ApplyStreamer parses each box as an integer, writes the parsed values into the
 * streamer's LOD fields, then calls ApplyLodGridOptions so the grid uses them.
 */
using UnityEngine;

/// <summary>
/// One grid streamer's row in FGUI_StreamingSettingsPanel: shows its LOD settings in text boxes and
/// writes the edited ones back on ApplyStreamer (a box that does not parse leaves its value).
/// </summary>
public class FGUI_GridStreamer_settings : MonoBehaviour
{
	public dfControl control;

	public dfLabel streamerName_disp;

	public dfTextbox viewDistance_in;
	public dfTextbox loadBatchLength_in;
	public dfTextbox unloadBatchLength_in;
	public dfTextbox viewDirCullMultiplier_in;
	public dfTextbox viewDirActive_in;

	public dfLabel lodRunning_disp;
	public dfLabel cellsToLoad_disp;
	public dfLabel cellsToUnload_disp;

	FGridStreamer streamer;

	public void Awake()
	{
		if(control == null)
		{
			control = GetComponent<dfControl>();
		}
	}

	public void Setup(FGridStreamer gs)
	{
		streamer = gs;

		if(streamerName_disp != null)
		{
			streamerName_disp.Text = gs.name;
		}

		UpdateStreamerDisplay();
	}

	public void UpdateStreamerDisplay()
	{
		if(streamer == null)
		{
			return;
		}

		// Only the first entry of lodRadius is shown and edited; the other rings keep their radii.
		viewDistance_in.Text = "" + streamer.lodRadius[0];
		loadBatchLength_in.Text = "" + streamer.lodLoadBatchLength;
		unloadBatchLength_in.Text = "" + streamer.lodUnloadBatchLength;
		viewDirCullMultiplier_in.Text = "" + streamer.lodViewDirCullCenterOffMult;
		// Shown as "view dir active", the inverse of lodDontUseViewDir.
		viewDirActive_in.Text = streamer.lodDontUseViewDir ? "0" : "1";

		if(lodRunning_disp != null) lodRunning_disp.Text = "" + streamer.IsLODProcessRunning;
		// Counts are read once per call and go stale until UpdateStreamerDisplay runs again.
		if(cellsToLoad_disp != null) cellsToLoad_disp.Text = "" + streamer.CountCellsToLoad();
		if(cellsToUnload_disp != null) cellsToUnload_disp.Text = "" + streamer.CountCellsToUnload();
	}

	public void ApplyStreamer()
	{
		if(streamer == null)
		{
			return;
		}

		int v;

		if(int.TryParse(viewDistance_in.Text, out v))
			streamer.lodRadius[0] = v;
		if(int.TryParse(loadBatchLength_in.Text, out v))
			streamer.lodLoadBatchLength = v;
		if(int.TryParse(unloadBatchLength_in.Text, out v))
			streamer.lodUnloadBatchLength = v;
		// Parsed as an integer, so text such as "1.5" fails and the multiplier keeps its value.
		if(int.TryParse(viewDirCullMultiplier_in.Text, out v))
			streamer.lodViewDirCullCenterOffMult = v;
		// Any nonzero number, e.g. "2", turns view-direction culling on; only "0" turns it off.
		if(int.TryParse(viewDirActive_in.Text, out v))
			streamer.lodDontUseViewDir = (v == 0);

		// Runs even when no box parsed, so the streamer reapplies its current options.
		streamer.ApplyLodGridOptions();
	}
}
