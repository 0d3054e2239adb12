/*
 * Holds the game's catalogue of scenarios, vehicles and addons, along with the player's current
 * pick of scenario, game mode, track and vehicle. FGameItemBase is the shared item shape. Its
 * Setup stores a root path and refreshes purchase, lock and use-count state, and its load methods
 * fetch the display and main resources relative to that path. FGameLock decides availability from
 * a saved bool or int, with a separate save key under arcade physics. FGameData registers itself
 * in Awake and runs SetupStuff when account data loads. It keeps the current pick in static fields
 * that the Set methods write and the UI list methods read.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[System.Serializable]
public class FGameItemBase
{
	public string		name,description;
	
	
	/// <summary>
	/// The Newest sort orders by creationDate ascending, so smaller values come first; the Priority
	/// sort orders by sortPriority descending.
	/// </summary>
	public	int			creationDate,
						sortPriority;
	public	int			maskId;	// for map masks
	/// <summary>
	/// Refreshed from FPlayerPrefs in UpdateData under infoSaveSuffix + "_usedCnt"; stays as it is
	/// when infoSaveSuffix is null.
	/// </summary>
	public	int			usedTimes;
	
	public string		infoSaveSuffix;
	public	bool		disabled;
	
	public FGameItemType				type;
	
	public	FResource	displayResource;
	[HideInInspector]
	public	GameObject	displayGO;
	
	/// <summary>
	/// Written by Setup and by every load overload that takes a path; the parameterless loads use
	/// whatever was stored last, so before either has run it is null. The copy constructor does not
	/// carry it over.
	/// </summary>
	string	rootPath;
	
	public	FResource	mainResource;
	[HideInInspector]
	public GameObject	mainGO;
	
	
	public bool notAvailableInArcade;
	public bool notAvailableInRealistic;
	
	public FResource		arcadeModeResource;
	public bool				useArcadeModeLock;
	public	FGameLock		arcadeModeLock;
	
	
	[SerializeField] 
	public FSingleDataInfo[]  data_info;
	
	public	FInAppItemHandler	inApp;
	
	public	FGameLock			gameLock;
	
	public	float			difficulty;
	
	public bool availableInMultiplayer;
	public FGameItemMultiplayerType multiplayerType;

    public FGameItemBase ()
    {
		
	}
	
	/// <summary>
	/// Scalar fields are assigned directly, while the resources, each data_info entry, inApp and
	/// gameLock are rebuilt through their own copy constructors. Fields not assigned here keep
	/// their defaults, for example creationDate, rootPath, the loaded GameObjects and the
	/// arcade-mode fields.
	/// </summary>
	public FGameItemBase (FGameItemBase or)
	{
		name = or.name;
		description = or.description;
		sortPriority = or.sortPriority;
		maskId = or.maskId;
		usedTimes = or.usedTimes;
		infoSaveSuffix = or.infoSaveSuffix;
		
		disabled = or.disabled;
		
		type = or.type;
		
		displayResource = new FResource(or.displayResource);
		mainResource = new FResource(or.mainResource);
		
		// A null source array leaves data_info null rather than producing an empty array.
		if(or.data_info != null)
		{
			data_info = new FSingleDataInfo[or.data_info.Length];
			for(int ii = 0; ii < or.data_info.Length; ii ++)
			{
				data_info[ii] = new FSingleDataInfo(or.data_info[ii]);
			}
		}
		
		inApp = new FInAppItemHandler(or.inApp);
		gameLock = new FGameLock(or.gameLock);
		
		difficulty = or.difficulty;

        availableInMultiplayer = or.availableInMultiplayer;
        multiplayerType = or.multiplayerType;
	}
	
	public override string ToString ()
	{
		return name;
	}
	
    /// <summary>
    /// Stores the root path for later loads, hands this item to inApp, then refreshes state through
    /// UpdateData; inApp and gameLock must be non-null or this throws.
    /// </summary>
    public virtual void Setup(string rt)
    {
		rootPath = rt;
        inApp.Setup( this );
		UpdateData();
    }
	
	/// <summary>
	/// The bool returned by CheckLock is discarded here; only its side effect of refreshing
	/// gameLock.actualLockState remains.
	/// </summary>
	public virtual void UpdateData()
	{
		inApp.CheckPurchase();
		gameLock.CheckLock();
		
		if(infoSaveSuffix != null) {
			// Passes true in the position where FGameLock passes its userRelative flag.
			usedTimes = FPlayerPrefs.GetInt( infoSaveSuffix + "_usedCnt", true );
		}
	}
	
	// loads the display only, to instantiate special menus but not the whole full object
	public virtual GameObject LoadDisplay(string rt)
	{
		rootPath = rt;
		return LoadDisplay();
	}
	
	/// <summary>
	/// Synchronous load; the explicit cast throws InvalidCastException if the loaded object is not
	/// a GameObject, and any earlier displayGO reference is replaced.
	/// </summary>
	public virtual GameObject LoadDisplay()
	{
		displayGO = (GameObject)displayResource.Load(rootPath);
		return displayGO;
	}
	
	public virtual void LoadDisplayAsyncSimple(Action<UnityEngine.Object> del, string rt)
	{
		rootPath = rt;
		LoadDisplayAsyncSimple(del);
	}
	
	/// <summary>
	/// Only the caller's delegate is registered, so unlike LoadDisplayAsync this never sets
	/// displayGO.
	/// </summary>
	public virtual void LoadDisplayAsyncSimple(Action<UnityEngine.Object> del)
	{
		List<Action<UnityEngine.Object>> tmp = new List<Action<UnityEngine.Object>>();
		tmp.Add(del);
		displayResource.LoadAsync(tmp, rootPath);
		
		
	}
	
	
	public virtual void LoadDisplayAsync(Action<UnityEngine.Object> del, string rt)
	{
		rootPath = rt;
		LoadDisplayAsync(del);
	}
	
	/// <summary>
	/// The caller's delegate goes into the list first and DisplayAsyncLoaded second; both are
	/// handed to LoadAsync in that order.
	/// </summary>
	public virtual void LoadDisplayAsync(Action<UnityEngine.Object> del)
	{
		List<Action<UnityEngine.Object>> tmp = new List<Action<UnityEngine.Object>>();
		tmp.Add(del);
		tmp.Add(DisplayAsyncLoaded);
		displayResource.LoadAsync(tmp, rootPath);
	}
	
	/// <summary>
	/// Ignores obj and asks displayResource for a fresh instance; once displayGO is set, whether by
	/// an earlier completion or by LoadDisplay, later completions keep the existing object.
	/// </summary>
	public virtual void DisplayAsyncLoaded(UnityEngine.Object obj)
	{
		if(displayGO != null) return;
		displayGO = displayResource.Instantiate() as GameObject;
	}
	
	/// <summary>
	/// Drops the reference first, then releases the resource; a null displayResource is tolerated.
	/// </summary>
	public virtual void UnloadDisplay()
	{
		if(displayGO != null)
			displayGO = null;
		
		if(displayResource != null)
			displayResource.Unload();
	}
	
	
	
	
	public virtual GameObject LoadMain(string rt)
	{
		rootPath = rt;
		return LoadMain();
	}
	
	/// <summary>
	/// Same cast rule as LoadDisplay: a non-GameObject result throws.
	/// </summary>
	public virtual GameObject LoadMain()
	{		
		mainGO = (GameObject)mainResource.Load(rootPath);
		return mainGO;	
	}
	
	
	public virtual void LoadMainAsync(Action<UnityEngine.Object> del, string rt)
	{
		rootPath = rt;
		LoadMainAsync(del);
	}
	
	public virtual void LoadMainAsync(Action<UnityEngine.Object> del)
	{	
		List<Action<UnityEngine.Object>> tmp = new List<Action<UnityEngine.Object>>();
		tmp.Add(del);
		tmp.Add(MainAsyncLoaded);
		
		mainResource.LoadAsync(tmp, rootPath);
	}
	
	/// <summary>
	/// Unlike DisplayAsyncLoaded, stores the loaded object itself; the as-cast turns a
	/// non-GameObject into null instead of throwing, and the first stored object wins.
	/// </summary>
	public virtual void MainAsyncLoaded(UnityEngine.Object obj)
	{
		if(mainGO != null) return;
		mainGO = obj as GameObject;
	}
	
	public virtual void UnloadMain()
	{
		if(mainGO != null) 
			mainGO = null;
			
		if(mainResource != null)
			mainResource.Unload();
	}
	
	
	
	public virtual void UnloadAll()
	{
		UnloadDisplay();
		UnloadMain();	
	}
	
	/// <summary>
	/// The parameter shadows the rootPath field; each of the two calls writes it into the field
	/// before loading.
	/// </summary>
	public virtual void LoadAll(string rootPath)
	{
		LoadDisplay(rootPath);
		LoadMain(rootPath);			
	}

	
	public void CheckStatus()
	{
	}

    /// <summary>
    /// gameLock is asked first; when its lock is active, each call re-reads the saved preference.
    /// </summary>
    public virtual bool IsAvailable()
    {
		if(gameLock.IsAvailable() && inApp.IsAvailable()) return true;
		
		return false;
    }
}


[System.Serializable]
public class FGameLock
{	
	public	bool		lockActive;
	public	string		name,description;
	public	FGameLockType		type;
	public	bool		locked;
	public	string		lockSaveString;
	
	public	bool		userRelative;
	public	int			requiredInt;
	
	/// <summary>
	/// Last value read by CheckLock: 0 or 1 for Boolean locks, the raw saved int for Int locks;
	/// left unchanged for other types.
	/// </summary>
	public int			actualLockState;

    /// <summary>
    /// The copy constructor does not copy this flag, so copies start with true.
    /// </summary>
    public bool         handleArcadeModeSeparetely = true;
	
	public FGameLock ()
	{
		
	}
	
	public FGameLock (FGameLock or)
	{
		lockActive = or.lockActive;
		name = or.name;
		description = or.description;
		lockSaveString = or.lockSaveString;
		type = or.type;
		locked = or.locked;
		userRelative = or.userRelative;
		requiredInt = or.requiredInt;
		actualLockState = or.actualLockState;
	}
	
	public bool IsAvailable()
	{
		// An inactive lock passes without reading any saved value.
		if(!lockActive) return true;
		
		return CheckLock();
	}
	
	/// <summary>
	/// Example: an Int lock with requiredInt 3 and a saved value of 2 sets actualLockState to 2 and
	/// returns false, while a saved value of 3 returns true; a Boolean lock saved as true sets 1
	/// and returns true.
	/// </summary>
	public bool CheckLock()
	{
        string sv_string = lockSaveString;

		// Under arcade physics the key becomes lockSaveString + MainController.arcadeModeSuffix,
		// so arcade progress is read from a different key than non-arcade progress.
		if(handleArcadeModeSeparetely && MainController.arcadePhysics)
        {
			sv_string += MainController.arcadeModeSuffix;
		}

        switch(type)
		{
			case FGameLockType.Boolean:
                if(FPlayerPrefs.GetBool(sv_string, userRelative))
                {
                    actualLockState = 1;
                }
                else
                {
                    actualLockState = 0;
                }
                return (actualLockState > 0);

            case FGameLockType.Int:
                actualLockState = FPlayerPrefs.GetInt(sv_string, userRelative);
                return (actualLockState >= requiredInt);
			// Any other lock type counts as locked.
			default:
				return false;
			
		}
		
	}
}

public class FGameData : MonoBehaviour
{
	/// <summary>
	/// Set in Awake; the static SetScenario(string) and SetVehicle(string) reach the arrays through
	/// it.
	/// </summary>
	public 	static FGameData	instance;
	/// <summary>
	/// Copied from the inspector field currentVersion_s in Awake.
	/// </summary>
	public 	static string 		currentVersion;
	public	string 				currentVersion_s = string.Empty;
	
	
	public static 		string gameDataPath = "Assets/Prefabs/Controllers/_GameData";
	
	public	string		scenariosRootPath;
	public	FScenarioInfo[]	scenarios;
	
	public	bool		useSocialInvite;
	
	public	string			vehiclesRootPath;
	public 	FVehicleInfo[]	vehicles;
	
	public string		addonRootPath;
	public FAddonInfo[]	addons;
	
	#region statics for regrouping quicker
	/// <summary>
	/// These statics are the shared current selection; they are written by SetItem and the Set
	/// methods, and read by the list getters, CanLoadGame and GetSceneStringToLoad.
	/// </summary>
	public static FScenarioInfo			actualScenario;
	public static FGameModeInfo			actualGameMode;
	public static FGameModeLevelInfo	actualTrack;
	public static FVehicleInfo			actualVehicle;
	
	public static Color					actualPlayerVehicleColor;
	#endregion
	
	/// <summary>
	/// Ensures SetupStuff is subscribed at most once and unsubscribed only if it was subscribed.
	/// </summary>
	bool eventsRegistered =false;
	
	/// <summary>
	/// SetupStuff is not called here; it runs later, when FAccountsManager.onAccountDataLoaded
	/// fires.
	/// </summary>
	public void Awake()
	{
		instance = this;
		currentVersion = currentVersion_s;
		
		
		MainController.gameData = this;
		
		
		RegisterEvents();
	}
	
	void OnDestroy()
	{
		DeRegisterEvents();
	}
	
	
	/// <summary>
	/// Inspector context-menu action that logs, as one string, the names, descriptions and in-app
	/// texts of every scenario, game mode, level and vehicle.
	/// </summary>
	[ContextMenu("Extract Texts")]
	void ExtractTexts()
	{
		string result = string.Empty;
				
		GetScenariosTexts(ref result);
		GetVehiclesTexts(ref result);
	
		Debug.Log (result);
	}
	
	/// <summary>
	/// Like the other text helpers, this appends to result by ref and also returns it; ExtractTexts
	/// ignores the returned value.
	/// </summary>
	string GetScenariosTexts(ref string result)
	{
		for(int ii = 0; ii < scenarios.Length; ii ++)
		{
			result += "\n\n ---- SCENARIO ----  ";
			
			result += "\n Name : " + scenarios[ii].name;
			result += "\n Description : " + scenarios[ii].description;
			GetInAppText(ref result, scenarios[ii]);
			
			GetGameModesTexts(ref result, scenarios[ii]);
			
			result += "\n\n ---- SCENARIO END ----  " + scenarios[ii].name;
		}
		return result;	
	}
	
	string GetGameModesTexts(ref string result, FScenarioInfo scenario)
	{
		result += "\n\n GAME MODES ";
		
		for(int ii = 0; ii < scenario.gameModes.Length; ii ++)
		{
			result += "\n\n GameMode Name : " + scenario.gameModes[ii].name;
			result += "\n GameMode Description : " + scenario.gameModes[ii].description;
			
			GetInAppText(ref result, scenario.gameModes[ii]);
		
			GetGameModeLevelsTexts(ref result, scenario.gameModes[ii]);
		}
		
		result += "\n\n GAME MODES END";
		return result;	
	}
	
	string GetGameModeLevelsTexts(ref string result, FGameModeInfo gameMode)
	{
		result += "\n\n LEVELS";
		
		for(int ii = 0; ii < gameMode.levels.Length; ii ++)
		{
			result += "\n\n LEVEL " + ii;
			result += "\n Level Name :" + gameMode.levels[ii].name;
			result += "\n Level Description :" + gameMode.levels[ii].description;
			GetInAppText(ref result, gameMode.levels[ii]);
			
			result += "\n\n";
		}
		
		result += "\n\n LEVELS END";
		return result;	
	}
	
	string GetVehiclesTexts(ref string result)
	{
		result += "\n\n\n\n VEHICLES ";
		
		for(int ii = 0; ii < vehicles.Length; ii ++)
		{
			result += "\n\nVehicle Name : " + vehicles[ii].name;
			result += "\n Vehicle Descripton : " + vehicles[ii].description;
			
			GetInAppText(ref result, vehicles[ii]);			
		}
		
		result += "\n\n VEHICLES END";
		return result;
	}
	
	/// <summary>
	/// An active non-bundle purchase adds its own name and description. A bundle is looked up by
	/// fPurchaseId in the FInAppStore found in the scene, and nothing is added when no store or
	/// bundle is found.
	/// </summary>
	string GetInAppText(ref string result, FGameItemBase item)
	{
		if(item.inApp != null && item.inApp.item.active && !item.inApp.isBundle)
		{
			result += "\n InApp";
			result += "\n InApp Name :" + item.inApp.item.name;
			result += "\n InApp Description : " + item.inApp.item.description;
		
			result += "\n\n";
		}
		if(item.inApp != null && item.inApp.isBundle)
		{
			// Searches the loaded scene on every bundle entry.
			FInAppStore shop = FindObjectOfType(typeof(FInAppStore)) as FInAppStore;
			if(shop != null)
			{
				FInAppInfo inf = shop.GetBundle(item.inApp.item.fPurchaseId);
				if(inf != null)
				{
					result += "\n InApp Bundle";
					result += "\n InAppBundle Name :" + inf.name;
					result += "\n InAppBundle Description : " + inf.description;
		
					result += "\n\n";
				}
			}
		}
		
		return result;
	}
	
	/// <summary>
	/// Fired by account-data loading. The store's complete edition is refreshed first, then every
	/// non-null scenario, vehicle and addon gets Setup with its root path, then the store runs its
	/// local setup. A null array throws; null entries are skipped.
	/// </summary>
	public void SetupStuff()
	{
		Debug.Log("Game Data <b>SetupStuff</b>.");
		
		MainController.socialInviteActive = useSocialInvite;
		
		int ii = 0;
		// The scene is searched only when no store instance has been recorded yet.
		if(FInAppStore.instance == null)
			FInAppStore.instance = FindObjectOfType(typeof(FInAppStore)) as FInAppStore;
		
		if(FInAppStore.instance != null)
			FInAppStore.instance.UpdateCompleteEdition();
		
		for(ii= 0; ii < scenarios.Length; ii ++)
        {
			if(scenarios[ii] != null)
            	scenarios[ii].Setup(scenariosRootPath);
		}
		
		for(ii = 0; ii < vehicles.Length; ii ++)
        {
			if(vehicles[ii] != null)
            	vehicles[ii].Setup(vehiclesRootPath);
		}
		
		for(ii = 0; ii < addons.Length; ii ++) {
			if(addons[ii] != null)
				addons[ii].Setup(addonRootPath);
		}
		
		if(FInAppStore.instance != null)
			FInAppStore.instance.LocalStoreSetup();
		
		// The local player takes the account's alias and colour only when the player, the manager
		// and a current account all exist.
		if(MainController.localPlayer != null && FAccountsManager.sharedManager != null && FAccountsManager.sharedManager.CurrentAccount != null)
		{
			MainController.localPlayer.name = FAccountsManager.sharedManager.CurrentAccount.UserAlias;	
			MainController.localPlayer.GetColor();
		}
	}
	
	
	#region REGROUP FUNCS
	
	/// <summary>
	/// Returns the first non-null vehicle whose name matches exactly, disabled ones included, or
	/// null.
	/// </summary>
	public FVehicleInfo GetVehicle(string nm)
	{
		for(int ii = 0; ii < vehicles.Length; ii ++)
        {
			if(vehicles[ii] != null && vehicles[ii].name == nm)
			return vehicles[ii];
		}
		return null;
	}
	
	
	/// <summary>
	/// Each case uses an as-cast, so an item of the wrong kind stores null. In the Track case the
	/// cast result is dereferenced first, so a non-track item throws before actualTrack changes. A
	/// null item throws in the log line.
	/// </summary>
	public void SetItem(FGameDataType type, FGameItemBase item)
	{
		
		Debug.LogWarning("FGameData SetItem " + type + " nm " + item.name, this);
		
		switch(type)
		{
			case FGameDataType.GameMode:
				actualGameMode = item as FGameModeInfo;
				break;
			case FGameDataType.Scenario:
				actualScenario = item as FScenarioInfo;
				break;
			case FGameDataType.Vehicle:
				actualVehicle = item as FVehicleInfo;
				break;
			case FGameDataType.Track:
				// The track's scenarioSettings are pushed to MainController before the track is
				// stored; the SetTrack overloads do not do this.
				MainController.scenarioSettings = (item as FGameModeLevelInfo).scenarioSettings;
				actualTrack = item as FGameModeLevelInfo;
				break;
		}
	}
	
	/// <summary>
	/// The current selection for its kind (what SetItem stored).
	/// </summary>
	public static FGameItemBase GetActualItem(FGameDataType type)
	{
		switch(type)
		{
			case FGameDataType.Scenario: return actualScenario;
			case FGameDataType.GameMode: return actualGameMode;
			case FGameDataType.Track: return actualTrack;
			case FGameDataType.Vehicle: return actualVehicle;
		}
		return null;
	}
	
	#region UI GET
	
		/// <summary>
		/// The Track case ignores sort and returns the current mode's levels in array order; an
		/// unmatched type returns null.
		/// </summary>
		public List<FGameItemBase> GetDataForType(FGameDataType type, FDataSortType sort = FDataSortType.Priority)
		{		
			
			switch(type)
			{
				case FGameDataType.GameMode:
					return GetGameModes(sort);
				case FGameDataType.Scenario:
					return GetScenarios(sort);
				case FGameDataType.Vehicle:
					return GetVehicles(sort);
				case FGameDataType.Track:
					return GetGameModeLevels();
			}
			return null;
		}

	
	
		// SPECIFIC ITEMS
		// gamemodelevels
			public List<FGameItemBase> GetGameModeLevels(bool multiplayerOnly = false)
			{
				if(actualGameMode == null || actualGameMode.levels == null)
					return null;
				
				List<FGameItemBase> gamemodelevels = new List<FGameItemBase>();
				for(int ii = 0; ii < actualGameMode.levels.Length; ii ++)
				{
					if(actualGameMode.levels[ii].disabled) continue;
					if(gamemodelevels.Contains(actualGameMode.levels[ii])) continue;

					if(multiplayerOnly) {
                        if (actualGameMode.levels[ii].availableInMultiplayer == true)
                        {
						    gamemodelevels.Add(actualGameMode.levels[ii]);
					    }
                    }else {
					    gamemodelevels.Add(actualGameMode.levels[ii]);
                    }
				}
				return gamemodelevels;
			}
		
		
		// gamemodes
			public FGameModeInfo GetGameMode(string gm)
			{
				for(int ii = 0; ii < actualScenario.gameModes.Length; ii ++)
				{
					if(actualScenario.gameModes[ii].disabled) continue;
					if(actualScenario.gameModes[ii].name == gm)
					{
						return actualScenario.gameModes[ii];
					}
				}
				return null;
			}
			
		
		
		
	
		/// <summary>
		/// Resolves to the bool overload with multiplayerOnly false, so it returns single-player
		/// modes unsorted; GetDataForType reaches the same overload.
		/// </summary>
		public List<FGameItemBase> GetGameModes()
		{
			return GetGameModes(FDataSortType.None);
		}
		
        public List<FGameItemBase> GetGameModes(FDataSortType sortType, bool multiplayerOnly = false)
        {
            if (multiplayerOnly)
            {
                return GetGameModes(sortType, GameModeGetFilter.Multiplayer);
            }
            else
            {
                return GetGameModes(sortType, GameModeGetFilter.SinglePlayer);
            }
        }

        public enum GameModeGetFilter
        {
            All,
            SinglePlayer,
            Multiplayer,
        }
		
        /// <summary>
        /// Skips disabled modes, sub game modes and repeats, then filters on multiplayerType. Both
        /// passes either filter. Example: A(Both), B(OfflineOnly) and C(OnlineOnly) give A,B for
        /// SinglePlayer, A,C for Multiplayer and A,B,C for All.
        /// </summary>
        public List<FGameItemBase> GetGameModes(FDataSortType sortType, GameModeGetFilter multiplayerFilter)
		{
			if(actualScenario == null)
			{
				Debug.LogError("Requesting game modes, but no scenario selected yet");
				return null;
			}
			
			List<FGameItemBase>	gamemodes = new List<FGameItemBase>();
			for(int ii = 0; ii < actualScenario.gameModes.Length; ii ++)
			{
				if(actualScenario.gameModes[ii].disabled) continue;
				if(actualScenario.gameModes[ii].isSubGameMode) continue;

                if (gamemodes.Contains(actualScenario.gameModes[ii])) continue;

                switch (multiplayerFilter)
                {
                    case GameModeGetFilter.All:
                        {
                            gamemodes.Add(actualScenario.gameModes[ii]);
                        }
                        break;

                    case GameModeGetFilter.SinglePlayer:
                        {
                            if (actualScenario.gameModes[ii].multiplayerType == FGameItemMultiplayerType.Both || 
                                actualScenario.gameModes[ii].multiplayerType == FGameItemMultiplayerType.OfflineOnly)
                            {
                                gamemodes.Add(actualScenario.gameModes[ii]);
                            }
                        }
                        break;

                    case GameModeGetFilter.Multiplayer:
                        {
                            if (actualScenario.gameModes[ii].multiplayerType == FGameItemMultiplayerType.Both || 
                                actualScenario.gameModes[ii].multiplayerType == FGameItemMultiplayerType.OnlineOnly)
                            {
                                gamemodes.Add(actualScenario.gameModes[ii]);
                            }
                        }
                        break;
                }
			}
			
			// Example: priorities 1, 5, 3 come out as 5, 3, 1. List.Sort is not stable, so items
			// with equal keys may change relative order.
			switch(sortType)
			{
				case FDataSortType.None:
					return gamemodes;
				case FDataSortType.Newest:
                    gamemodes.Sort((t0, t1) =>
                    {
                        return t0.creationDate.CompareTo(t1.creationDate);
                    });
					return gamemodes;
				case FDataSortType.Priority:
                    gamemodes.Sort((t0, t1) =>
                    {
                        return t1.sortPriority.CompareTo(t0.sortPriority);
                    });
					return gamemodes;
			}
			return gamemodes;
		}
	
	
		// scenario
		public List<FGameItemBase> GetScenarios(FDataSortType sortType = FDataSortType.Priority)
		{
			List<FGameItemBase>	scens = new List<FGameItemBase>();
			for(int ii = 0; ii < scenarios.Length; ii ++)
			{
				if(scenarios[ii].disabled) continue;
				if(scens.Contains(scenarios[ii])) continue;
								
				scens.Add(scenarios[ii]);
			}
			
			switch(sortType)
			{
			case FDataSortType.None:
				break;
			case FDataSortType.Newest:
                    scens.Sort((t0, t1) =>
                    {
                        return t0.creationDate.CompareTo(t1.creationDate);
                    });
				break;
				case FDataSortType.Priority:
                        scens.Sort((t0, t1) =>
                        {
                            return t1.sortPriority.CompareTo(t0.sortPriority);
                        });
					break;
			}
			
			return scens;
		}
		
		// vehicle
		public List<FGameItemBase> GetVehicles(FDataSortType sortType = FDataSortType.Priority)
		{
			List<FGameItemBase>	vehiclelist = new List<FGameItemBase>();
			for(int ii = 0; ii < vehicles.Length; ii ++)
			{
				if(vehicles[ii].disabled) continue;
				if(vehiclelist.Contains(vehicles[ii])) continue;
				
				vehiclelist.Add(vehicles[ii]);
			}
			
			switch(sortType)
			{
			case FDataSortType.None:
				break;
			case FDataSortType.Newest:
                vehiclelist.Sort((t0, t1) =>
                {
                    return t0.creationDate.CompareTo(t1.creationDate);
                });
				break;
				case FDataSortType.Priority:
                    vehiclelist.Sort((t0, t1) =>
                    {
                        return t1.sortPriority.CompareTo(t0.sortPriority);
                    });
					break;
			}
			return vehiclelist;
		}
	
	#endregion
	#endregion
	
	
	/// <summary>
	/// Checks scenario, mode and track by name, each for existence and availability, stopping at
	/// the first failure with a warning in debug builds. It does not change the selected scenario,
	/// mode or track.
	/// </summary>
	public bool CanLoadGame(string sceneName, string gameMode, string trackName)
	{
		var scenario = GetScenarioByName(sceneName);
		if (scenario == null || !scenario.IsAvailable())
		{
			if (Debug.isDebugBuild)
				Debug.LogWarning(String.Format("Scene {0} not available", sceneName));
			return false;
		}
		
		var mode = scenario.GetGameMode(gameMode);
		if (mode == null || !mode.IsAvailable())
		{
			if (Debug.isDebugBuild)
				Debug.LogWarning(String.Format("Game Mode {0} not available", gameMode));
			return false;
		}
		
		var track = mode.GetTrack(trackName);
		if(track == null || !track.IsAvailable())
		{
			if (Debug.isDebugBuild)
				Debug.LogWarning(String.Format("Track {0} not available", trackName));
			return false;
		}
		
		// Because of short-circuiting, a replacement is tried only when the current vehicle is not
		// in the track's list, and a successful replacement overwrites actualVehicle.
		if(!CheckVehicleForTrack(track, actualVehicle) && !SetAvailableVehicleForTrack(track)) {
			if (Debug.isDebugBuild)
				Debug.LogWarning(String.Format("Invalid vehicle for game mode {0}", actualVehicle.name));
			return false;	
		}
		
		return true;
	}
	
	
	
	/// <summary>
	/// Disabled scenarios are matched too; a miss logs an error and returns null.
	/// </summary>
	public FScenarioInfo GetScenarioByName(string nm)
	{
		for(int ii = 0; ii < scenarios.Length; ii ++)
		{
			if(scenarios[ii] != null && scenarios[ii].name == nm)
			return scenarios[ii];
		}
		
		Debug.LogError("FGameData  GetScenarioByName("+nm+") FAILED !!! No such scene... ERROR !");
		return null;
	}
	
	/// <summary>
	/// Matches on scenarioScene instead of name.
	/// </summary>
	public FScenarioInfo GetScenarioBySceneName(string nm)
	{
		for(int ii = 0; ii < scenarios.Length; ii ++)
		{
			if(scenarios[ii] != null && scenarios[ii].scenarioScene == nm)
			return scenarios[ii];
		}
		
		Debug.LogError("FGameData  GetScenarioBySceneName("+nm+") FAILED !!! No such scene... ERROR !");
		return null;
	}
	
	
	public static bool IsVehicleAllowed(FVehicleInfo vh)
	{
		if(actualTrack == null) return false;
		
		return false;
	}      
            
	
	/// <summary>
	/// A non-empty overrideScene on the current track takes precedence; otherwise the current
	/// scenario's scene is used, and null is returned when neither is set.
	/// </summary>
	public static string GetSceneStringToLoad()
	{
		if(actualTrack != null && !string.IsNullOrEmpty(actualTrack.overrideScene))
			return actualTrack.overrideScene;
		else if(actualScenario != null)
            return actualScenario.scenarioScene;
        else
            return null;
	}
	
	/// <summary>
	/// The as-cast stores null when the item is not an FScenarioInfo.
	/// </summary>
	public static void SetScenario(FGameItemBase itm)
	{
		try {
			actualScenario = itm as FScenarioInfo;
		}catch(UnityException un) {

		}
	}
	
	/// <summary>
	/// Takes the first name match, disabled scenarios included; nothing changes on a miss or when
	/// instance is null.
	/// </summary>
	public static void SetScenario(string nm)
	{
		if(instance != null) {
			for(int ii = 0; ii < instance.scenarios.Length; ii ++)
			{
				if(instance.scenarios[ii].name == nm)
				{
					SetScenario(instance.scenarios[ii]);
                    break;
				}
			}
		}
	}
	
    /// <summary>
    /// Array indices into scenarios, that scenario's gameModes and that mode's levels; invalid sets
    /// all three to -1.
    /// </summary>
    public struct MatchID
    {
        public int scenearioID;
        public int gameModeID;
        public int trackID;

        public static readonly MatchID invalid = new MatchID(-1, -1, -1);

        public MatchID(int scenario, int gamemode, int track)
        {
            scenearioID = scenario;
            gameModeID = gamemode;
            trackID = track;
        }
    }

    /// <summary>
    /// finds the indices of the scenario, game mode and track with the given names
    /// </summary> 
    public void GetUniqueMatchIdentifier(string sceneName, string gameModeName, string trackName, out MatchID matchID)
    {
        // The indices fill in level by level and the search stops at the first miss, leaving the
        // rest at -1. For example, scenario found at 2 and mode missing gives (2, -1, -1). Only
        // the track search skips disabled entries.
        matchID = MatchID.invalid;
        FScenarioInfo sceneIdentifier = null;
        for (int i = 0; i < scenarios.Length; ++i)
        {
            if(scenarios[i] != null && scenarios[i].name == sceneName)
            {
                matchID.scenearioID = i;
                sceneIdentifier = scenarios[i];
                break;
            }
        }

        if(sceneIdentifier == null)
        {
            return;
        }

        FGameModeInfo modeIdentifier = null;
        for (int i = 0; i < sceneIdentifier.gameModes.Length; ++i)
        {
            if(sceneIdentifier.gameModes[i] != null && sceneIdentifier.gameModes[i].name == gameModeName)
            {
                matchID.gameModeID = i;
                modeIdentifier = sceneIdentifier.gameModes[i];
                break;
            }
        }

        if (modeIdentifier == null)
        {
            return;
        }

        FGameModeLevelInfo trackIdentifier = null;
        for (int i = 0; i < modeIdentifier.levels.Length; ++i)
        {
            if(!modeIdentifier.levels[i].disabled && modeIdentifier.levels[i].name.Equals(trackName))
            {
                matchID.trackID = i;
                trackIdentifier = modeIdentifier.levels[i];
                break;
            }
        }

        if (trackIdentifier == null)
        {
            return;
        }
    }
	
	public static void SetGameMode(FGameItemBase itm)
	{
		try {
			actualGameMode = itm as FGameModeInfo;
		}catch(UnityException un) {

		}
	}
	
	/// <summary>
	/// Needs actualScenario; takes the first mode with the name, disabled ones included, and leaves
	/// actualGameMode unchanged on a miss.
	/// </summary>
	public static void SetGameMode(string nm)
	{
		if(actualScenario == null)
		{
			Debug.Log("FGAmeData SetGameMode  ERROR !!! no actualScenario setted");
			return;
		}
		
		if(actualScenario != null) {
			for(int ii = 0; ii < actualScenario.gameModes.Length; ii ++)
			{
				if(actualScenario.gameModes[ii].name == nm)
				{
					SetGameMode(actualScenario.gameModes[ii]);
                    break;
				}
			}
		}
	}
	
	/// <summary>
	/// A null or empty name selects level 0, which needs at least one level. A miss logs and leaves
	/// actualTrack unchanged, and MainController.scenarioSettings is not updated here.
	/// </summary>
	public static void SetTrack(string nm)
	{
		if(actualGameMode == null)
		{
			Debug.Log("FGAmeData SetTrack  ERROR !!! no actual gameMode setted");
			return;
		}
		
		if(actualGameMode.levels != null) {
			if(string.IsNullOrEmpty(nm))
			{
				SetTrack(actualGameMode.levels[0]);
			}else {
				for(int ii = 0; ii < actualGameMode.levels.Length; ii ++)
					{
					    if(actualGameMode.levels[ii] != null && actualGameMode.levels[ii].name == nm)
					    {
						    SetTrack(actualGameMode.levels[ii]);
						    return;
					    }
				    }
				
				Debug.Log("FGAmeData SetTrack  ERROR !!! no track found for name :" + nm);
			}
		}else {
			Debug.Log("FGAmeData SetTrack  ERROR !!!ehehem... no tracks for actual game mode.... .");	
		}
	}
	
	/// <summary>
	/// Takes the first non-null vehicle with the name; on a miss actualVehicle is left as it was.
	/// </summary>
	public static void SetVehicle(string nm)
	{
		if(instance == null || instance.vehicles == null)
		{
			Debug.Log("FGameData  SetVehicle error no vehicles !");
			return;
		}
		
		for(int ii = 0; ii < instance.vehicles.Length; ii ++)
		{
			if(instance.vehicles[ii] != null && instance.vehicles[ii].name == nm)
			{
				SetVehicle(instance.vehicles[ii]);
                return;
			}
		}
		
		Debug.Log("FGameData SetVehicle  ERROR No vehicle found for name : " + nm);
	}
	
	/// <summary>
	/// The as-cast stores null for a non-track item; scenarioSettings is not touched, unlike
	/// SetItem.
	/// </summary>
	public static void SetTrack(FGameItemBase itm)
	{
		try {
			actualTrack = itm as FGameModeLevelInfo;
		}catch(UnityException un) {

		}
	}
	
	
	/// <summary>
	/// The as-cast stores null for a non-vehicle item.
	/// </summary>
	public static void SetVehicle(FGameItemBase itm)
	{
		try {
			actualVehicle = itm as FVehicleInfo;
		}catch(UnityException un) {

		}
		
	}
	
	// HELPER things helping........

	public static int CountActiveItems(FGameItemBase[] items)
	{
		// Counts entries whose disabled flag is false; a null entry throws. The list overload
		// below applies the same rule.
		int ret = 0;
		for(int ii = 0; ii < items.Length; ii ++)
		{
			if(!items[ii].disabled)	ret ++;
		}
		return ret;
	}
	
	public static int CountActiveItems(List<FGameItemBase> items)
	{
		int ret = 0;
		for(int ii = 0; ii < items.Count; ii ++)
		{
			if(!items[ii].disabled) ret ++;
		}
		return ret;
	}
	
	
	/// <summary>
	/// Returns false when no track is selected.
	/// </summary>
	public static bool CheckVehicleForActualTrack()
	{
		if(actualTrack != null)
		{
			return CheckVehicleForTrack(actualTrack, actualVehicle);
		}
		
		return false;
	}
	
	/// <summary>
	/// The candidate list comes from the track's customVehicleList when it is non-empty, otherwise
	/// from vehicleType and vehicleClasses. Returns true only when av is in that list, and false
	/// for a null track, a missing handler or a null list.
	/// </summary>
	public static bool CheckVehicleForTrack(FGameModeLevelInfo tr, FVehicleInfo av)
	{
		if(tr != null)
        {
            if(MainController.vehicleHandler == null)
            {
                return false;
            }

            List<FVehicleInfo> vehicles;
            if(tr.customVehicleList != null && tr.customVehicleList.Length > 0)
            {
                vehicles = MainController.vehicleHandler.GetVehicles(tr.customVehicleList);
            }
            else
            {
                vehicles = MainController.vehicleHandler.GetVehicles(tr.vehicleType, tr.vehicleClasses);    
            }

			if(vehicles == null)
			{
				return false;
			}

            if (vehicles.Contains(av)) //is vehicle available ??
            {
                return true;
            }else
            {
                return false;
            }

        }
		
		return false;		
	}
	
	/// <summary>
	/// Builds the same candidate list as CheckVehicleForTrack, then makes the first candidate whose
	/// IsAvailable passes the current vehicle. tr must be non-null.
	/// </summary>
	public static bool SetAvailableVehicleForTrack(FGameModeLevelInfo tr)
	{	
        if(MainController.vehicleHandler == null)
        {
            return false;
        }

		List<FVehicleInfo> vehicles;
        if (tr.customVehicleList != null && tr.customVehicleList.Length > 0)
        {
            vehicles = MainController.vehicleHandler.GetVehicles(tr.customVehicleList);
        }
        else
        {
            vehicles = MainController.vehicleHandler.GetVehicles(tr.vehicleType, tr.vehicleClasses);    
        }

		for(int ii = 0; ii < vehicles.Count; ii ++)
		{
			if(vehicles[ii].IsAvailable())
			{
				actualVehicle = vehicles[ii];
				return true;
			}
		}
		return false;
	}

    #region Events
	/// <summary>
	/// Links account loading to SetupStuff; OnDestroy undoes it through DeRegisterEvents.
	/// </summary>
	private void RegisterEvents()
	{
        if(eventsRegistered)
            return;

        FAccountsManager.onAccountDataLoaded += SetupStuff;

        eventsRegistered = true;
	}
	
	private void DeRegisterEvents()
	{
        if(!eventsRegistered)
            return;

        FAccountsManager.onAccountDataLoaded -= SetupStuff;

        eventsRegistered = false;
	}
    #endregion





	/// <summary>
	/// Inspector action that sets every level of every mode of every scenario, disabled ones
	/// included, to allow exactly Plane and Heli, replacing whatever vehicleType each held.
	/// </summary>
	[ContextMenu ("SET PLANE TO ALL TRACK")]
	void SetPlaneToAllTracks()
	{
		for(int ii = 0; ii < scenarios.Length; ii ++)
		{
			for(int ij = 0; ij < scenarios[ii].gameModes.Length; ij ++)
			{
				for(int ik = 0; ik < scenarios[ii].gameModes[ij].levels.Length; ik ++)
				{
					scenarios[ii].gameModes[ij].levels[ik].vehicleType = new FVehicleType[] {FVehicleType.Plane, FVehicleType.Heli};
				}
			}
		}
	}
}
