/*
 * Picks vehicles from the shared catalogue in MainController.gameData.vehicles and spawns them for
 * players. The query methods filter by type, class, name or availability, skip disabled entries,
 * and usually store their list in availableVehicles as well as returning it. Several of them sort
 * the shared array in place, by creationDate or by usedTimes, so the catalogue's order depends on
 * the last query run. LoadVehicle abandons the player's current vehicle and instantiates the
 * prefab. It then hands the prefab to SetupVehicle, which binds the player, moves the vehicle to
 * its home, and for the local player restores the saved color and difficulty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FVehicleHandler : MonoBehaviour {
    /// <summary>
    /// Folder passed to FVehicleInfo.LoadMain when spawning, and used as the Resources path prefix
    /// in LoadPlayerVehicle(string).
    /// </summary>
    public string resourcePath;
    /// <summary>
    /// Overwritten by most queries with the list they return, so it reflects the last query run;
    /// GetAllVehiclesOfType leaves it untouched.
    /// </summary>
    public List<FVehicleInfo> availableVehicles;
    public VehicleController actualPlayerVehicle = null;
    public GameObject loadedVehicleDisplay = null;

    /// <summary>
    /// Upper bound on entries returned by GetAllNewestVehicles; disabled vehicles are skipped and
    /// do not use up the count.
    /// </summary>
    public int newestVehicleListMaxLength = 6;
    /// <summary>
    /// Upper bound on entries returned by GetAllMostPlayedVehicles, counted the same way.
    /// </summary>
    public int mostPlayedVehiclesLength = 6;

    public void Awake() {
        // Publishes this instance through a static field; code reading
        // MainController.vehicleHandler before this Awake runs finds no handler.
        MainController.vehicleHandler = this;
    }

    /// <summary>
    /// Appends matches to the caller's list and returns it, which lets the multi-class overload
    /// gather several classes into one list. Newest, MostPlayed and All go to their own methods
    /// instead and return fresh lists that ignore both result and wantedVehicleType.
    /// </summary>
    public List<FVehicleInfo> GetVehicles(ref List<FVehicleInfo> result, FVehicleType[] wantedVehicleType, FVehicleClass wantedVehicleClass) {
        if (wantedVehicleClass == FVehicleClass.Newest) {
            return GetAllNewestVehicles();
        }

        if (wantedVehicleClass == FVehicleClass.MostPlayed) {
            return GetAllMostPlayedVehicles();
        }

        FVehicleInfo[] vh = MainController.gameData.vehicles;
        // Sorts the shared catalogue itself by ascending creationDate, so matches are added oldest
        // first.
        vh = MainVehicleSort(vh);

        if (wantedVehicleClass == FVehicleClass.All) {
            return GetAllVehicles();
        }
            // A vehicle is added when any requested type matches. The Contains check stops a type
            // listed twice, or a vehicle already gathered for an earlier class, from being added
            // again. Example: types {Car, Car} with one enabled Car of the class give one entry.
            for (int i = 0; i < vh.Length; i++) {
                for (int j = 0; j < wantedVehicleType.Length; j++) {
                    if (vh[i].vehicleType == wantedVehicleType[j] && vh[i].vehicleClass == wantedVehicleClass && !vh[i].disabled && !result.Contains(vh[i])) {
                        result.Add(vh[i]);
                    }
                }
            }

            availableVehicles = result;

            return result;
        }

        /// <summary>
        /// Array.Sort reorders the given array itself and the same reference is returned, so
        /// passing gameData.vehicles reorders the catalogue for every later reader.
        /// </summary>
        public FVehicleInfo[] MainVehicleSort(FVehicleInfo[] vh) {
            Array.Sort(vh, delegate (FVehicleInfo t0, FVehicleInfo t1) { return t0.creationDate.CompareTo(t1.creationDate); });
            return vh;
        }

        /// <summary>
        /// A null or empty classes array falls back to All, and a single class goes to the
        /// two-argument overload. Otherwise each class is merged in order through the ref overload.
        /// </summary>
        public List<FVehicleInfo> GetVehicles(FVehicleType[] wantedVehicleType, FVehicleClass[] classes) {
            if (classes == null || classes.Length < 2) {
                if (classes != null && classes.Length > 0) {
                    return GetVehicles(wantedVehicleType, classes[0]);
                } else {
                    return GetVehicles(wantedVehicleType, FVehicleClass.All);
                }

            }

            List<FVehicleInfo> result = new List<FVehicleInfo>();

            FVehicleInfo[] vh = MainController.gameData.vehicles;

            // A Newest, MostPlayed or All entry returns a new list that replaces what earlier
            // classes gathered; classes after it append to that new list.
            for (int i = 0; i < classes.Length; i++) {
                result = GetVehicles(ref result, wantedVehicleType, classes[i]);
            }

            availableVehicles = result;
            return result;
        }

        /// <summary>
        /// Results follow the order of vc_names, not the catalogue order. Unknown names are
        /// skipped, and a name matching several enabled entries adds each of them.
        /// </summary>
        public List<FVehicleInfo> GetVehicles(string[] vc_names) {
            List<FVehicleInfo> result = new List<FVehicleInfo>();

            FVehicleInfo[] vh = MainController.gameData.vehicles;
            if (Debug.isDebugBuild) {
                Debug.LogError("FGameData  GetVehicles vc_names = " + string.Join("/", vc_names));
            }

            for (int i = 0; i < vc_names.Length; i++) {
                for (int j = 0; j < vh.Length; j++) {
                    if (vh[j].name == vc_names[i] && !vh[j].disabled && !result.Contains(vh[j])) {
                        result.Add(vh[j]);
                    }
                }
            }

            availableVehicles = result;
            return result;
        }
        /// <summary>
        /// Every enabled vehicle, oldest creationDate first.
        /// </summary>
        public List<FVehicleInfo> GetAllVehicles() {
            List<FVehicleInfo> result = new List<FVehicleInfo>();
            FVehicleInfo[] vh = MainController.gameData.vehicles;
            vh = MainVehicleSort(vh);

            for (int i = 0; i < vh.Length; i++) {
                if (!vh[i].disabled && !result.Contains(vh[i])) {
                    result.Add(vh[i]);
                }
            }
            availableVehicles = result;
            return result;
        }

        /// <summary>
        /// Example: with ten enabled entries and a limit of 6, sorted indices 9 down to 4 are
        /// returned, newest first. If index 7 is disabled, indices 9, 8, 6, 5, 4 and 3 are
        /// returned.
        /// </summary>
        public List<FVehicleInfo> GetAllNewestVehicles() {
            List<FVehicleInfo> result = new List<FVehicleInfo>();
            FVehicleInfo[] vh = MainController.gameData.vehicles;
            vh = MainVehicleSort(vh);
            int newVehicleCounter = 0;
            for (int i = vh.Length - 1; i >= 0; i--) {
                // With the ascending sort, walking from the end takes the last newestVehicleListMaxLength
                // enabled entries, the highest creationDate values; disabled ones do not count toward the
                // limit.
                if (newVehicleCounter < newestVehicleListMaxLength) {
                    if (!vh[i].disabled && !result.Contains(vh[i])) {
                        result.Add(vh[i]);
                        newVehicleCounter++;
                    }
                }
                else {
                    break;
                }
            }
            availableVehicles = result;
            return result;
        }

        public List<FVehicleInfo> GetAllMostPlayedVehicles() {
            List<FVehicleInfo> result = new List<FVehicleInfo>();
            FVehicleInfo[] vh = MainController.gameData.vehicles;
            // Also sorts the shared array in place, descending by usedTimes, so the most used come
            // first; this undoes the creationDate order for later readers.
            Array.Sort(vh, delegate (FVehicleInfo t0, FVehicleInfo t1) { return t1.usedTimes.CompareTo(t0.usedTimes); });
            int newVehicleCounter = 0;
            // The list is shorter than mostPlayedVehiclesLength when too few entries are enabled.
            // Array.Sort is not stable, so vehicles with equal usedTimes have no fixed order.
            for (int i = 0; i < vh.Length; i++) {
                if (newVehicleCounter < mostPlayedVehiclesLength) {
                    if (!vh[i].disabled && !result.Contains(vh[i])) {
                        result.Add(vh[i]);
                        newVehicleCounter++;
                    }
                }
                else {
                    break;
                }
            }
            availableVehicles = result;
            return result;
        }

        /// <summary>
        /// Unlike the other queries, it keeps catalogue order, does not sort and does not write
        /// availableVehicles.
        /// </summary>
        public List<FVehicleInfo> GetAllVehiclesOfType(FVehicleType wantedVehicleType) {
            List<FVehicleInfo> result = new List<FVehicleInfo>();
            FVehicleInfo[] vh = MainController.gameData.vehicles;

            for (int i = 0; i < vh.Length; i++) {
                if (vh[i].vehicleType == wantedVehicleType && !vh[i].disabled) {
                    result.Add(vh[i]);
                }
            }
            return result;
        }

        // Use this to load a FPlayer's vehicle
        public VehicleController LoadVehicle(FVehicleInfo res, FPlayer pl, FVehicleHome startPos) {
            if (pl == null) {
                Debug.LogError("Loadvehicle Player is null");
                return null;
            }

            // Any vehicle the player already has is abandoned before the new one is created.
            if (pl.actualVehicle != null) {
                pl.AbandonVehicle(true);
            }

            VehicleController vc;
            // LoadMain receives resourcePath and yields the prefab to instantiate.
            GameObject go = res.LoadMain(resourcePath);

            // Without a home, the instance keeps the prefab's own position and rotation.
            if (startPos != null) {
                vc = ((GameObject)Instantiate(go, startPos.spawnPosition.position, startPos.spawnPosition.rotation)).GetComponent<VehicleController>();
            } else {
                vc = ((GameObject)Instantiate(go)).GetComponent<VehicleController>();

            }

            if (vc) {
                if (vc.netView) {
                    // since we're spawning an vehicle in the player's color, we have to tell
                    // the network layer that this instance is manual so we can handle it manually...
                    vc.netView.HandleAutoReplication(null, FNetView.AutoReplicationMask.Manual);
                } else if (FNetwork.Running) {
                    // Offline, a missing netView is not reported.
                    Debug.LogError("vehicle.netView == null, cannot replicate vehicle!");
                }
            }

            // Binding and placement happen after the replication mode is set.
            SetupVehicle(res, pl, startPos, vc);

            return vc;
        }

        /// <summary>
        /// Every player gets SetPlayer and, when a home is given, CReset to it. Color and
        /// difficulty are restored only for the local player.
        /// </summary>
        public void SetupVehicle(FVehicleInfo res, FPlayer pl, FVehicleHome startPos, VehicleController result) {
        if (pl.isLocal) {
            Debug.Log("SetupVehicle getting " + res.name + "_cl_st    value " + FPlayerPrefs.GetBool(res.name + "_cl_st", true));
            // The "_cl_st" flag defaults to true when unset, so the saved "_cl_" color is used
            // unless the flag was stored false. In that case the prefab's
            // FCustomColorHandlerVehicle default color applies, if that component exists.
            if (FPlayerPrefs.GetBool(res.name + "_cl_st", true)) {
                pl.SetColor(FPlayerPrefs.GetColor(res.name + "_cl_", true));
                Debug.Log("SetupVehicle setting color " + pl.chosenColor.ToString());
            } else {
                FCustomColorHandlerVehicle ch = result.gameObject.GetComponent<FCustomColorHandlerVehicle>();
                if (ch != null) {
                    pl.SetColor(ch.defaultColor);
                }
            }
        }

        result.SetPlayer(pl);

        if (startPos != null) {
            result.CReset(startPos);
        }

        if (pl.isLocal) {
            // Recorded before OnLocalPlayerSpawned, HandleControlMode and the difficulty steps
            // run.
            FGameData.actualVehicle = res;
            GameController.OnLocalPlayerSpawned();
            GameController.HandleControlMode();
            FDifficultyMode newDifficultyMode;

            // Outside arcade physics, the per-vehicle "df_" key takes priority over the shared
            // "df_def" fallback; arcade physics always uses Advanced.
            if (!MainController.arcadePhysics) {
                if (FPlayerPrefs.HasKey("df_" + res.name, true)) {
                    newDifficultyMode = (FDifficultyMode)FPlayerPrefs.GetInt("df_" + res.name, true);
                } else {
                    newDifficultyMode = (FDifficultyMode)FPlayerPrefs.GetInt("df_def", true);
                }
            } else {
                newDifficultyMode = FDifficultyMode.Advanced;
            }
            Debug.Log("SetupVehicle loaded df_" + res.name + "  diffId = " + newDifficultyMode);
            // A negative stored value leaves the current mode unchanged, while the allowed modes
            // and ProcessDifficulty still run.
            if ((int)newDifficultyMode >= 0) {
                MainController.OnDifficultyModeChange(newDifficultyMode, true);
            }
            // The vehicle's supported modes are set after the mode change and before
            // ProcessDifficulty reads them.
            MainController.allowedDifficulties = res.supportedDifficultyModes;
            MainController.ProcessDifficulty();
        }
    }

    // Use this to load the local player's vehicle
    public GameObject LoadPlayerVehicle(string vc) {
        // Logs an error on every call. It then loads the prefab named vc from resourcePath under
        // Resources and places it at the local player's home. A null or empty name returns null
        // after the log.
        Debug.LogError("Should Not be calling this function");
        if (string.IsNullOrEmpty(vc)) {
            return null;
        }

        if (GameController.localPlayer.actualVehicle != null) {
            GameController.localPlayer.AbandonVehicle(true);
        }

        actualPlayerVehicle = ((GameObject)Instantiate(((GameObject)Resources.Load(resourcePath + "/" + vc)))).GetComponent<VehicleController>();
        actualPlayerVehicle.SetPlayer(MainController.localPlayer);

        if (GameController.actualPlayerHome != null) {
            actualPlayerVehicle.CReset(GameController.actualPlayerHome);
        }

        GameController.OnLocalPlayerSpawned();

        return actualPlayerVehicle.gameObject;
    }

    /// <summary>
    /// Load the local player's vehicle
    /// </summary>
    /// <returns>The vehicle game object</returns>
    /// <param name="res">Res.</param>
    public GameObject LoadPlayerVehicle(FVehicleInfo res) {
        // Passes Vector3.zero as the position.
        return LoadPlayerVehicle(res, Vector3.zero);
    }

    /// <summary>
    /// Loads the player vehicle.
    /// DEPRECATED: Use GameController.localPlayer.SpawnVehicle( ) instead!!
    /// </summary>
    /// <returns>The player vehicle game object</returns>
    /// <param name="res">The resource string.</param>
    /// <param name="position">Position to use for the vehicle.</param>
    public GameObject LoadPlayerVehicle(FVehicleInfo res, Vector3 position) {
        Debug.Log("LoadPLayerVehicle");
        // Spawns for the local player at GameController.actualPlayerHome and keeps the controller
        // in actualPlayerVehicle.
        actualPlayerVehicle = LoadVehicle(res, GameController.localPlayer, GameController.actualPlayerHome);

        // After LoadVehicle, the saved per-vehicle difficulty, or the "df_def" fallback, is
        // applied again here through OnDifficultyModeChange.
        FDifficultyMode newDifficultyMode;
        if (FPlayerPrefs.HasKey("df_" + res.name, true)) {
            newDifficultyMode = (FDifficultyMode)FPlayerPrefs.GetInt("df_" + res.name, true);
        } else {
            newDifficultyMode = (FDifficultyMode)FPlayerPrefs.GetInt("df_def", true);
        }
        MainController.OnDifficultyModeChange(newDifficultyMode, true);
        return actualPlayerVehicle.gameObject;
    }

    /// <summary>
    /// Rebuilds availableVehicles in catalogue order from entries whose IsAvailable() is true and
    /// whose type matches; it relies on IsAvailable() rather than the disabled flag.
    /// </summary>
    public void UpdateAvailable(FVehicleType wantedVehicleType) {
        FVehicleInfo[] vh = MainController.gameData.vehicles;

        availableVehicles = new List<FVehicleInfo>();

        for (int i = 0; i < vh.Length; i++) {
            if (vh[i].IsAvailable() && vh[i].vehicleType == wantedVehicleType) {
                availableVehicles.Add(vh[i]);
            }
        }
    }
    /// <summary>
    /// Also requires the main vehicleClass to match; subClasses are not considered.
    /// </summary>
    public void UpdateAvailable(FVehicleType wantedVehicleType, FVehicleClass wantedVehicleClass) {
        FVehicleInfo[] vh = MainController.gameData.vehicles;

        availableVehicles = new List<FVehicleInfo>();

        for (int i = 0; i < vh.Length; i++) {
            if (vh[i].IsAvailable() && vh[i].vehicleType == wantedVehicleType && vh[i].vehicleClass == wantedVehicleClass) {
                availableVehicles.Add(vh[i]);
            }
        }
    }

    /// <summary>
    /// Returns the list object UpdateAvailable just built; a later UpdateAvailable assigns a new
    /// list and leaves this one as it was.
    /// </summary>
    public List<FVehicleInfo> GetAvailable(FVehicleType wantedVehicleType, FVehicleClass wantedVehicleClass) {
        UpdateAvailable(wantedVehicleType, wantedVehicleClass);
        return availableVehicles;
    }

    public List<FVehicleInfo> GetAvailable(FVehicleType wantedVehicleType) {
        UpdateAvailable(wantedVehicleType);
        return availableVehicles;
    }

    /// <summary>
    /// Starts from an empty list, so the result holds only this class's matches, or the special
    /// list for Newest, MostPlayed or All.
    /// </summary>
    public List<FVehicleInfo> GetVehicles(FVehicleType[] wantedVehicleType, FVehicleClass wantedVehicleClass) {
        List<FVehicleInfo> result = new List<FVehicleInfo>();

        return GetVehicles(ref result, wantedVehicleType, wantedVehicleClass);
    }
}
