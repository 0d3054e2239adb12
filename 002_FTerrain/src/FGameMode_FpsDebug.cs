/*
 * Flies the main camera along a spline for a fixed time and measures frame rate and resource
 * loading along the way. FinalizePreGameModeStart takes camera slot 0 and places the spline above
 * the start vehicle home. PublicStart then resets the counters, applies the optional debug
 * switches, and welds the local vehicle to the camera rigidbody. Each running Update moves the
 * target along the spline by elapsed time, averages FPS over half-second windows, and eases the
 * camera toward the target. GameModeTimeExpired turns the accumulated counters into per-second and
 * per-frame figures and logs them.
 */
using UnityEngine;

/// <summary>
/// Provides a camera target that moves along a spline, with a fixed joint
/// attached to the camera and the main vehicle, and collects framerate stats.
/// </summary>
public class FGameMode_FpsDebug : FGameMode_rcp {

	/// <summary>
	/// Camera taken from controller slot 0; hasTarget is cleared before this mode writes its pose
	/// every frame.
	/// </summary>
	public FGameCamera cam;
	public Transform currentCameraTarget;
	/// <summary>
	/// Every non-null entry gets the same eased pose; FinalizePreGameModeStart replaces it with
	/// just the main camera.
	/// </summary>
	public Transform[] cameras;
	/// <summary>
	/// Multiplied by Time.deltaTime to form the Slerp fraction, e.g. 3 at 60 fps covers 3/60 = 0.05
	/// of the remaining gap per frame; Slerp clamps the fraction to 1.
	/// </summary>
	public float movLerp;
	public float rotLerp;

	#region vars

	private int frameCounter;
	/// <summary>
	/// Average of the last completed half-second window; shown in the Score slot of the status bar.
	/// </summary>
	private float actualAverageFPS;

	private int fastFrameCounter;
	private float totalFps;
	private float fastTotalFps;
	private float dtFps;
	private float prevFrameTime;
	private float fastFPSCntTimer;
	private float lastFastAverageFps;
	private float maxFps;

	public Spline cameraTargetSpline;
	public float pathHeightOffset = 200;

	private float gmStartTime;
	/// <summary>
	/// Starts high so the first completed window below 999 FPS replaces it.
	/// </summary>
	private float lowestFps=999;

	#endregion

	// Framerate debbugging purposes
	private int totalFramesCount;
	/// <summary>
	/// Frame number and unscaled time of the first counted frame, so totals exclude the frames
	/// before the mode ran.
	/// </summary>
	private int firstFrameTimeInFrames;
	private float firstFrameTimeIsSeconds;
	private int totalDrawCalls;
	public bool disableGuiAtStart;
	public bool destroyVehicleAtStart;
	public bool disableStreamingAtStart;

	private bool camMoveLock;
	private int lastTotalLoadedResources;
	private int totalLoadedResources;

	protected override void FinalizePreGameModeStart( ) {
		base.FinalizePreGameModeStart();
		GameController.cameraController.SetCamera(0);
		cam = GameController.cameraController.actualCamera;
		cam.hasTarget = false;

		cameras = new Transform[] { cam.transform };

		SetCameraTarget(currentCameraTarget);

		frameCounter = 0;

		// Set spline
		FVehicleHome vehicleHome = GameController.vehicleHomesController.GetVehicleHome(startPositionName);
		// Spline origin is the spawn point lifted by pathHeightOffset plus the spline's own
		// localPosition, e.g. spawn y 50, offset 200, local y 10 gives y 260.
		Vector3 firstSplinePos = vehicleHome.GetSpawnPosition(-1, null).transform.position;
		firstSplinePos.y += pathHeightOffset;
		cameraTargetSpline.transform.position = firstSplinePos + cameraTargetSpline.transform.localPosition;
	}

	public override void PublicStart( ) {
		base.PublicStart();

		if (disableStreamingAtStart) {
			ResourcesStreamer resStreamer = ResourcesStreamer.sharedStreamer;
			resStreamer.debugoptDisableLoading = true;
			resStreamer.debugoptDisableUnloading = true;
		}

		gmStartTime = Time.time;
		// Length in seconds of each FPS averaging window.
		timeleft = 0.5f;
		totalFramesCount = 0;
		firstFrameTimeInFrames = 0;
		firstFrameTimeIsSeconds = 0f;
		totalDrawCalls = 0;

		if (disableGuiAtStart) {
			GameController.sceneGUIController.gameObject.SetActive(false);
		}

		if (destroyVehicleAtStart) {
			for (int i = 0; i < this.players.Count; i++) {
				Debug.LogWarning(this.ToString() + " destroying player "+i+"'s vehicle.");
				this.players[i].player.DestroyVehicle( true );
			}
		}

		VehicleController vc = localGMPlayer.player.actualVehicle;
		if (vc) {
			// The joint ties the vehicle rigidbody to the camera rigidbody with infinite break
			// limits, so the vehicle is dragged along the camera path. The anchor sits 10 units
			// below the vehicle origin and, with auto-configuration off, the connected anchor
			// stays at the camera origin.
			FixedJoint joint = vc.this_rigidbody.gameObject.AddComponent<FixedJoint>();
			joint.breakTorque = joint.breakForce = Mathf.Infinity;
			joint.autoConfigureConnectedAnchor = false;
			joint.anchor = new Vector3( .0f, -10 , .0f );

			joint.connectedAnchor = new Vector3( .0f , .0f , .0f );
			joint.connectedBody = cam.rigidbody;

			localGMPlayer.player.SetGodMode(true);
		}
	}

	#region camera managing

	public void SetCameraTarget( Transform tr ) {
		// Reassigning the same target returns early, so camMoveLock is left as it was.
		if (tr == this.currentCameraTarget) return;
		currentCameraTarget = tr;
		camMoveLock = false;
	}

	public void UpdateCamerasPosition( Vector3 tgt_pos, Quaternion tgt_rot ) {
		for (int i = 0; i < cameras.Length; i++) {
			if (cameras[i] != null) {
				cameras[i].position = tgt_pos;
				cameras[i].rotation = tgt_rot;
			}
		}
	}

	#endregion

	#region GUI

	public override void GUISetup( ) {
		FGUIStatusDisplayType[] types = new FGUIStatusDisplayType[] {FGUIStatusDisplayType.Battery, FGUIStatusDisplayType.Health,
																		FGUIStatusDisplayType.Score, FGUIStatusDisplayType.TimeRemaining };

		// The status bar is set up only when both the GUI controller and its status bar exist.
		if (GameController.sceneGUIController != null && GameController.sceneGUIController.statusBar != null) {
			GameController.sceneGUIController.SetupStatusBar(types);
			GameController.sceneGUIController.statusBar.SetupTimer(FGUIStatusDisplayType.TimeRemaining, GameController.timer);
		}
	}

	#endregion

	private void LocalPlayerGUIUpdate( ) {
		// When disableGuiAtStart deactivated the GUI object, isActiveAndEnabled is false and no
		// update is pushed.
		if (GameController.sceneGUIController.isActiveAndEnabled)
			GameController.sceneGUIController.UpdateStatus(FGUIStatusDisplayType.Score, Mathf.RoundToInt(actualAverageFPS));
	}

	private void PrintBadTextures( ) {
		// Logs every loaded Texture2D whose format is neither ETC2 RGB nor ETC2 RGBA8, together
		// with its size.
		Texture2D[] all_textures = UnityEngine.Resources.FindObjectsOfTypeAll<Texture2D>();
		Texture2D tex;
		TextureFormat textFmt;
		string printStr = System.String.Empty;

		Debug.Log("-------- BAD TEXTURES --------");
		for(int i=0;i < all_textures.Length; i++) {
			tex = all_textures[i];
			if (tex) {
				textFmt = tex.format;

				if (textFmt != TextureFormat.ETC2_RGB && textFmt != TextureFormat.ETC2_RGBA8) {
					Debug.Log(tex.ToString() + " -> " + textFmt + " size: " + tex.width + " x " + tex.height);
				}
			}
		}
	}

	#region gamemode rules

	public override void GameModeTimeExpired( ) {
		// The logged average is the midpoint of the lowest and highest window averages, e.g. 30
		// and 60 give 45.
		Debug.LogError("<<<<<<<<<<<< FGameMode GameModeTimeExpired     AVERAGE FPS " + (lowestFps+maxFps)/2f + " Lowest = " + lowestFps + " Max = " + maxFps + " >>>>>>>>>>>>>");

		// Time.frameCount advances on every frame, while totalFramesCount grows only on running
		// frames, so the two FPS figures can differ.
		int actualFrameCount = Time.frameCount - firstFrameTimeInFrames;
		float totalSecondsPassed = Time.unscaledTime - firstFrameTimeIsSeconds;

		float gameFps = (totalFramesCount / totalSecondsPassed);
		float frameCountFps = (actualFrameCount / totalSecondsPassed);
		float drawCallFps = (totalDrawCalls / totalSecondsPassed);
		float drawCallsPerFrame = drawCallFps / gameFps;

		// The previous total is kept before reading the new one, so the difference counts loads
		// since the last expiry, e.g. 120 then 150 gives 30.
		lastTotalLoadedResources = totalLoadedResources;
		totalLoadedResources = ResourcesStreamer.sharedStreamer.TotalLoadedResources;
		int sessionLoadedResources = totalLoadedResources - lastTotalLoadedResources;

		float mediumResourceLoadPerSecond = (float)sessionLoadedResources / totalSecondsPassed;
		float mediumResourcesLoadPerFrame = (float)sessionLoadedResources / (float)totalFramesCount;

		Debug.Log("FPS Debug: <b>Frames Per Second</b>: " + gameFps + " FPS\nTotal frames: " + totalFramesCount + "\nTotal time passed: " + totalSecondsPassed + " sec(s)\n" +
					"Unity Frame Count: " + actualFrameCount + "\nUnity FPS: " + frameCountFps + " FPS");

		Debug.Log("DrawCall Debug: <b>Total DrawCalls</b>: " + totalDrawCalls + "\nDrawCalls Per Second: " + drawCallFps + " DCPS\n" + 
					"DrawCalls per frame: " + drawCallsPerFrame);

		Debug.Log("<b>Session Loaded Resources</b>: " + sessionLoadedResources + "\nmediumResourceLoadPerSecond: " + mediumResourceLoadPerSecond + "\n" + 
					"mediumResourcesLoadPerFrame: " + mediumResourcesLoadPerFrame);

		if (timeoutGameEnd)
			GameModeCompletedBy( this.localGMPlayer.player);
	}

	#endregion

	private float splineDt;
	private float accum;
	private float timeleft;
	private int frames;
	private float nextPrintBadTexTime;

	public override void Update( ) {
		base.Update();

		if (gameStarted && !gameEnded) {

			// Fraction of startTimeoutTime elapsed since PublicStart, e.g. 30 s into a 60 s
			// timeout gives 0.5.
			splineDt = (Time.time - gmStartTime) / startTimeoutTime;
			currentCameraTarget.transform.position = cameraTargetSpline.GetPositionOnSpline(splineDt);
			currentCameraTarget.transform.rotation = cameraTargetSpline.GetOrientationOnSpline( splineDt );

			// Interval ended - update GUI text and start new interval
			if (prevFrameTime <= 0f) {
			}else {

				// Skipped on the first running frame while prevFrameTime is still 0. After that,
				// each frame adds its instantaneous FPS, timeScale / deltaTime, e.g. 1 / 0.02 =
				// 50.
				timeleft -= Time.deltaTime;
				accum += Time.timeScale / Time.deltaTime;
				++frames;

				// Once half a second is used up, the window average is accum / frames, e.g. 25
				// frames summing 1250 gives 50. It then updates the lowest, highest and "Fps"
				// score before the window restarts.
				if (timeleft <= 0.0) {
					actualAverageFPS = (accum / frames);
					if (actualAverageFPS < lowestFps)
						lowestFps = actualAverageFPS;
					localGMPlayer.SetScore("Fps", (accum / frames));

					if ((accum / frames) > maxFps)						
						maxFps = (accum / frames);

					timeleft = 0.5f;
					accum = 0.0F;
					frames = 0;
				}
			}
			
			prevFrameTime = Time.unscaledTime;

			// Timestamps the first counted frame; the totals in GameModeTimeExpired are measured
			// from here.
			if (totalFramesCount == 0) {
				firstFrameTimeIsSeconds = Time.unscaledTime;
				firstFrameTimeInFrames = Time.frameCount;
			}

			totalFramesCount++;

			#region camera effects

			// The camera moves only a fraction of the way toward the spline target each frame,
			// smoothing its motion.
			Vector3 tgt_pos = Vector3.Slerp(cam.thisTransform.position, currentCameraTarget.position, movLerp * Time.deltaTime);
			Quaternion tgt_rot = Quaternion.Slerp(cam.thisTransform.rotation, currentCameraTarget.rotation, rotLerp * Time.deltaTime);

			UpdateCamerasPosition(tgt_pos, tgt_rot);

			#endregion

			LocalPlayerGUIUpdate();
		}
	}
}
