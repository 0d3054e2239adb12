using UnityEngine;
using static Start.GameHost;

namespace Start
{
	/// <summary>
	/// The networked prefabs: the player another program replicates (its FPlayer on a network view
	/// that goes when its owner leaves, kept across scenes like the local player), the network view
	/// on each vehicle, which streams its rigidbody, is replicated when the vehicle is made and sends
	/// its retractable gear's toggle, and the game modes' view ids.
	/// </summary>
	public static partial class Prefabs
	{
		public const string NetPlayer = "Players/NetPlayer";

		static ulong StableId(string name)
		{
			uint hash = 17;
			foreach (char c in name)
			{
				hash = hash * 31 + c;
			}
			return hash + 1UL;
		}

		static void NetworkPrefabs()
		{
			GameObject player = Prefab("NetPlayer");
			// No id: each instance takes one of the player who made it.
			Add<FNetView>(player, v => { v.networkDestroy = true; v.Id = null; });
			Add<FPlayer>(player, p => p.isLocal = false);
			Add<HighlanderGameObject>(player);
			Resources.Register(NetPlayer, player);

			// A game mode's view has the same id in every program (its prefab's), so its RPCs and events meet.
			foreach (FScenarioInfo scenario in GameCatalogue.Scenarios())
			{
				foreach (FGameModeInfo mode in scenario.gameModes)
				{
					foreach (FGameModeLevelInfo level in mode.levels)
					{
						string resource = string.IsNullOrEmpty(level.mainResource.resourceName) ? mode.mainResource.resourceName : level.mainResource.resourceName;
						GameObject prefab = Resources.Load(scenario.gameModeRootPath + "/" + resource) as GameObject;
						FNetView view = prefab != null ? prefab.GetComponent<FNetView>() : null;
						if (view != null)
						{
							view.Id.guid = StableId(resource);
						}
					}
				}
			}

			foreach (FVehicleInfo vehicle in GameCatalogue.Vehicles())
			{
				string resource = GameCatalogue.VehiclesRoot + "/" + vehicle.mainResource.resourceName;
				GameObject prefab = Resources.Load(resource) as GameObject;
				if (prefab != null && prefab.GetComponent<FNetView>() == null)
				{
					FNetRigidbody view = Add<FNetRigidbody>(prefab, v =>
					{
						v.WatchedRigidbody = prefab.GetComponent<Rigidbody>();
						v.synchronizationTarget = FNetView.SynchronizationTarget.PositionAndRotation;
						v.autoReplicationMode = FNetView.AutoReplicationMask.Manual;
						v.resourcePath = resource;
						v.setsIsKinematic = true;
						v.Id = null;
					});
					foreach (BasicServo_LandingGearAnimated gear in prefab.GetComponents<BasicServo_LandingGearAnimated>())
					{
						gear.netView = view;
					}
				}
			}
		}
	}
}
