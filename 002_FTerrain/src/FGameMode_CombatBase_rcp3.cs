using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// Deathmatch/Teamdeathmatch Base Gamemode class
///
public class FGameMode_CombatBase_rcp3 : FGameMode_rcp {
	
	[Header ("Combat Game Mode")]
	public bool allowFriendlyFire = false;
	
	
	public string kScoreNameDeaths = "Deaths";
	public string kScoreNameKills= "Kills";
	public string kScoreNameTeamDeaths = "Team Deaths";
	public string kScoreNameTeamKills = "Team Kills";

    public override void GUISetup ()
	{
		FGUIStatusDisplayType[] displayTypes = new FGUIStatusDisplayType[] {FGUIStatusDisplayType.Battery, FGUIStatusDisplayType.Health,FGUIStatusDisplayType.Addon};
		
		if(GameController.sceneGUIController != null && GameController.sceneGUIController.statusBar != null){
			GameController.sceneGUIController.SetupStatusBar(displayTypes);
		}
		
		Debug.Log("FGameMode GUISetup ", this);
	}
	
	protected override void ParseLevelOptions(FGeneralSetup nullCheckedOptions)
	{
		base.ParseLevelOptions(nullCheckedOptions);
		
		nullCheckedOptions.Get("allowFriendlyFire", ref allowFriendlyFire);
	}
	
	/// <summary>
	/// Sorting by id, which matches join order at this point, spreads players over spawns with each
	/// player's position within its team modulo the team's spawn count.
	/// </summary>
	public override void SetStartPositions ()
	{
		if(players !=null){
			/* When the list of all players is obtained SetStartPositions is auful is called.
			 * The list is sorted by id, because at this point each player's ID corresponds to the join order
			 * and it gives a convenient way to equally distribute players accross the available spawns*/
			players.Sort( 
	 			 		(x0,x1) =>{
	 									return x0.player.id.CompareTo(x1.player.id);
	 							  } 
	 				   );	
			
			Dictionary<FTeamInfo, int> teamSlots = new Dictionary<FTeamInfo, int>();
			for(int i=0 ; i < players.Count ; i++){
				FTeamInfo t = players[i].player.Team;
				// A team with no spawns falls back to the shared startPositionName.
				if(t.startPositions.Length == 0)
				{
					Debug.LogWarning("No start positions for team: "+t);
					players[i].SetStartPosition(startPositionName);
					continue;
				}
				
				// The slot counts players within the team, so teammates take consecutive spawns.
				int slot;
				teamSlots.TryGetValue(t, out slot);
				teamSlots[t] = slot + 1;
				string s = t.startPositions[slot % t.startPositions.Length];
				
				if(Debug.isDebugBuild)
				{
					Debug.Log("<b>Player: "+ players[i].player.PlayerName+"\nStart pos: "+s+"</b>");
				}
				
				players[i].SetStartPosition(s);	
				if(players[i].player.isLocal)
				{
					startPositionName = s;
					// Sign colours depend on startPositionName, so they are set right after the
					// local spawn is chosen.
					AssignColorsToSpawnStrips();
				}
			}
		}
		
		base.SetStartPositions();
	}
	
	public override bool ValidatesHit(FDamage aDamage, FPlayer victim)
	{
		bool result = base.ValidatesHit(aDamage, victim);
		if(result)
		{
 			// A hit with no victim always passes; with friendly fire off, scenario hits and hits
 			// between non-teammates still pass.
 			result = victim == null
			         || allowFriendlyFire;
			if(!result)
			{
				FPlayer attacker = aDamage.Owner;
				result = attacker == GameController.scenarioPlayer
						|| !FTeamInfo.AreTeamMates(attacker, victim);
			}
		}
		return result;
	}
	
	
	public override void VehicleDestroyed (VehicleController victim, FDamage aDamage)
	{
		base.VehicleDestroyed( victim  ,  aDamage);
		
		//owner and victim
		FPlayer owner = aDamage.Owner;
		
		FPlayer victimOwner = victim.player;
		if(victimOwner == null)
		{
			//NPC - not player, so nothing to process
			return;
		}
		
		// attackerStats may be null, so only the enemy-kill branch uses it.
		FGameModePlayer victimStats = GetGMPlayer(victimOwner);
		FGameModePlayer attackerStats = GetGMPlayer(owner);
		
		//No networking
		if(victimStats == null)
		{
			return;
		}
		
		//Type of kill
		if(owner == GameController.scenarioPlayer
		   || owner == victimOwner)
		{
			//Killed by terrain - suicide
			if(Debug.isDebugBuild)
			{
				Debug.Log("Player '"+victimOwner.PlayerName+"' committed suicide!");
			}
			
			FConsole.LogGameMode(""+victimOwner.PlayerName+" crashed");
			
			//Update victim score
			AddToScore(victimStats, kScoreNameDeaths, 1);
			
			//Update team scores
			List<FPlayer> yourTeam = victimOwner.Team.players;
			// The victim's own stats are in the team list, so Team Deaths is raised for every
			// member including the victim.
			foreach(FPlayer teamate in yourTeam)
			{
				AddToScore(GetGMPlayer(teamate), kScoreNameTeamDeaths, 1);
			}
		}
		else if(FTeamInfo.AreTeamMates(owner, victimOwner))
		{
			//Killed by a teamate, ouch!
			if(!allowFriendlyFire)
			{
				// With friendly fire off a team kill should be blocked in ValidatesHit, so
				// reaching here adds no score.
				Debug.LogError("Friendly Fire is off! Rule was not respected!", this);
				return;
			}
			
			if(Debug.isDebugBuild)
			{
				Debug.Log("Player '"+owner.PlayerName+"' team-killed '"+victimOwner.PlayerName+"'");
			}
			
			
			//Update victim score
			AddToScore(victimStats, kScoreNameDeaths, 1);
			
			//Update team scores
			List<FPlayer> yourTeam = victimOwner.Team.players;
			foreach(FPlayer teamate in yourTeam)
			{
				AddToScore(GetGMPlayer(teamate), kScoreNameTeamDeaths, 1);
			}
		}
		else
		{
			//Killed by enemy, yay
			if(Debug.isDebugBuild)
			{
				Debug.Log("Player '"+owner.PlayerName+"' killed '"+victimOwner.PlayerName+"'");
			}
			//Update victim score
			AddToScore(victimStats, kScoreNameDeaths, 1);
			
			//Update team scores
			
			List<FPlayer> yourTeam = victimOwner.Team.players;
			foreach(FPlayer teamate in yourTeam)
			{
				AddToScore(GetGMPlayer(teamate), kScoreNameTeamDeaths, 1);
			}
			
			//Show message
			if(owner.isLocal){
				GameController.sceneGUIController.PrintDynamicMessage( "You shot down "+victimOwner.PlayerName , true ); 
			}else if(victimOwner.isLocal){
				GameController.sceneGUIController.PrintDynamicMessage( "Shot Down by " +owner.PlayerName , true );
			}else{
				FConsole.LogGameMode(""+owner.PlayerName + " killed "+victimOwner.PlayerName+"");
			}
		
			//Update killer score
			AddToScore(attackerStats, kScoreNameKills, 1);
			
			//Update team scores
			
			yourTeam = owner.Team.players;
			foreach(FPlayer teamate in yourTeam)
			{
				AddToScore(GetGMPlayer(teamate), kScoreNameTeamKills, 1);
			}
		}
	}
	
	
	/// Checks the game end conditions
	protected virtual void CheckGameEndConditions ()
	{
	
	}
	
	
	public override void PublicStart ()
	{
		base.PublicStart ();
		
		// The double-tap-fire tip shows on the first three combat starts only.
		int dtf_access_count = FPlayerPrefs.GetInt("DTF_tip" , true);
		if(dtf_access_count <3){
			FGUITipController.TimedToggleTip("DoubleTapFire" , 7);
			dtf_access_count++;
			FPlayerPrefs.SetInt("DTF_tip" , dtf_access_count , true , LorsaVex.GameDatumMergeCondition.Always);
		}
	}
	
	
	//Redefinition from FGameMode
	/// Assigns team to player
	/// Make sure the player already has an ID before calling this method
	protected override void AssignTeamToPlayer(FPlayer player)
	{
		// Humans asking for the default team are spread by id modulo team count: ids 0,1,2 with
		// two teams go to 0,1,0.
		if(player != null && player.IsHumanPlayer)
		{
			FTeamInfo wantedTeam = GetTeam(player.wantedTeamIdentifier);
			if(wantedTeam == defaultTeam)
			{
				//Team assignment, for human players only
				int team = player.id % playerTeams.Length;
				
				//Reassign
				if(Debug.isDebugBuild)
				{
					Debug.Log("<b>Assign Team To Player</b> "+player.PlayerName+" team: "+team);
				}
				
				player.SetTeamID(team, FNetwork.IsServer);
			} 
			else {
				player.SetTeam(wantedTeam, FNetwork.IsServer);
			}
		}
		else
		{
			base.AssignTeamToPlayer(player);
		}
	}
	
	
	public void AssignColorsToSpawnStrips ()
	{
		if(playerTeams == null){return;}
		if(localGMPlayer == null){return;}
		
		for(int i=0; i < playerTeams.Length ; i++){
			for(int j=0; j <playerTeams[i].startPositions.Length ; j++){
				// Colour 0 marks the local player's spawn strip and colour 1 all other team
				// spawns.
				if(playerTeams[i].startPositions[j] == startPositionName){
					if(GameController.vehicleHomesController.GetVehicleHome(startPositionName)!=null){
						// A home that is not a landing strip casts to null and is skipped.
						FVehicleHomeLandingStrip c = GameController.vehicleHomesController.GetVehicleHome( startPositionName	 ) as FVehicleHomeLandingStrip;
						if( c != null && c.airstripSign != null ) {
							c.airstripSign.SetColor(0);
						}
					}
					
				}else{
					if(GameController.vehicleHomesController.GetVehicleHome(playerTeams[i].startPositions[j])!=null){
						FVehicleHomeLandingStrip c = GameController.vehicleHomesController.GetVehicleHome( playerTeams[i].startPositions[j]   ) as FVehicleHomeLandingStrip;
						if( c != null && c.airstripSign != null ) {
							c.airstripSign.SetColor(1);
						}
					}
				}
			}
		}
	}
	
}
