/*
 * Shared option sets used across the game: damage, timing, GUI layout, game items and modes,
 * networking, vehicles, scenery and weapon pointers. Most take implicit values counting up from
 * zero in declared order, so the order of members fixes their numbers, and reordering changes any
 * integer that was stored, sent or compared. A few set explicit values: FLayerMaskType,
 * FPlayerEvent, FVehicleEvent, FShadowCascades, and FSceneType, whose Menu member repeats
 * MainMenu's value. Several enums put None after other members, so a field left at its default
 * holds the first member rather than None.
 */
using System;

/// <summary>
/// All is 0 and the default; the This scopes take 1 to 4 and the Past scopes 5 to 8, each in hour,
/// day, week, month order.
/// </summary>
public enum FDTTimeScope {
	All,
	ThisHour,
	ThisDay,
	ThisWeek,
	ThisMonth,
	PastHour,
	PastDay,
	PastWeek,
	PastMonth,
}

public enum FDamageType {
	Generic,
	IR,
	Bullet,
	Missile,
	Explosion,
	Fire,
	Water,
	Toxic,
	Nuclear,
}

public enum FDataSortType {
	None,
	Newest,
	Priority,
}

public enum FDeltaTimeType {
	unityDeltaTime,
	unitySmoothDeltaTime,
	unityFixedDeltaTime,
	SuperDeltaTime,
}

/// <summary>
/// None is last with value 4, so a default-initialised field holds Beginner, not None.
/// </summary>
public enum FDifficultyMode {
	Beginner,
	Medium,
	Advanced,
	Pro,
	None,
}

public enum FDualInputEngineInputType {
	Yaw,
	Pitch,
	Bank,
}

/// <summary>
/// Custom is 0 and the default; None is last with value 8.
/// </summary>
public enum FGUIButtonPrototypeType {
	Custom,
	IGMenu,
	IGMenuLarge,
	IGMenuSmall,
	IGMenuSquareSmall,
	IGMenuLargeShort,
	IGMenuGeneral,
	IGGeneral,
	None,
}

public enum FGUIIGSType {
	Vehicle,
	Scenario,
	Game,
}

public enum FGUIMessageType {
	None,
	Console,
	Bubble,
	PopUp,
}

public enum FGUIPositionType {
	Screen,
	World,
	Local,
}

public enum FGUIStatusDisplayType {
	Battery,
	Health,
	Signal,
	Speed,
	RPMS,
	HeightLimit,
	TimeElapsed,
	TimeRemaining,
	Score,
	Addon,
	AirSpeed,
	GroundHeight,
	SeaHeight,
	TeamTickets,
}

public enum FGUITrimInterfaceType {
	None,
	Trim,
	Sensibility,
}

public enum FGUIType {
	None,
	Game,
	Mission,
	Loading,
	Persistent,
	Menu,
}

public enum FGUI_SlideDirection {
	Up,
	Right,
	Down,
	Left,
}

public enum FGameDataType {
	Scenario,
	GameMode,
	Track,
	Vehicle,
}

public enum FGameGUIType {
	MainMenu,
	Game,
}

public enum FGameItemLockState {
	available,
	hasToBePurchased,
	gameLocked,
}

public enum FGameItemMultiplayerType {
	Disabled,
	Both,
	OnlineOnly,
	OfflineOnly,
}

public enum FGameItemType {
	Scenario,
	GameMode,
	Vehicle,
	Addon,
}

public enum FGameLockType {
	Boolean,
	Int,
}

public enum FGameMapMode {
	None,
	Complete,
	Follow,
}

public enum FGameModeCheckpointType {
	Basic,
	Other,
}

public enum FGameModeEndType {
	FirstPlayer,
	LocalPlayer,
	AllPlayers,
	NPlayers,
	Other,
}

public enum FGameModeScoreType {
	SimpleInt,
	Time,
	Time2,
}

public enum FGameTimerType {
	None,
	Timeout,
	Elapsed,
	Both,
}

public enum FGeneralGOHandling {
	None,
	Activate,
	Disable,
}

[Serializable]
public enum FGeneralObjMessageType {
	Simple,
	Value,
}

public enum FInputSyncType {
	NoSync,
	Unreliable,
	Reliable,
}

/// <summary>
/// None is -1 and MainCamera 0, so a default-initialised field means MainCamera; the rest count on
/// from there, BulletHit 1 up to FPVCamera 10.
/// </summary>
public enum FLayerMaskType {
	None = -1,
	MainCamera = 0,
	BulletHit,
	DamageOccluders,
	SightOccluders,
	BackgroundScenario,
	ScenarioCamera,
	ScenarioCameraRayMask,
	NoCollisionDamage,
	ScenarioCameraScreen,
	RealtimeReflectionCameraCullingMask,
	FPVCamera,
}

/// <summary>
/// None is last with value 3, so the default is Lerp.
/// </summary>
public enum FLerpType {
	Lerp,
	Slerp,
	MoveTowards,
	None,
}

/// <summary>
/// The four colour channels take 0 to 3; Black and White follow as 4 and 5.
/// </summary>
public enum FMapChannel {
	Red,
	Green,
	Blue,
	Alpha,
	Black,
	White,
}

public enum FMasterTextureLimit {
	Full_Res,
	Half_Res,
	Quarter_Res,
	Eighth_Res,
}

public enum FMultidimensionalMapBottomHandling {
	UseZero,
	UseTopMapValue,
}

public enum FMultidimensionalMapRay {
	None,
	LowerMap,
	TopMap,
	Average,
}

public enum FNetPlayerScoreSetMode {
	Overwrite,
	Append,
}

public enum FNetPlayerScoreSortMode {
	BiggerIsBetter,
	SmallerIsBetter,
}

public enum FNetPlayerScoreTimeScope {
	Today,
	Week,
	Always,
}

/// <summary>
/// None is 5 with GameCenterOSX after it at 6, so None is not the last member and GameCenter (0) is
/// the default.
/// </summary>
public enum FNetSocialPlatform {
	GameCenter,
	GooglePlay,
	Steam,
	PlayStationNetwork,
	XboxLive,
	None,
	GameCenterOSX,
}

/// <summary>
/// Lobby and loading states first, then the in-match ones (Connected, ConnectedDataSetup, Ready), so
/// &gt;= Connected means a networked match is running (FNetworkStatus/NetworkStatus name these thresholds).
/// </summary>
public enum FNetStatus {
	Disconnected,
	MatchMaking,
	PeerReady,
	Synchronizing,
	Synchronized,
	ReadyToLoadMatch,
	LoadingMatch,
	/// <summary>
	/// ServerDropped (7) and ReadyToStartMatch (8) both sit below Connected (9), so a check for
	/// values at or above Connected treats them as outside a running match.
	/// </summary>
	ServerDropped,
	ReadyToStartMatch,
	Connected,
	ConnectedDataSetup,
	Ready,
}

public enum FNewsLinkType {
	Url,
	GameItem,
}

public enum FNewsType {
	Text,
	Image,
}

/// <summary>
/// None is last with value 2, so the default is Game.
/// </summary>
public enum FObjectDisplayMode {
	Game,
	Display,
	None,
}

public enum FParticleEffectType {
	SimpleTimedBurst,
	ConstantEmit,
}

/// <summary>
/// Explicit codes 256 and 257, apart from FVehicleEvent's 512 and 513, so the two sets share no
/// number.
/// </summary>
public enum FPlayerEvent {
	Input = 256,
	VehicleSetupSync = 257,
}

public enum FPowerUpType {
	Thrust,
	Weapon,
	Shield,
}

public enum FRCControlMode {
	Mode1,
	Mode2,
	Mode3,
	Mode4,
}

/// <summary>
/// None is last with value 3, so the default is SuperSplines.
/// </summary>
public enum FRoadSplineSystem {
	SuperSplines,
	EasyRoads,
	RoadArchitect,
	None,
}

public enum FScenarioDoorType {
	Rotation,
	Position,
	Animation,
}

/// <summary>
/// Menu has the same value as MainMenu (0), so comparing one matches the other and a switch cannot
/// list both as separate cases.
/// </summary>
public enum FSceneType {
	MainMenu,
	GameScene,
	LoaderScene,
	NeutralScene,
	InvalidScene,
	Menu = MainMenu,
}

/// <summary>
/// Each value equals its cascade count, 1, 2 and 4; no member is 0, so a default-initialised field
/// matches none of them.
/// </summary>
public enum FShadowCascades {
	No_cascades = 1,
	Two_cascades = 2,
	Four_cascades = 4,
}

public enum FThrottleMode {
	Regular01,
	FullRangeWithGravity,
	FullRange,
}

public enum FTrafficSystem_ObjType {
	Speed,
	Stop,
	Intersection,
	RedLight,
	Vehicle,
}

public enum FUpdateTimeType {
	Time,
	RealtimeSinceStartup,
}

public enum FUpdateType {
	FixedUpdate,
	Update,
	LateUpdate,
}

public enum FVSInputType {
	User,
	Stab,
}

public enum FVSyncCount {
	Do_Not_Sync,
	Every_VBlank,
	Every_Second_VBlank,
}

public enum FVehicleAddonMode {
	GameMode,
	Player,
}

public enum FVehicleAddonType {
	Generic,
	SimpleWeapon,
	IRWeapon,
	Flashlight,
	SoundWeapon,
	AirSoft,
	Boost,
	Crane,
	Drop,
}

public enum FVehicleClass {
	All,
	Newest,
	MostPlayed,
	Trainer,
	Stunt,
	Airliner,
	Cruise,
	Warbird,
	Collective,
	Cargo,
	MultiCopter,
	Combat,
	Race,
}

public enum FVehicleEvent {
	DamageR2L = 512,
	DamageL2R = 513,
}

/// <summary>
/// None is last with value 5, so the default is Heli.
/// </summary>
public enum FVehicleType {
	Heli,
	Plane,
	Car,
	Tank,
	Turret,
	None,
}

public enum FVideoRecordingGame {
	RCHeli3,
	DroneGP15,
	RCPlane3,
}

public enum FWeaponPointerPosMode {
	HitPosition,
	FixedDistance,
	FixedDistAndHitPosition,
}

public enum FWeaponPointerRotMode {
	HitNormal,
	GunPositionForward,
	GunPositionForwardInverted,
}

public enum FWeaponPointerTargetStatus {
	NotInitialized,
	Disabled,
	Friendly,
	Enemy,
	Locked,
	Locking,
	PreLocking,
}
