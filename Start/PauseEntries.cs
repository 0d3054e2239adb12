using UnityEngine;
using static Start.GameHost;

namespace Start
{
	/// <summary>
	/// The pause menu's account and scoreboard buttons, and the HUD's landing strip panel (shown while
	/// the plane stands on its home) whose button moves it to the strip's next parking slot.
	/// </summary>
	public static partial class GameSceneBuilder
	{
		static void Entries(FGameGUIControllerRC_plane hud, Transform ui)
		{
			FGUIPauseMenu pause = hud.pauseMenu;
			Button("AccountButton", pause.transform, pause.gameObject, "AccountButton");
			Button("ScoreboardButton", pause.transform, pause.gameObject, "ScoreboardButton");

			hud.onLandingStripPanel = Panel<FGUIBasePanel>("LandingStripPanel", ui);
			Button("ChangeSpawnPositionButton", hud.onLandingStripPanel.transform, hud.gameObject, "ChangeSpawnPosition");
		}
	}
}
