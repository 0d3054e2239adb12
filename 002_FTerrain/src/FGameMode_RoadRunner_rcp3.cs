/*
 * Scores the local player for flying low and fast over the road layer, recharges the battery near
 * the ground, and ends the mode after too long off-road once a road has been reached. Each running
 * Update first lets ProcessLocalPlayerHeightScore detect road entry or exit and add score.
 * LocalPlayerGUIUpdate then shows the score and the off-road countdown, and Update finishes the
 * mode when that countdown reaches zero. EnteredRoad, ExitedRoad and FirstRoadEntrance hold the
 * road state, and PublicStart resolves the layer and clears the cached vehicle.
 */
using UnityEngine;

public class FGameMode_RoadRunner_rcp3 : FGameMode_rcp {

	public string roadLayerName = "Roads";
	public float maxFlightHeight = 60;
	public float minHeightScore = 10;
	public float minSpeed_ms = 60;
	public float maxSpeed_ms = 1300;
	/// <summary>
	/// At the default 0, speed adds nothing to the score.
	/// </summary>
	public float maxSpeed_ms_Score = 0;
	public float maxRechargeRate = 10;
	public float maxRechargeHeight = 20;
	public float minRechargeHeight = 1;

	public float difficultyMod_multiplier = 0.5f;
	public string roadRunner_scoreName;
	public float outOfRoadMaxTime = 5;
	public bool firstRoadEntrance;
	public bool onRoad;

	public bool hasScoreAchievement;
	public float minScoreForAchievemnt;
	public FAchievementBase scoreAchievement;

	protected int roadLayer;
	/// <summary>
	/// Whole seconds left off-road; -1 while on a road.
	/// </summary>
	private int remTime;
	private int prevRemTime;
	private FGameModeStat cachedLocalPlayerScore;
	private float pendingScore;

	private RCVehicleController vc;
	private float roadExitTime;
	private bool enteringFirstTime;

	public override void Update( ) {
		base.Update();
		if (gameStarted && !gameEnded) {
			ProcessLocalPlayerHeightScore();
			LocalPlayerGUIUpdate();

			// No timeout applies until a road has been reached once.
			if (!onRoad && firstRoadEntrance && remTime <= 0) {
				GameController.sceneGUIController.comicBubble.ForceHideBubble();
				GameModeCompletedBy(this.localGMPlayer.player);
			}
		}
	}

	public override void GUISetup( ) {
		FGUIStatusDisplayType[] types = new FGUIStatusDisplayType[] {FGUIStatusDisplayType.Battery, FGUIStatusDisplayType.Health,
																		FGUIStatusDisplayType.Score };

		if (GameController.sceneGUIController != null && GameController.sceneGUIController.statusBar != null) {
			GameController.sceneGUIController.SetupStatusBar(types);
		}

		GameController.sceneGUIController.UpdateStatus(FGUIStatusDisplayType.Score, 0);

		if (hasScoreAchievement)  {
			scoreAchievement.Setup();
		}
	}

	private void LocalPlayerGUIUpdate( ) {
		if (cachedLocalPlayerScore == null)
			cachedLocalPlayerScore = this.localGMPlayer.GetScore(roadRunner_scoreName);

		if (cachedLocalPlayerScore != null)
			GameController.sceneGUIController.UpdateStatus(FGUIStatusDisplayType.Score, Mathf.RoundToInt(cachedLocalPlayerScore.value));

		if (!onRoad && firstRoadEntrance) {
			// E.g. with outOfRoadMaxTime 5, leaving 1.2 s ago gives CeilToInt(3.8) = 4. The bubble
			// is reshown only when this integer changes, with "Gui16" used from 3 down.
			remTime = Mathf.CeilToInt(outOfRoadMaxTime - (Time.time - roadExitTime));
			if (remTime != prevRemTime) {
				if (remTime <= 3)
					GameController.sceneGUIController.comicBubble.ShowBubble("Get back over a road !\nTime LEFT : " + remTime, null, -1, "Gui16");
				else
					GameController.sceneGUIController.comicBubble.ShowBubble("Get back over a road !\nTime LEFT : " + remTime, null, -1, "x");
			}

			prevRemTime = remTime;
		}
	}

	protected void ProcessLocalPlayerHeightScore( ) {
		if (this.localGMPlayer != null && this.localGMPlayer.vehicle != null ) {
			// Cached on first use and cast to RCVehicleController; PublicStart clears it so a new
			// vehicle is picked up.
			if (!vc)
				vc = (RCVehicleController)this.localGMPlayer.vehicle;

			float score = 0;
			float speedScore = 0;

			// All three conditions are strict, so flying at exactly minSpeed_ms does not count.
			if (vc.groundHeight < maxFlightHeight && vc.thisRigidbodyVelocityMagnitude > minSpeed_ms && vc.lastGroundLayer == roadLayer) {
				if (!firstRoadEntrance)
					FirstRoadEntrance();

				if (!onRoad)
					EnteredRoad();

				if (vc.groundHeight < maxRechargeHeight) {
					// E.g. max 20, min 1 and ground 5: clamp(4) = 4, so (20 − 4) / 20 = 0.8 and
					// rate 10 recharges 8. At ground height 1 or below the factor is 1.
					float elevationT = (maxRechargeHeight - Mathf.Clamp(vc.groundHeight - minRechargeHeight, 0, maxRechargeHeight)) / maxRechargeHeight;
					vc.battery.Recharge(maxRechargeRate * elevationT);
				}

				score = Mathf.Clamp(vc.groundHeight, 0, maxFlightHeight);

				score = score / maxFlightHeight;

				// This parabola peaks at half of maxFlightHeight, e.g. 30 of 60 gives 0.5 × 0.5 ×
				// 10 = 2.5 per second, and is 0 at ground level and at the ceiling.
				score = score * (1 - score) * minHeightScore;

				score *= Time.deltaTime;

				speedScore = Mathf.Clamp(vc.thisRigidbodyVelocityMagnitude, 0, maxSpeed_ms);
				speedScore = speedScore / maxSpeed_ms;
				speedScore *= maxSpeed_ms_Score;
				speedScore *= Time.deltaTime;

				score += speedScore;

				// Roll angles strictly between 90 and 270 degrees double the score.
				if (vc.this_transform.localEulerAngles.z > 90) {
					if (vc.this_transform.localEulerAngles.z < 270)
						score *= 2;
				} 

				// The difficulty value cast to int scales the bonus, e.g. difficulty 2 × 0.5
				// doubles the score.
				score += score * ((int)MainController.actualDifficulty * difficultyMod_multiplier);

				// Per-frame amounts are accumulated and only whole points are added, so small
				// per-frame scores are kept.
				pendingScore += score;
				score = Mathf.Floor(pendingScore);
				pendingScore -= score;

				this.localGMPlayer.AddToScore(roadRunner_scoreName, score);
			} else {
				// Before the first road entrance, leaving the conditions changes nothing.
				if (!firstRoadEntrance)
					return;
				if (onRoad)
					ExitedRoad();
			}
		}
	}

	private void EnteredRoad( ) {
		onRoad = true;
		// Different sentinels make the first countdown value after leaving the road differ from
		// prevRemTime, so its bubble always shows.
		remTime = -1;
		prevRemTime = -2;

		// During the opening three-second message, re-entering the road does not hide the bubble.
		if (!enteringFirstTime)
			GameController.sceneGUIController.comicBubble.ForceHideBubble();
	}

	private void ExitedRoad( ) {
		onRoad = false;
		roadExitTime = Time.time;
		// The countdown starts at the full whole-second allowance.
		remTime = Mathf.CeilToInt(outOfRoadMaxTime);
	}

	private void FirstRoadEntrance( ) {
		firstRoadEntrance = true;
		enteringFirstTime = true;

		GameController.sceneGUIController.comicBubble.ShowBubble("The Run has Begun !", null, 3, "Gui13");

		gameModeMusic.Play();

		// Invoked by method name, so renaming EnteringFirstTimeEnd breaks it without a compile
		// error.
		Invoke("EnteringFirstTimeEnd", 3);
	}

	private void EnteringFirstTimeEnd( ) {
		if (onRoad)
			GameController.sceneGUIController.comicBubble.ForceHideBubble();

		enteringFirstTime = false;
	}

	public override void PublicStart( ) {
		vc = null;
		GameController.sceneGUIController.UpdateStatus(FGUIStatusDisplayType.Score, 0);
		base.PublicStart();
		// NameToLayer returns -1 when no layer has this name.
		roadLayer = LayerMask.NameToLayer(roadLayerName);

		GameController.sceneGUIController.comicBubble.ShowBubble("Fly over a road below " + FUnitConverter.GeneralMeasureConvert(6, MeasureUnits.Meter, MainController.wantedMeasureUnit, false) + " " +
																	MainController.wantedMeasureUnit, null, -1, null);
	}

	public override void GameModeCompletedBy( FPlayer player ) {
		base.GameModeCompletedBy(player);

		// The achievement needs a score strictly above the threshold.
		if (player.isLocal && hasScoreAchievement && this.localGMPlayer.GetScore(roadRunner_scoreName).value > minScoreForAchievemnt) {
			scoreAchievement.Complete();
		}
	}

	public override void PlayerFinishedLifes(FPlayer pl) {
		// Running out of lives ends the mode as completed by that player.
		GameModeCompletedBy(pl);
		Debug.LogWarning("PLayer Dead !!");
	}
}
