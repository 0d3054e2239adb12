using UnityEngine;
using static Start.GameHost;

namespace Start
{
	/// <summary>
	/// The game scene's multiplayer buttons: on the pause panel the multiplayer panel with the
	/// connect and disconnect buttons (both the panel's MultiplayerButton: find a match, or leave
	/// it) and the countdown label of a networked start; on the HUD the find-match button.
	/// </summary>
	public static partial class GameSceneBuilder
	{
		static void MultiplayerButtons(FGUIPauseMenu pause)
		{
			dfPanel panel = Control<dfPanel>("MultiplayerPanel", pause.transform);
			pause.multiplayerStuffPanel = panel;
			pause.multiplayerConnectButton = Button("ConnectButton", panel.transform, pause.gameObject, "MultiplayerButton", false);
			pause.multiplayerDISConnectButton = Button("DisconnectButton", panel.transform, pause.gameObject, "MultiplayerButton", false);
			pause.networkReadyTimerLabel = Control<dfLabel>("NetworkCountdown", panel.transform);
		}

		static void FindMatchButton(Transform game, GameObject gui)
		{
			Button("FindMatchButton", game, gui, "InGameFindMatchButton");
		}
	}
}
