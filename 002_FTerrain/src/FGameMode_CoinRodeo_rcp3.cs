/*
 * Builds one named score, rodeoCoinScore_name, from two sources. Each frame of play, Update adds
 * points to the local player for flying low and fast, and refreshes the Score status display.
 * Coins report through their gameMode field, which SetupRodeoCoins fills, and call OnCoinTrigger
 * to add the coin's bonus from coin_scoreInfos to the player that took it. When the mode
 * completes, the local player's score and the number of coins it took decide which of three
 * achievements are granted.
 */
using UnityEngine;

public class FGameMode_CoinRodeo_rcp3 : FGameMode_rcp
{
	public string rodeoCoinScore_name;
	
	[System.Serializable]
	public class FRodeoCoinScoreInfo
	{
		public int coinId;
		public float score;
	}
	public FRodeoCoinScoreInfo[] coin_scoreInfos;
	/// <summary>
	/// Points per second at maxSpeed_ms or above, scaled down linearly for slower speeds.
	/// </summary>
	public float maxSpeed_ms_Score;
	public float maxFlightHeight = 60f;
	public float minHeightScore = 10f;
	public float minSpeed_ms = 60;
	
	public float maxSpeed_ms = 1300;
	public float difficultyMod_multiplier = 0.5f;
	
	
	public FGameMode_CoinRodeo_coin[] rodeoCoins;
	
	public bool hasRodeoAchievements = false;
	public FAchievementBase [] rodeoAchievement;
	
	public FCheckPointSoundCreator coinSoundCreator;
	
	/// <summary>
	/// Counts the local player's coins, only while hasRodeoAchievements is true. Achievement 0
	/// needs 100.
	/// </summary>
	private int internal_count = 0;
	
	/// <summary>
	/// When the lookup returns null, it is retried each frame.
	/// </summary>
	private FGameModeStat cachedLocalPlayerScore;
	
	/// <summary>
	/// The rounding fraction carried between frames, within plus or minus 0.5.
	/// </summary>
	private float heightScoreRemainder = 0;
	
	
	[ContextMenu ("Gather Rodeo Coins")]
	public void GatherRodeoCoins ()
	{
		rodeoCoins  = gameObject.GetComponentsInChildren<FGameMode_CoinRodeo_coin>();
	}
	
	[ContextMenu ("Setup Rodeo Coins")]
	public void SetupRodeoCoins ()
	{
		// Gathers only when the array is null, so an empty array is kept as it is.
		if(rodeoCoins==null){ GatherRodeoCoins(); }
		if(rodeoCoins!=null){
			for(int i=0; i < rodeoCoins.Length ; i++){
			    	if(rodeoCoins[i]!=null){
			    		rodeoCoins[i].gameMode = this;
			    	}
			}
		}
	}
	
	public override void Start ()
	{
		base.Start ();
		
		// Indices 0 to 2 are completed later, so when enabled the array needs at least three
		// entries.
		if(hasRodeoAchievements){
			for(int i=0; i < rodeoAchievement.Length ; i++){
			    	rodeoAchievement[i].Setup( null , null);
			}
		}
	}
	
	
	public override void Update ()
	{
		base .Update();
		if(gameStarted && !gameEnded){			
			ProcessLocalPlayerHeightScore();
			LocalPlayerGUIUpdate();
		}
	}
	
	
	
	//GUI
	public override void GUISetup ()
	{
		FGUIStatusDisplayType[] displayTypes = new FGUIStatusDisplayType[] {FGUIStatusDisplayType.Battery, FGUIStatusDisplayType.Health, FGUIStatusDisplayType.Score, FGUIStatusDisplayType.TimeRemaining};
		
		if(GameController.sceneGUIController != null && GameController.sceneGUIController.statusBar != null){
			GameController.sceneGUIController.SetupStatusBar(displayTypes);
			GameController.sceneGUIController.statusBar.SetupTimer(FGUIStatusDisplayType.TimeRemaining , GameController.timer);
		}
	}
	
	public void ResetRodeoCoins ()
	{
		if(rodeoCoins!=null){
			for(int i=0; i < rodeoCoins.Length ; i++){
			    	rodeoCoins[i].CoinReset();
			}
		}
	}
	
	// Called when the LocalPlayer requests a retry
	protected virtual void OnRetry ()
	{
		base.OnRetry();
	}
	
	protected void ProcessLocalPlayerHeightScore ()
	{
		//Calculate the draw hipoethetic 
	    if (localGMPlayer!=null && localGMPlayer.vehicle!=null) {
	 		// The cast requires an RCVehicleController. Any other vehicle type throws
	 		// InvalidCastException.
	 		RCVehicleController rcvc = (RCVehicleController)localGMPlayer.vehicle;
	    	
	    	float s=0;
	    	float v=0;
	    	if(rcvc.groundHeight> maxFlightHeight){return;}
	    	if(rcvc.thisRigidbodyVelocityMagnitude<minSpeed_ms){return;}
	    	
	    	s = Mathf.Clamp(rcvc.groundHeight, 0 , maxFlightHeight);
	    	s/= maxFlightHeight; // normalize
	    	// The height term peaks halfway up. Example: maxFlightHeight 60 and height 30 give 0.5
	    	// × 0.5 × minHeightScore, which is 2.5 points per second with the default 10. The term
	    	// falls to 0 at the ground and at 60.
	    	s*= (1-s) *  minHeightScore  * Time.deltaTime;
	    	
	    	v = Mathf.Clamp(rcvc.thisRigidbodyVelocityMagnitude , 0 , maxSpeed_ms);
	    	v/= maxSpeed_ms; // normalize
	    	// Example: 650 m/s against a maxSpeed_ms of 1300 gives half of maxSpeed_ms_Score per
	    	// second.
	    	v *= maxSpeed_ms_Score * Time.deltaTime;
	    	s+= v;
	    	
	    	// Example: with a difficulty that casts to 2 and a multiplier of 0.5, s becomes s + s
	    	// × 2 × 0.5, which doubles it.
	    	s += s * (int)MainController.actualDifficulty * difficultyMod_multiplier ;
	    	
	    	// The fraction left after rounding is carried to the next frame so small values still add up.
	    	s += heightScoreRemainder;
	    	float rounded = Mathf.Round (s);
	    	// Example: at 0.3 per frame, frame 1 adds 0 and keeps 0.3. Frame 2 has 0.6, adds 1 and
	    	// keeps -0.4.
	    	heightScoreRemainder = s - rounded;
	    	s = rounded;
	    	localGMPlayer.AddToScore(rodeoCoinScore_name , s);
	    }
	}

	
	
	
	public void OnCoinTrigger (int cId , FPlayer pl)
	{
		// Coins taken after the game ends add nothing.
		if(gameEnded){return;}
		 FGameModePlayer gmpl = GetGMPlayer(pl);
		 if(gmpl!=null){
		 		// A coin id missing from coin_scoreInfos gives 0, but it still plays the sound,
		 		// shows the message and counts.
		 		float bonus = GetRodeoCoinScore(cId);
		 		gmpl.AddToScore( rodeoCoinScore_name , bonus);
		
		 		if(coinSoundCreator!=null){
		 			coinSoundCreator.coinReached(cId);
		 		}
		 		// Only the local player's coins print the bonus and count toward internal_count.
		 		if(pl.isLocal){
		 			GameController.sceneGUIController.console.PrintDynamicMessage("+ " + Mathf.RoundToInt(bonus), true);
		 			if(hasRodeoAchievements){
			 			internal_count ++ ;	
			 		}
		 		}
		 }
		 else{
		 	Debug.LogError("GameMode CoinRodeo OnCoinTrigger ERROR > gmp is null");
		 }
	}
	
	
	public float GetRodeoCoinScore (int cId)
	{
		if(coin_scoreInfos!=null){
			for(int i=0 ; i < coin_scoreInfos.Length ; i++){
				if(coin_scoreInfos[i].coinId==cId){
					return coin_scoreInfos[i].score;
				}
			}
		}
		return 0;
	}
	
	
	//Update the GUI part with the frequency you want
	void LocalPlayerGUIUpdate ()
	{
		// Looked up lazily, and retried each frame until the score exists.
		if(cachedLocalPlayerScore==null){
			cachedLocalPlayerScore = localGMPlayer.GetScore 	(   rodeoCoinScore_name	 );
		}
		
		if(cachedLocalPlayerScore!=null ){
		    GameController.sceneGUIController.UpdateStatus(FGUIStatusDisplayType.Score , Mathf.RoundToInt(cachedLocalPlayerScore.value));	
		}
	}
	
	
	public  override void GameModeTimeExpired ()
	{
		// When timeoutGameEnd is false, expiry does nothing here.
		if(timeoutGameEnd){
			GameModeCompletedBy(localGMPlayer.player);
		}
	}
	
	
	//When ALL  players completed their lifes,  so the Gaem mode completes
	public override void PlayerFinishedLifes (FPlayer pl)
	{
			// The mode is completed by the local player whatever pl is.
			GameModeCompletedBy(localGMPlayer.player);
	}
	
	//this is called just one time on the client side
	public override void LocalPlayerCompletedGM_Achievements ()
	{
		Debug.Log("LocalPlayer Completed Game Mode Achievement!");
		if(!hasRodeoAchievements){
			return;
		}
		
		// cachedLocalPlayerScore is set by LocalPlayerGUIUpdate during play; fetch it here if no frame ran.
		if(cachedLocalPlayerScore==null && localGMPlayer!=null){
			cachedLocalPlayerScore = localGMPlayer.GetScore(rodeoCoinScore_name);
		}
		// Each threshold is checked on its own, and achievements already completed are skipped.
		// Index 2 needs more than 1000, index 1 needs at least 200000, and index 0 needs 100
		// coins.
		if(cachedLocalPlayerScore!=null && cachedLocalPlayerScore.value>1000 && !rodeoAchievement[2].completed){
			rodeoAchievement[2].Complete(true);
		}
		
		if(cachedLocalPlayerScore!=null && cachedLocalPlayerScore.value>=200000 && !rodeoAchievement[1].completed){
			rodeoAchievement[1].Complete(true);
		}
		
		if(internal_count>=100 && !rodeoAchievement[0].completed){
			rodeoAchievement[0].Complete(true);
		}

	}
}
