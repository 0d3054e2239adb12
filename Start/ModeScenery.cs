using UnityEngine;
using static Start.GameHost;

namespace Start
{
	/// <summary>
	/// The parts of a game scene the game modes' rules use: the farm's landing strip (the airbus
	/// route's last stop), the road on the Roads layer (the road runner), and in the HUD the game
	/// panel with the corner groups and sticks the lessons show one by one, and the comic bubble
	/// with its accept window.
	/// </summary>
	public static partial class GameSceneBuilder
	{
		public const string FarmStrip = "Farm Strip";
		public const int RoadLayer = 12;
		public const string RoadLayerName = "Roads";
		public static readonly Vector3 RoadPosition = new Vector3(-1000f, 0f, 0f);

		static void ModeScenery()
		{
			VehicleHomesController homes = Object.FindObjectOfType<VehicleHomesController>();
			FVehicleHomeLandingStrip farm = Make<FVehicleHomeLandingStrip>(FarmStrip, homes.transform, h => h.vehicleTypes = new FVehicleType[] { FVehicleType.Plane });
			farm.transform.position = new Vector3(-1500f, 0f, 2500f);
			Trigger(farm.gameObject, new Vector3(300f, 20f, 300f), new Vector3(0f, 10f, 0f));
			farm.spawnPositions_info = new FVehicleHomeLandingStrip.SpawnPositionInfo[] { Slot(farm.transform, 0f) };
			farm.spawnPosition = farm.spawnPositions_info[0].position;
			homes.AddVehicleHome(farm);

			// The project's layer names (Unity's Tags and Layers settings) name the road's layer.
			LayerMask.SetLayerName(RoadLayer, RoadLayerName);
			GameObject road = Obj("Road");
			road.layer = RoadLayer;
			road.transform.position = RoadPosition;
			Add<BoxCollider>(road, c => c.size = new Vector3(40f, 2f, 8000f));
		}

		/// <summary>
		/// The HUD's game panel with its corner groups; the sticks are set once they are built.
		/// </summary>
		static FGUI_GameGUIPanel GameGuiPanel(Transform ui)
		{
			FGUI_GameGUIPanel panel = Panel<FGUI_GameGUIPanel>("GameGUIPanel", ui);
			panel.topLeft = Control<dfPanel>("TopLeft", panel.transform, true);
			panel.topRight = Control<dfPanel>("TopRight", panel.transform, true);
			panel.bottomLeft = Control<dfPanel>("BottomLeft", panel.transform, true);
			panel.bottomCenter = Control<dfPanel>("BottomCenter", panel.transform, true);
			panel.bottomRight = Control<dfPanel>("BottomRight", panel.transform, true);
			return panel;
		}

		/// <summary>
		/// The comic bubble (message and author) and its accept window, whose button calls back the
		/// mode that opened it.
		/// </summary>
		static FGUIComicBubbleController ComicBubble(Transform game)
		{
			FGUIComicBubbleController bubble = Make<FGUIComicBubbleController>("ComicBubble", game);
			bubble.bubble = Control<dfPanel>("Bubble", bubble.transform);
			bubble.messageLabel = Control<dfLabel>("Message", bubble.bubble.transform, true);
			bubble.authorLabel = Control<dfLabel>("Author", bubble.bubble.transform, true);
			bubble.acceptWindow = Control<dfPanel>("AcceptWindow", bubble.transform);
			bubble.acceptTitleLabel = Control<dfLabel>("Title", bubble.acceptWindow.transform, true);
			bubble.acceptTextLabel = Control<dfLabel>("Text", bubble.acceptWindow.transform, true);
			Button("AcceptButton", bubble.acceptWindow.transform, bubble.gameObject, "AcceptButton");
			return bubble;
		}
	}
}
