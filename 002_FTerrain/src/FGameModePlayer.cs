/*
 * Per-player state for a game mode. FGameModePlayer spawns or reuses the player's vehicle in
 * Setup, links any FVSAi controller to a race track and its own copy of the track info, and resets
 * the vehicle to homes or world poses. It keeps named FGameModeStat scores and reports every set
 * or add to the current game mode. FGameModePlayerCheckpointInfo records checkpoint times per lap.
 * FPlayerVehicleStats accumulates current, maximum and average speed when ProcessStats is called.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class FGameModePlayerCheckpointInfo {
	public float totalTime;
	public int lap;
	public int checkpointId;
	
	public FGameModePlayerCheckpointInfo(){
		
	}
	
	public FGameModePlayerCheckpointInfo(float tm, int lp, int cpId){
		totalTime = tm;
		lap = lp;
		checkpointId = cpId;
	}
}

//calculates statistics about the vehicle (speed for example)

[System.Serializable]
public class FPlayerVehicleStats {
	
	public float maxSpeed;
	public float averageSpeed;
	/// <summary>
	/// Counts samples since CReset. The average is taken per call, not per second, so it depends on
	/// how often UpdateStats runs.
	/// </summary>
	private int averageCounter;
	public float actualSpeed;
	
	private float totalSpeed;
	
	public void UpdateStats(VehicleController vc){
		if(vc == null)
			return;
		actualSpeed = vc.thisRigidbodyVelocityMagnitude;
		if(actualSpeed > maxSpeed)
			maxSpeed = actualSpeed;
		totalSpeed += actualSpeed;
		averageCounter++;
		// Example: samples 10, 20 and 30 give totalSpeed 60 over 3 calls, so averageSpeed is 20
		// and maxSpeed is 30.
		averageSpeed = totalSpeed / averageCounter;
	}
	
	public void CReset(){
		totalSpeed = 0;
		maxSpeed = 0;
		averageCounter = 0;
		averageSpeed = 0;
	}
}

[System.Serializable]
public class FGameModePlayer{
	public FPlayer player;
	public VehicleController vehicle;
	public string startPositionName;
	public int startPosition_posId = -1;
	public FVehicleHome startPosition;
	public Color wantedColor;
	public bool overrideColor;
	public string vehicleName;
	public FVehicleInfo vehicleRes;
	
	public bool hasCompletedGM;
	public bool hasFailedGM;
	public int rank = -1;
	public List<FGameModeStat> scores;
	public List<FGameModePlayerCheckpointInfo> checkpointInfos;
	public int actualLap;
	public int actualCheckpointId = -1;
	public int nextCheckpointId;
	public FTimer mainTimer;
	public float bestLap;
	
	public bool coldFusionMode;
	
	//ai team checkpoints
	public FVSAi aiCnt;
	public FRaceTrack raceTrack;
	public FAiTrackInfo trackInfo;
	
	//statistics
	public FPlayerVehicleStats vehicleStats;
	
	/// <summary>
	/// The cfm argument sets cold fusion on the vehicle battery. Setup also resets
	/// actualCheckpointId to -1 and replaces checkpointInfos with an empty list, so calling it
	/// again drops recorded checkpoints.
	/// </summary>
	public virtual void Setup(bool cfm = false){
		if(player == null){
			Debug.LogWarning("FGameModePlayer Player is NuLL!!!");
		}
		if(player != null && overrideColor){
			player.SetColor(wantedColor);
		}
		
		//be sure that the home has been set
		if(!string.IsNullOrEmpty(startPositionName) && startPosition == null){
			startPosition = GameController.vehicleHomesController.GetVehicleHome(startPositionName);
		}
		
		coldFusionMode = cfm;
		
		actualCheckpointId = -1;
		checkpointInfos = new List<FGameModePlayerCheckpointInfo>();
		
		//create the vehicle if it doesn't exist
		if(vehicle == null){
			// Vehicles are spawned only for the local player, or for AI players on the server.
			// Other players keep a null vehicle here.
			if(player != null && (player.isLocal || (player.isAi && FNetwork.IsServer))){
				// When no vehicle resource is set, it is resolved from vehicleName through
				// FGameData. If neither is set, an error is logged and nothing spawns.
				if(vehicleRes == null || string.IsNullOrEmpty(vehicleRes.name)){
					if((vehicleRes == null || string.IsNullOrEmpty(vehicleRes.name)) && !string.IsNullOrEmpty(vehicleName)){
						vehicleRes = FGameData.instance.GetVehicle(vehicleName);					
					}
				}
				//spawn vehicle?
				if(vehicleRes != null && !string.IsNullOrEmpty(vehicleRes.name)){
					vehicle = MainController.vehicleHandler.LoadVehicle(vehicleRes, player, startPosition);
				}else{
					Debug.LogError("FGameModePlayer setup... no vehicle to spawn");
				}
			}
		}
		
		// Applies to spawned and preassigned vehicles alike, so the battery's cold fusion always
		// matches cfm.
		if(vehicle != null)
			vehicle.battery.coldFusion = coldFusionMode;
		
		//ai
		if(aiCnt == null && player != null){
			aiCnt = player.gameObject.GetComponent<FVSAi>();
		}
	
		if(aiCnt != null){
			aiCnt.actualPath = raceTrack;
			
			//track data
			if(trackInfo == null){
				// Without trackInfo, Setup returns here, so PlayerSetup and ResetPath never run
				// for this AI.
				Debug.LogError("FGameModeAiPlayer trackInfo is NULL");
				return;
			}
			
			//create an instance
			//search for the gmaietrack object
			FGameModeAiRace aiR =  UnityEngine.Object.FindObjectOfType(typeof(FGameModeAiRace)) as FGameModeAiRace;
			// Each AI gets its own instantiated copy of trackInfo, parented under the
			// FGameModeAiRace object when one is found.
			FAiTrackInfo tr = UnityEngine.Object.Instantiate(trackInfo) as FAiTrackInfo;
			if(tr == null){
				Debug.LogError("FGameModeAiPlayer trackInfo instantiate FAILED for AI "+aiCnt.name);
			}else{
				aiCnt.trackInfo = tr;
			}
			if(aiR == null){
				Debug.LogError("FGameModeAiPlayer: FGameModeAiRace NOT FOUND in current scene");

			}else{
				tr.gameObject.transform.parent = aiR.transform;
			}
			
			//start from the beginning
			aiCnt.PlayerSetup(player); //this needs to be afted a path has been set
			aiCnt.ResetPath();
		}
	}
	
	public void ToggleAI(bool st){
		if(aiCnt != null){
			// aiLock is the inverse of st: ToggleAI(true) clears the lock.
			aiCnt.aiLock = !st;
		}
	}
	
	public virtual void SetStartPosition(string sp){
		startPositionName = sp;
		startPosition = GameController.vehicleHomesController.GetVehicleHome(startPositionName);
		ResetVehicle();
	}
	
	public virtual void ResetVehicle(bool atStartPosition = true){
		if(vehicle != null){
			if(!atStartPosition){
				vehicle.CReset();
			}else{
				vehicle.CReset(startPosition);
			}
		}
	}
	
	public virtual void ResetVehicle(Vector3 wPos, Quaternion wRot = default(Quaternion)){
		
		// An omitted rotation arrives as the all-zero default, which is not a valid rotation, so
		// it is replaced with identity.
		if(wRot == default(Quaternion)){
			wRot = Quaternion.identity;
		}
		
		if(vehicle != null){
			// A zero position is treated as no target and calls the parameterless CReset.
			if(wPos == Vector3.zero){
				vehicle.CReset();
			}else{
				vehicle.CReset(wPos, wRot);
			}
		}
	}
	
	//reset check point infos
	public virtual void ClearCheckpointInfos(){
		checkpointInfos.Clear();
	}
	
	/// <summary>
	/// Returns the first entry matching both lap and checkpoint id, or null if there is none.
	/// </summary>
	public FGameModePlayerCheckpointInfo GetCheckpointInfo(int id, int lp){
		if(checkpointInfos != null && checkpointInfos.Count > 0){
			for(int i = 0; i< checkpointInfos.Count; i++){
				if(checkpointInfos[i].lap == lp && checkpointInfos[i].checkpointId == id){
					return checkpointInfos[i];
				}
			}
		} return null;
	}
	
	/// <summary>
	/// Starts the vehicle
	/// </summary>
	public virtual void StartVehicle(){
		// Only non-AI players' vehicles are started here; ToggleVehicle has no such check.
		if(vehicle != null && player != null && !player.isAi){
			vehicle.ToggleVehicle(true);
		}
	}
	
	/// <summary>
	/// enables or disables the vehicle
	/// </summary>
	public virtual void ToggleVehicle(bool st){
		if(vehicle != null){
			vehicle.ToggleVehicle(st);
		}
	}
	

	//statistics
	public virtual FGameModeStat GetScore(string nm){
		if(scores != null){
			for(int i=0; i< scores.Count; i++){
				if(scores[i].name == nm){
					return scores[i];
				}
			}
		} return null;
	}
	
	/// <summary>
	/// Updates every entry with this name and fires OnScoreSet for each one. Unknown names are
	/// ignored; AddScore creates them.
	/// </summary>
	public virtual void SetScore(string nm, float vl){
		if(scores != null){
			for(int i=0; i< scores.Count; i++){
				if(scores[i].name == nm){
					scores[i].value = vl;
					OnScoreSet(nm, vl);
				}
			}
		}
	}
	
	/// <summary>
	/// Each change is forwarded to the global GameController.gameMode.
	/// </summary>
	protected virtual void OnScoreSet(string nm, float vl){
		GameController.gameMode.OnGMPlayerScoreSet(this, nm, vl);
	}
	
	public virtual void AddToScore(string nm, float vl){
		if(scores != null){
			for(int i=0; i< scores.Count; i++){
				if(scores[i].name == nm){
					scores[i].value += vl;
					// OnScoreSet receives the added amount, not the new total. For example, adding
					// 5 to 10 stores 15 but reports 5.
					OnScoreSet(nm, vl);
				}
			}
		}
	}
	
	public virtual bool ScoreExists(string nm){
		if(scores != null){
			for(int i=0; i< scores.Count; i++){
				if(scores[i].name == nm){
					return true;
				}
			}
		} 
		return false;
	}
	
	public virtual void AddScore(string nm, float vl, int mask = 0, FGameModeScoreType tp = FGameModeScoreType.SimpleInt){
		if(scores == null){
			scores = new List<FGameModeStat>();
		}
		
		// Creates the entry if it is missing and otherwise acts as SetScore, so mask and type
		// apply only on creation.
		if(! ScoreExists(nm)){
			scores.Add(new FGameModeStat(nm, vl, mask, tp));
			OnScoreSet(nm, vl);
		}else{
			SetScore(nm, vl);
		}
		
	}
	
	public virtual List<FGameModeStat> GetScoresWithMask (int id){
		List<FGameModeStat> st = new List<FGameModeStat>();
		if(scores != null){
			for(int i=0; i< scores.Count; i++){
				// Uses an exact match on typeMask, not a bitwise test. An empty list is returned
				// when nothing matches.
				if(scores[i].typeMask == id){
					st.Add(scores[i]);
				}
			}
		}
		return st;
	}
	
	public void ResetStats(){
		if(vehicleStats == null){
			vehicleStats = new FPlayerVehicleStats();
		}
		
		vehicleStats.CReset();
	}	
	
	//call this in a loop to update the stats
	public void ProcessStats(){
		// Reads speed from player.actualVehicle, not from the vehicle field, and does nothing
		// while vehicleStats is null.
		if(vehicleStats != null && player != null && player.actualVehicle != null){
			vehicleStats.UpdateStats(player.actualVehicle);
		}
	}
}
