using UnityEngine;
using static Start.GameHost;

namespace Start
{
	/// <summary>
	/// The game scene's parts for the weapons: the effects pool (the lock markers a weapon pointer
	/// takes), the HUD's arrows to the other pilots' targets and to a missile locked on the pilot, and
	/// the spectators' stereo by the hangar, which an IR beam on its channel switches on and off.
	/// </summary>
	public static partial class GameSceneBuilder
	{
		public const string Stereo = "Stereo";

		static void WeaponParts()
		{
			EffectsPools();
			StereoByTheHangar();
		}

		/// <summary>
		/// The effects pool: eight lock markers, four more whenever it runs out.
		/// </summary>
		static void EffectsPools()
		{
			GameObject go = Obj("EffectsPools");
			FPool_Effects gui3D = Add<FPool_Effects>(go, p =>
			{
				p.effectType = PoolEffectType.GUI3D;
				p.parentInstances = true;
				p.poolPrototypes = new FPoolPrototype[] { new FPoolPrototype { prototype = Prefabs.LockMarker, instanceCount = 8, addWhenEmpty = 4, addKinematicRigidbody = false } };
			});
			Add<FEffectsPoolsManager>(go, m => m.pools = new FPool_Effects[] { gui3D });
		}

		/// <summary>
		/// The navigation arrow's arrows to targets, shown in the modes that ask for them: one for each
		/// target not the pilot's own, red for another team's (and three times larger for a missile
		/// locked on the pilot), green for his team's, smaller with the distance, with a line showing a
		/// target well above or below.
		/// </summary>
		static void TargetArrows(FGUINavigationArrow navigation)
		{
			navigation.targetArrowPrototype = Make<FGUINavigationArrow_Target>("TargetArrow", navigation.transform, a =>
			{
				a.heightLine = Obj("HeightLine", a.transform).transform;
				a.graphicRoot = Obj("Graphic", a.transform).transform;
				a.renderers = new Renderer[] { Make<MeshRenderer>("Arrow", a.graphicRoot) };
				a.friendlyMat = new Material(Shader.Find("Diffuse")) { name = "Friendly" };
				a.enemyMat = new Material(Shader.Find("Diffuse")) { name = "Enemy" };
				a.scaleWithDistance = true;
				a.minHeightDiff = 500f;
				a.localUpRotation = new Vector3(-45f, 0f, 0f);
				a.localDownRotation = new Vector3(45f, 0f, 0f);
				a.distanceRange = new Vector2(100f, 5000f);
			});
			navigation.targetArrowPrototype.gameObject.SetActive(false);
		}

		/// <summary>
		/// The stereo by the spectators, off at the start: an IR beam on the IR gun's channel switches
		/// it (its music and the sound the guard hears).
		/// </summary>
		static void StereoByTheHangar()
		{
			FStereo stereo = Make<FStereo>(Stereo, null);
			stereo.transform.position = Home(Hangar).position + new Vector3(-150f, 5f, 150f);
			Add<BoxCollider>(stereo.gameObject, c => c.size = new Vector3(10f, 10f, 10f));
			stereo.aSource = Add<AudioSource>(stereo.gameObject, a => { a.playOnAwake = false; a.loop = true; a.clip = AudioClip.Create("StereoMusic", 44100 * 30, 2, 44100, false); });
			stereo.soundEmitter = Add<FSoundEmitter>(stereo.gameObject, e => { e.volumeAtOrigin = 80f; e.enabled = false; });
			Add<FIRReceiver>(stereo.gameObject, r =>
			{
				r.irChannels = new int[] { Prefabs.IRChannel };
				r.connectedObject = stereo.gameObject;
				r.onHitMessage = "Toggle";
			});
		}
	}
}
