using UnityEngine;
using static Start.GameHost;

namespace Start
{
	/// <summary>
	/// The parts of a game scene the game modes' rules use: the farm's landing strip (the airbus
	/// route's last stop), the strips' signs (the airbus's target marks, the combat modes' team colours), the road on the Roads layer (the road runner), the start lights at the
	/// runway's start (the races start on them), and in the HUD the game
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
			AirstripSign(farm);
			AirstripSign(Home(Hangar).GetComponent<FVehicleHomeLandingStrip>());
			AirstripSign(Home(Carrier).GetComponent<FVehicleHomeLandingStrip>());

			// The project's layer names (Unity's Tags and Layers settings) name the road's layer.
			LayerMask.SetLayerName(RoadLayer, RoadLayerName);
			GameObject road = Obj("Road");
			road.layer = RoadLayer;
			road.transform.position = RoadPosition;
			Add<BoxCollider>(road, c => c.size = new Vector3(40f, 2f, 8000f));
			StartLights();
		}

		/// <summary>
		/// The start lights on a post beside the runway's start: three lamps (a glass and its halo
		/// each) going red, yellow and green, with a chime as they come on and a horn at green.
		/// </summary>
		static void StartLights()
		{
			FStartLightsController lights = Make<FStartLightsController>("StartLights", null);
			lights.transform.position = new Vector3(40f, 30f, 60f);
			lights.glass_OffMaterial = LampMaterial("GlassOff");
			lights.glass_RedMaterial = LampMaterial("GlassRed");
			lights.glass_YellowMaterial = LampMaterial("GlassYellow");
			lights.glass_GreenMaterial = LampMaterial("GlassGreen");
			lights.lightEffect_OffMaterial = LampMaterial("HaloOff");
			lights.lightEffect_RedMaterial = LampMaterial("HaloRed");
			lights.lightEffect_YellowMaterial = LampMaterial("HaloYellow");
			lights.lightEffect_GreenMaterial = LampMaterial("HaloGreen");
			lights.singleStartLights = new FStartLightSingle[3];
			for (int i = 0; i < 3; i++)
			{
				Transform lamp = Obj("Lamp" + i, lights.transform).transform;
				lamp.localPosition = new Vector3(0f, i * 5f, 0f);
				lights.singleStartLights[i] = new FStartLightSingle
				{
					glassRenderer = new Renderer[] { Make<MeshRenderer>("Glass", lamp, r => r.sharedMaterial = lights.glass_OffMaterial) },
					lightEffectRenderer = new Renderer[] { Make<MeshRenderer>("Halo", lamp, r => r.sharedMaterial = lights.lightEffect_OffMaterial) },
				};
			}
			lights.attentionSound = new FSound { clip = AudioClip.Create("LightsAttention", 22050, 1, 44100, false) };
			lights.lightSound = new FSound { clip = AudioClip.Create("LightsChime", 11025, 1, 44100, false) };
			lights.startSound = new FSound { clip = AudioClip.Create("LightsHorn", 44100, 1, 44100, false) };
			lights.sndEmitter = Prefabs.Emitter(Obj("Speaker", lights.transform), FAudioLayer.Effects);
			lights.sndEmitter2 = Prefabs.Emitter(Obj("AttentionSpeaker", lights.transform), FAudioLayer.Effects);
		}

		/// <summary>
		/// A strip's sign, on the strip: its target marks (shown while the strip is a mode's target)
		/// and its board, green on the local pilot's spawn strip and red on the other teams'.
		/// </summary>
		static void AirstripSign(FVehicleHomeLandingStrip strip)
		{
			FAirstripSign sign = Make<FAirstripSign>("AirstripSign", strip.transform, a => a.colors = new Color[] { Color.green, Color.red });
			GameObject marks = Obj("TargetMarks", sign.transform);
			marks.SetActive(false);
			sign.targetModeObjects = new GameObject[] { marks };
			sign.coloredRenderers = new Renderer[] { Make<MeshRenderer>("Board", sign.transform, r => r.sharedMaterial = LampMaterial("SignBoard")) };
			sign.transform.localPosition = Vector3.zero;
			strip.airstripSign = sign;
		}

		static Material LampMaterial(string name)
		{
			return new Material(Shader.Find("Diffuse")) { name = name };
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
