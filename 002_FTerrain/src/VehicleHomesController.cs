/*
 * Holds the scene's vehicle spawn homes and registers itself as
 * GameController.vehicleHomesController on Awake. Each home's homeId is its index in the homes
 * array, and AddVehicleHome keeps that rule for new entries. UpdateAvailable rebuilds
 * availableHomes from the non-null entries, and its overloads also build
 * availableHomesForActualVehicle by vehicle type; GetVehicleHome and GetAvailableForLocalPlayer
 * read from those lists, so lookups see only homes present at the last update.
 */
using UnityEngine;

using System.Collections.Generic;
using System.Linq;


public class VehicleHomesController : MonoBehaviour 
{
    public FVehicleHome[] homes;

    public List<FVehicleHome> availableHomes;

    public List<FVehicleHome> availableHomesForActualVehicle;

    #region private

    // this needs to be done because of multiple scenes having more than one VehicleHomeController ( some get destroyed some get lives), the respawn of vehicles is scrambled
    // This assigns to each vehicle home a unique index, so we can respawn the vehicle to the last respawn position ( that was just on a different, possibly destroyed VehicleHomesController
    
    public void AssignIdsToHomes()
    {
        if (homes != null)
        {
            // Null slots are skipped but still use up their index, so ids always equal array
            // positions.
            for (int i = 0; i < homes.Length; i++)
            {
                if (homes[i] != null)
                    homes[i].homeId = i;
            }
        }
    }
    #endregion

    #region unity

    private void Awake()
    {
        GameController.vehicleHomesController = this;
        AssignIdsToHomes();
        UpdateAvailable();
    }
    #endregion

    #region api

    public void AddVehicleHome(FVehicleHome hm)
    {
        // The id is taken from the old array length, which is the new home's index in the extended
        // array; homes already present or null are ignored.
        List<FVehicleHome> homeList = homes.ToList();

        if(hm != null && !homeList.Contains(hm))
        {
            homeList.Add(hm);

            hm.homeId = homes.Length;

            homes = homeList.ToArray();
            UpdateAvailable();
        }
    }

    #endregion
    #region update
    public void UpdateAvailable()
    {
        if(availableHomes == null)
            availableHomes = new List<FVehicleHome>();

        // Cleared and refilled in place, so any caller holding this list sees the new contents.
        availableHomes.Clear();
        for (int i = 0; i < homes.Length; i++)
        {

            if(homes[i] != null)
            {
                availableHomes.Add(homes[i]);
            }
        }
    }

    public void UpdateAvailable(FVehicleType wantedVehicleType)
    {
        UpdateAvailable();
        availableHomesForActualVehicle = new List<FVehicleHome>();

        for (int i = 0; i < availableHomes.Count; i ++)
        {
            // FVehicleType.None keeps every home regardless of what it accepts.
            if(availableHomes[i].CheckVehicle(wantedVehicleType) || wantedVehicleType == FVehicleType.None)
            {
                availableHomesForActualVehicle.Add(availableHomes[i]);
            }
        }
    }

    public void UpdateAvailable(FVehicleType[] wantedVehicleType)
    {
        UpdateAvailable();
        availableHomesForActualVehicle = new List<FVehicleHome>();

        for (int i = 0; i < availableHomes.Count; i++)
        {
            // A null or empty type array, or one whose first entry is None, keeps every home.
            if (availableHomes[i].CheckVehicle(wantedVehicleType) || wantedVehicleType == null || wantedVehicleType.Length ==0 || wantedVehicleType[0] == FVehicleType.None)
            {
                availableHomesForActualVehicle.Add(availableHomes[i]);
            }
        }
    }

    public FVehicleHome GetVehicleHome(string nm)
    {
        // Matches by object name against the last availableHomes list; the first match wins and no
        // match returns null.
        for (int i = 0; i < availableHomes.Count; i++)
        {
            if (availableHomes[i] != null && availableHomes[i].name == nm)
            {
                return availableHomes[i];
            }
        }
        Debug.Log("VehicleHomesController   GetVehicleHome ERROR !!! returning null at request  "+nm);
        return null;
    }

    public List<FVehicleHome> GetAvailableForLocalPlayer()
    {
        // Returns null without a local player; otherwise the homes are filtered by FGameData's
        // vehicle type when the player has a vehicle, or not filtered at all when it has none.
        if (GameController.localPlayer == null)
            return null;

        if (GameController.localPlayer.actualVehicle != null)
        {
            UpdateAvailable(FGameData.actualVehicle.vehicleType);
        }
        else
        {
            UpdateAvailable(FVehicleType.None);
        }

        return availableHomesForActualVehicle;
    }
    #endregion
}
