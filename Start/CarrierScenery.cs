using UnityEngine;
using static Start.GameHost;

namespace Start
{
	/// <summary>
	/// The carrier south-east of the field, away from the other homes and the modes' gates: its
	/// hull standing on the ground, whose top is the deck (on the ground layer: planes roll and land
	/// on it), the deck's landing strip home with its landing trigger, the catapult near the bow
	/// (its one spawn slot, where a plane is held until full throttle launches it) and the arrestor
	/// cables near the stern, whose trigger across the deck catches a landing plane's tail hook
	/// (blank art and sound).
	/// </summary>
	public static partial class GameSceneBuilder
	{
		public const string Carrier = "Carrier";
		/// <summary>The deck's centre; the deck runs north (the bow) and south along z.</summary>
		public static readonly Vector3 CarrierPosition = new Vector3(3000f, DeckHeight, -3000f);
		public const float DeckHeight = 40f;
		public const float DeckLength = 1200f;
		public const float DeckWidth = 200f;
		/// <summary>The cables' braking: the hook's impulse each physics step is the plane's speed times this times the step (half of it in arcade physics).</summary>
		public const float HookForce = 8f;

		static FVehicleHomeLandingStrip_Carrier CarrierHome(Transform homes)
		{
			FVehicleHomeLandingStrip_Carrier carrier = Make<FVehicleHomeLandingStrip_Carrier>(Carrier, homes, h => h.vehicleTypes = new FVehicleType[] { FVehicleType.Plane });
			carrier.transform.position = CarrierPosition;
			Trigger(carrier.gameObject, new Vector3(DeckWidth, 20f, DeckLength), new Vector3(0f, 10f, 0f));
			GameObject hull = Obj("Hull", carrier.transform);
			hull.layer = GroundLayer;
			hull.transform.localPosition = Vector3.zero;
			Add<BoxCollider>(hull, c => { c.size = new Vector3(DeckWidth, DeckHeight, DeckLength); c.center = new Vector3(0f, -DeckHeight * 0.5f, 0f); });

			// The catapult 30 from the bow: its launch (90) leaves the bow at about the trainer's flying speed.
			Transform catapult = Obj("Catapult", carrier.transform).transform;
			catapult.localPosition = new Vector3(0f, 0f, DeckLength * 0.5f - 30f);
			carrier.catapultPosition = catapult;
			carrier.spawnPositions_info = new FVehicleHomeLandingStrip.SpawnPositionInfo[] { new FVehicleHomeLandingStrip.SpawnPositionInfo { position = catapult } };
			carrier.spawnPosition = catapult;

			// Three wires 30 apart, from 40 past the stern, where a plane landing near the stern crosses
			// them; the trigger, a unit high, runs on from the first one over the deck past where a
			// hooked plane stops (the hook lets go on leaving it).
			float firstWire = -DeckLength * 0.5f + 40f;
			FCarrierHookCable cables = Make<FCarrierHookCable>("ArrestorCables", carrier.transform, c =>
			{
				c.carrier = carrier;
				c.active = true;
				c.hookForce = HookForce;
				c.hookedSound = new FSound { clip = AudioClip.Create("CableHooked", 44100, 1, 44100, false) };
			});
			cables.transform.localPosition = Vector3.zero;
			Trigger(cables.gameObject, new Vector3(DeckWidth, 1f, 500f), new Vector3(0f, 0.5f, firstWire + 250f));
			cables.emitter = Prefabs.Emitter(cables.gameObject, FAudioLayer.Effects);
			cables.wireHookPos = new Transform[3];
			for (int i = 0; i < 3; i++)
			{
				cables.wireHookPos[i] = Obj("Wire" + i, cables.transform).transform;
				cables.wireHookPos[i].localPosition = new Vector3(0f, 0.5f, firstWire + i * 30f);
			}
			return carrier;
		}
	}
}
