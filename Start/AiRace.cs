using UnityEngine;
using static Start.GameHost;

namespace Start
{
	/// <summary>
	/// The rotor race (FGameModeAiRace): the race's two gates against an AI helicopter. Its pilot (an
	/// FPlayer with the FVSAi autopilot and the collider the track's triggers tell) takes off from
	/// the helipad and flies the race track: two segments of waypoints, north through the first
	/// gate, round and south through the second, and back; each waypoint has its nine lane targets
	/// and the trigger that sends the pilot passing it on to the next. The track and its info (the
	/// centre line, no speed limits) are baked as the track editor does.
	/// </summary>
	public static partial class Prefabs
	{
		const string AiPilot = "AiPilot";
		const string RemoteOnlyCollision = "RemoteOnlyCollision";
		const int RemoteOnlyCollisionLayer = 13;
		static readonly Vector3[] RotorRaceGates = { new Vector3(-100f, 150f, 600f), new Vector3(400f, 150f, 600f) };

		static void AiRace()
		{
			// North from the helipad through the first gate, round to the east and south through the
			// second, and back; all at the gates' height.
			Vector3[] points =
			{
				new Vector3(-100f, 150f, 200f), RotorRaceGates[0], new Vector3(-100f, 150f, 900f), new Vector3(150f, 150f, 1050f),
				new Vector3(400f, 150f, 900f), RotorRaceGates[1], new Vector3(400f, 150f, 300f), new Vector3(150f, 150f, 150f),
			};
			GameObject go = RacePrefab<FGameModeAiRace>(GameCatalogue.RotorRacePrefab, GameCatalogue.RotorRacePrefab, 1, 0f, RotorRaceGates[0], RotorRaceGates[1]);
			FGameModeAiRace race = go.GetComponent<FGameModeAiRace>();
			// The gates are wide (20 m), for helicopters.
			foreach (FGameModeCheckpoint gate in race.checkpoints)
			{
				gate.GetComponent<BoxCollider>().size = new Vector3(200f, 200f, 20f);
			}

			// The project's layer names (Unity's Tags and Layers settings) name the triggers' layer.
			LayerMask.SetLayerName(RemoteOnlyCollisionLayer, RemoteOnlyCollision);
			FRaceTrack track = Make<FRaceTrack>("RaceTrack", go.transform);
			int half = points.Length / 2;
			track.segments = new FTrackSegment[] { Segment(track, points, 0, half), Segment(track, points, half, points.Length) };
			track.SetupSegments();
			track.SetWaypointIds();
			track.SetupWaypoints();
			track.SetWaypointsTargetsPos();
			track.SetupTriggers();
			track.GatherTotalWaypoints();
			race.raceTrack = track;

			GameObject pilot = Obj(AiPilot, go.transform);
			Add<FPlayer>(pilot, p => { p.PlayerName = "Rotor"; p.isAi = true; p.isLocal = false; });
			Add<SphereCollider>(pilot, c => { c.isTrigger = true; c.radius = 3f; });
			FVSAi ai = Add<FVSAi>(pilot, a =>
			{
				a.on = true;
				a.aiLock = true;
				a.followPath = true;
				// The target is the waypoint after the one passed.
				a.wantedNextTargets = 0;
				a.reachRange = new Vector3(100f, 50f, 200f);
				a.reachDistance = 10f;
				a.xPID = Pid(1f, 0f, 0.3f, 0f, 1f);
				// The pitch stays inside what the stabilizer's attitude hold can still level.
				a.zPID = Pid(1f, 0f, 1f, 0f, 0.8f);
				// The throttle holds the height round the hover (half throttle).
				a.yPID = Pid(1f, 0.3f, 1f, 0f, 1f);
				a.rollPID = Pid(1f, 0f, 0f, 0f, 1f);
				a.pitch = new FInputChannel((int)InputId.Pitch);
				a.yaw = new FInputChannel((int)InputId.Yaw);
				a.bank = new FInputChannel((int)InputId.Bank);
				a.throttle = new FInputChannel((int)InputId.Throttle);
				a.trackInfo = Make<FAiTrackInfo>("TrackInfo", go.transform);
				a.SetupTrack(track);
			});
			race.defaultTrackInfo = ai.trackInfo;
			pilot.SetActive(false);
			race.aiPilots = new FGameModePlayer[] { new FGameModePlayer { player = pilot.GetComponent<FPlayer>(), vehicleName = GameCatalogue.Heli, startPositionName = GameSceneBuilder.Helipad } };
		}

		/// <summary>
		/// A segment of the track with its waypoints at points[from] to [to - 1], each facing the
		/// next and with its trigger box and lane targets' size.
		/// </summary>
		static FTrackSegment Segment(FRaceTrack track, Vector3[] points, int from, int to)
		{
			FTrackSegment segment = Make<FTrackSegment>("Segment" + from, track.transform);
			segment.waypoints = new FAiTrackWaypoint[to - from];
			for (int i = from; i < to; i++)
			{
				Vector3 next = points[(i + 1) % points.Length];
				FAiTrackWaypoint wp = Make<FAiTrackWaypoint>("Waypoint" + i, segment.transform, w =>
				{
					w.wantedSize = new Vector3(40f, 20f, 0f);
					w.wantedSizeTrigger = new Vector3(200f, 200f, 200f);
				});
				wp.transform.position = points[i];
				wp.transform.rotation = Quaternion.LookRotation(next - points[i]);
				segment.waypoints[i - from] = wp;
			}
			return segment;
		}

		static FInputStabilizer Pid(float p, float i, float d, float center, float range)
		{
			return new FInputStabilizer { Kp = p, Ki = i, Kd = d, inputCenter = center, inputRangeMin = -range, inputRangeMax = range };
		}
	}
}
