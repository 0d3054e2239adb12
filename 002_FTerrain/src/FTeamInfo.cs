using System;
using UnityEngine;
using System.Collections.Generic;
#pragma warning disable 1591

/// <summary>
/// Referer: This is used by FGameMode class 
/// The class is used for teams randomly generated in GTDM4TDM mode
/// I'm not sure we want to use this 
/// Probably necessary to re-think a core structure for this 
/// This class is directly serializable because we use it as a subclass for FGameMode
/// </summary>
[Serializable]
public class FTeamInfo
{
    public const int NoTeamId = -1;
    public const string kDefaultIdentifier = "default";
    /// <summary>
    /// When the game mode brings the entire team before the reset point
    /// </summary>
    public bool failedGameMode;
    /// <summary>
    /// When the game mode brings the entire team after the reset point
    /// </summary>
    public bool succeededGameMode;

    /// <summary>
    /// Shared empty team; its id stays NoTeamId, so it is never a teammate of anyone.
    /// </summary>
    public static readonly FTeamInfo NoTeam = new FTeamInfo();

    public int tickets;
    protected int m_id = NoTeamId;

    /// <summary>
    ///  Name of the team. Use GetTeamName(teamId) to retrieve a team's name while in a gamemode. Otherwise this projects the value
    /// </summary>
    public string name = "No Team";
    public string identifier = kDefaultIdentifier;
    public int id
    {
        get { return m_id; }
    }
    public Color color = Color.white;
    public string[] startPositions = new string[0];
    public int startTickets = 5;
    public List<FPlayer> players = new List<FPlayer>(4);

    public static bool AreTeamMates(FPlayer playerA, FPlayer playerB)
    {
        // The same player counts as its own teammate, even the scenario player or null.
        if (playerA == playerB) return true;
        // The scenario player is never on a team with anyone else.
        if (playerA == GameController.scenarioPlayer || playerB == GameController.scenarioPlayer) return false;
        if (playerA == null || playerB == null) return false;

        return AreTeamMates(playerA.teamId , playerB.teamId) ;
    }

    public static bool AreTeamMates(int teamIdA, int teamIdB)
    {
        // Equal ids are teammates only when they are a real team; two NoTeamId players are not.
        return teamIdA == teamIdB && teamIdA != NoTeamId;
    }

    public override string ToString()
    {
        return string.Format("{0} (id: {1} ident: {2})", name, id, identifier);
    }



    /// <summary>
    /// With a null owner the id is left unchanged and no vehicle homes get this team.
    /// </summary>
    public void GameModeSetup(int aTeamId , FGameMode owner )
    {
		if(owner == null) {
			return ;	
		}
        m_id = aTeamId;

        for (int i = 0; i < startPositions.Length; i++)
        {
            // Each start position names a vehicle home; homes that are not found are logged and
            // skipped.
            FVehicleHome home = GameController.vehicleHomesController.GetVehicleHome(startPositions[i]);
            if (home == null)
            {
                Debug.LogWarning("Vehicle home " + startPositions[i] + " not found", owner);
            }
            else
            {
                home.Team = this;
            }
        }
    }
}
