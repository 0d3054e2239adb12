using UnityEngine;
using static Start.GameHost;

namespace Start
{
	/// <summary>
	/// The transit scene between the menu and a game scene: its SceneControllerNeutral, which asks the
	/// kept ads manager for an interstitial when one is due, and a camera.
	/// </summary>
	public static class NeutralSceneBuilder
	{
		public static void Build()
		{
			Make<SceneControllerNeutral>("SceneController", null, s =>
			{
				s.sceneType = FSceneType.NeutralScene;
				s.sceneSaveSuffix = "nt";
				s.setupWaitTime = 0.5f;
				s.unloadUnusedAssets = true;
				s.handleAds = true;
			});
			LoaderSceneBuilder.EnsurePersistentManagers();
			Make<Camera>("Main Camera", null);
		}
	}
}
