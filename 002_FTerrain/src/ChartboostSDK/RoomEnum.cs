using UnityEngine;
using System; 
using System.Collections.Generic;

/// <summary>
/// The default variant is -1, so a zero-initialized field reads as ROOM_STATUS_INVITING rather than
/// ROOM_VARIANT_DEFAULT.
/// </summary>
public enum GP_RTM_RoomStatus {
	// Indicates a variant was requested, but not specified. The backend can decide what exact value to set.
    ROOM_VARIANT_DEFAULT =  -1,               
	
	// When a user has sent the invitation for a room, but nobody has yet accepted the invitation, the room is
	// in this state. Once another player connects, the room state will go to AUTOMATCHING if autoMatching is enabled
	// or CONNECTING if invited to the room.
	// Valid Operations:  Send_invitations or cancel_room.
	// Note: cancel_room is only valid if no players have yet joined the room.
    ROOM_STATUS_INVITING =         0,         

    // During automatching, players who join the game will be added to the room. Only during AUTOMATCHING will players be
    // able to join, and only during CONNECTING can players be removed from the room.
    // Valid Operations: join_room, or leave_room.
    ROOM_STATUS_AUTO_MATCHING =    1,         

    // Once automatching has found enough players the room will switch into CONNECTING. During CONNECTING stage players can
    // leave (with leave_room) until report_status is called for the local player.   Once a player reports that they have
    // connected successfully, they can no longer leave the room. When all players are connected the room state switches
    // to ACTIVE. Any room that is still CONNECTING after 3 minutes starts the process of forcing all players who have
    // connected successfully to move to the ACTIVE stage. The other players will be removed from the room and no further
    // attempts to join the room will succeed.
    // Valid Operations: report_status (to indicate connection), or leave_room (to abandon the connection process and
    // remove that player from the room).
    ROOM_STATUS_CONNECTING =    2,        
    
    // When a room is ACTIVE all players are connected, The only way to leave the room is to call leave_room.
    // leave_room.    The only time a room should be in the ACTIVE state is while a game is actually in progress.
    // Valid Operations: leave_room, or report_status
    ROOM_STATUS_ACTIVE =    3    
    };

public enum GP_TBM_MatchStatus {
	// A turn based game is in AutoMatching if it is looking for players. This would indicate
	// that the match is in the room. When enough players have joined the game, the room will
	// transition into the ACTIVE stage.
    MATCH_STATUS_AUTO_MATCHING =    0,    
    
	// A turn based game is in ACTIVE when it has enough players to play the game.
    // This means that the match exists on the server.
    MATCH_STATUS_ACTIVE =    1,    

	// A game is COMPLETE when all the players have declared that they are done with the game (match.done) and
	// at least one player has called finish.
    MATCH_STATUS_COMPLETE =    2,    
    
    // A match is EXPIRED if the match is still active but it's been so long since there has been progress that
	// the players can no longer wait for the match to be completed.  The players in the match can still choose
	// to finish the match (ActiveTurnBasedMatch.Participants[].finish()), otherwise the match will be canceled.
	// If the match is EXPIRED and it is your turn, you can cancel the match, and if you
	// win the match (ActiveTurnBasedMatch.finish_as_match_winner)
    MATCH_STATUS_EXPIRED =    3,

	// A match is CANCELED if play on the match was stopped mid-game. If a match is expired and one player decides
	// to finish the match, that player will win the match.  In all other cases, either all players will receive
	// wins/losses or no one will (in the case of a tie or when the game is cancelled).
    MATCH_STATUS_CANCELED =    4    
    };

public enum GP_TBM_MatchTurnStatus {
	// A player has been invited (via turnbasedmultiplayer.invite_players) and has not yet confirmed (via turnbasedmultiplayer.take_turn)

	MATCH_TURN_STATUS_INVITED        = 0, 
 	
 	// This part of the match is waiting on action from the local player.   This could be that they are in the room and
 	// have not yet confirmed connection or a turn has been completed and it is now their turn in the match.  Players can take
 	// action while their status is invited.
    MATCH_TURN_STATUS_MY_TURN        =    1,    
    
    // The remote player has seen the invitation of turn taken.   Once the match state is MATCH_TURN_STATUS_THEIR_TURN,
    // the local player must wait for eithe rthe turn to be completed, or the remote player to be declared inactive
    // (Participant.Status = PARTICIPANT_STATUS_LEFT), at which point the local player can choose to play out a turn in
    // the match, or finish the match with them.
    MATCH_TURN_STATUS_THEIR_TURN    =    2,    

    // Once a match is match is cancelled or has run to completion, it is complete.  This implies that all
    // participants have a status of MATCH_PARTICIPANT_STATUS_FINISHED.
    MATCH_TURN_STATUS_COMPLETE =    3    
    };

public enum GP_TBM_MatchesSortOrder {
    SORT_ORDER_MOST_RECENT_FIRST =    0,  // list the turn with match.LastUpdatedTime most recent first
    SORT_ORDER_SOCIAL_AGGREGATION =    1    // list the turn based on social relevance.
    };

/// <summary>
/// UNINITIALIZED is -1, so a zero-initialized field or default(GP_TBM_ParticipantResult) reads as
/// MATCH_RESULT_WIN, not as unset.
/// </summary>
public enum GP_TBM_ParticipantResult {
    MATCH_RESULT_UNINITIALIZED =    -1,
    MATCH_RESULT_WIN =         0,    // The current participant won the match
    MATCH_RESULT_LOSS =        1,    // The current participant lost the match
    MATCH_RESULT_TIE =         2,     // The current participant tied the match
    MATCH_RESULT_NONE =        3,     // The current participant had no result
    MATCH_RESULT_DISCONNECT =    4,     // The current participant disconnected from the match
    MATCH_RESULT_DISAGREED =   5      // There was a disagreement over the result
    };

public enum GeneralSettingsSubPanel
{
    none,
    audio,
    video,
    controls,
    vehicle,
    scenario,
    difficulty
};

public enum GeneralUnitSystem
{
    Metric,
    Imperial
};

/// <summary>
/// Unknown is 0, so a zero-initialized value reads as Unknown.
/// </summary>
public enum GoogleGender {
    Unknown = 0, 
    Male = 1, 
    Female = 2
}

/// <summary>
/// PURCHASED is 0, so a zero-initialized state reads as a purchase, not as unset.
/// </summary>
public enum GooglePurchaseState
{
    PURCHASED,
    CANCELED,
    REFUNDED
}


public enum IngredientUnit
{
	Spoon,
	Cup,
	Bowl,
	Piece,
}



/// <summary>
/// Values are implicit and count up from Bank = 0. Inserting or reordering entries renumbers every
/// later entry and changes any int already stored or mapped for it, so append new inputs at the
/// end. NoInput is 25, not 0 or -1, so a zero-initialized InputId reads as Bank.
/// </summary>
public enum InputId {
    Bank,
    Pitch,
    Yaw,
    Throttle,
    Axis5,
    Axis6,
    Axis7,
    Axis8,
    AddonTrigger,
    CH5,
    CH6,
    CH7,
    CH8,
    CH9,
    Pause,
    Camera,
    LookBack,
    Reset,
    Button10,
    Button11,
    Button12,
    AimMode,
    MainAddonCycle,
    CameraReset,
    PowerUp,
    NoInput,
    GuiClick,
    CameraAxisX,
    CameraAxisY,
    PlayerReset,
    OculusRecenter,
    Help,
    Chat,
    HideGUI,
    ControlRate,
    Screeenshot,
    X = Bank
    // add more inputs above this line!
    }



public enum InputPlatformType {
    Keyboard,
    Joystick,
    Touch,
    MobileAccelerometer
}



public enum InputValueType {
    Float,
    Boolean,
    Switch
}

/// <summary>
/// Numbering starts at 1, so 0 is not a named mode and a zero-initialized field matches none of
/// them.
/// </summary>
public enum IOSDateTimePickerMode
{
    Time = 1,
    Date = 2,
	DateAndTime = 3,
	CountdownTimer = 4
}


public enum IOSDialogResult
{
    YES,
    NO,
    RATED,
    REMIND,
    DECLINED
}


public enum InstagramPostResult {
    RESULT_OK,
    NO_APPLICATION_INSTALLED,
    USER_CANCELLED,
    SYSTEM_VERSION_ERROR,
    INTERNAL_EXCEPTION
};

public enum IOSGalleryLoadImageFormat
{
	PNG,
	JPEG,
}

/// <summary>
/// Members appear in the same order as OSXInAppPurchaseState, so the values 0 to 3 line up between
/// the two enums.
/// </summary>
public enum InAppPurchaseState {
    Purchased,
    Failed,
    Deferred,
    Restored
}

public enum iAdGravity {
	TOP,							//position ads to the top of the screen
	BOTTOM							//position ads to the bottom of the screen
}

public delegate void inputDelegate(float vl);	//  Callback type for handling easing override update calculations



public enum MP_MusicPlaybackState {
    Stopped,
    Playing,
    Paused,
    MPMInterrupted,
    SeekingForward,
    SeekingBackward
}


/// <summary>
/// Default is 0 and is a separate member from None, so a zero-initialized mode is Default rather
/// than no repeat.
/// </summary>
public enum MP_MusicRepeatMode {
    Default,
    None,
    One,
    All
}


/// <summary>
/// Default is 0 and is a separate member from Off, so a zero-initialized mode is Default rather
/// than Off.
/// </summary>
public enum MP_MusicShuffleMode {
    Default,
    Off,
    Songs,
    Albums
}

public enum MeasureUnits
{
    Meter,
    Feet
};

public enum MenuPanelType//Simulation Menu Panel types for submenu
{
	Scenario,
	GameMode,
	Track,
	Vehicle
};

/// <summary>
/// NO follows YES, so it is 1001. These values overlap OSXRateResult, where RATED is also 1000, so
/// a raw int alone does not say which of the two results it came from.
/// </summary>
public enum OSXDialogResult
{
    YES = 1000,
    NO
}

public enum OSXInAppPurchaseState {
    Purchased,
    Failed,
    Deferred,
    Restored
}

/// <summary>
/// Counting on from 1000, REMIND is 1001 and DECLINED is 1002.
/// </summary>
public enum OSXRateResult
{
    RATED = 1000,
    REMIND,
    DECLINED
}

/// <summary>
/// Center is -1, outside the 0-based range. Count is 2 and covers only Left and Right, so a loop
/// from 0 to Count - 1 never visits Center. Count is itself a member, not an eye.
/// </summary>
public enum OVREye {
  Center = -1,
  Left = 0,
  Right = 1,
  Count = 2, 
}

/// <summary>
/// A default OVRPose holds an all-zero Quaternion, which is not Quaternion.identity, so set
/// orientation before using the pose to rotate anything.
/// </summary>
public struct OVRPose
{
	public Vector3 position;
	public Quaternion orientation;
}

public interface OneSignalPlatform {
    void SetLogLevel(OneSignal.LOG_LEVEL logLevel, OneSignal.LOG_LEVEL visualLevel);
    
    void RegisterForPushNotifications();
    
    void SendTag(string tagName, string tagValue);
    
    void SendTags(IDictionary<string, string> tags);
    
    void GetTags();
    
    void DeleteTag(string key);
    
    void DeleteTags(IList<string> keys);
    
    void OnApplicationPause(bool paused);
    
    void IdsAvailable();
    
    void FireNotificationReceivedEvent(
        string jsonString,
        OneSignal.NotificationReceived notificationReceived);
}


public enum Order//Sorting Orderby values
{
	OrderByNone =0,
	OrderByGameName=1,
	OrderByGameMode =2,
	OrderByTrack = 3,					
	OrderByPlayers= 4,
	OrderByPing = 5,
}

/// <summary>
/// OrderAsc is 0, so a zero-initialized direction reads as ascending.
/// </summary>
public enum OrderType//Sorting order values
{
	OrderAsc=0,
	OrderDesc=1,				
}

public enum PoolEffectType
{
    Damage,
    Bullet,
    GeneralEffect,
    GUI,
    GUI3D,
    None,
}

public enum RCHeliType {
  Coaxial ,
  FixedPitch,
  CollectivePitch
}

public enum RoadStartOrientation {
	None,
	North,
	South,
	West,
	East,
}

public enum RootMotionComputationMode
{
	ZTranslation,
	XZTranslation,
	TranslationAndRotation,
}


/// <summary>
/// The nine positions of a 3 by 3 grid are listed row by row, so value = row * 3 + column. For
/// example, Middle is 1 * 3 + 1 = 4 and LowerRight is 8.
/// </summary>
public enum ScreenPosition
{
	UpperLeft,
	UpperMiddle,
	UpperRight,
	
	Left,
	Middle,
	Right,
	
	LowerLeft,
	LowerMiddle,
	LowerRight,
};



public enum SpeedUnits {
    kph,
    mph,
    knots,
    ms
}


public enum TOD_AmbientType
{
	None,
	Color,
}

public enum TOD_CloudQualityType
{
	Low,
	Medium,
	High,
}

public enum TOD_ColorOutputType
{
	Raw,
	Dithered,
}


public enum TOD_ColorRangeType
{
	Auto,
	HDR,
	LDR,
}


public enum TOD_ColorSpaceType
{
	Auto,
	Linear,
	Gamma,
}


public enum TOD_FogType
{
	None,
	Color,
	Directional,
}


public enum TOD_MeshQualityType
{
	Low,
	Medium,
	High,
}

public enum TOD_MoonPositionType
{
	OppositeToSun,
	Realistic,
}


public enum TOD_ReflectionType
{
	None,
}


public enum TOD_SkyQualityType
{
	PerVertex,
	PerPixel,
}


public enum TOD_StarQualityType
{
	Low,
	Medium,
	High,
}

public enum TOD_StarsPositionType
{
	Static,
	Rotating,
}


public enum TextureEditMode
{
    Multiply = 0,
    Add,
    Subtract,
    Divide,
    SetPixels
}


/// <summary>
/// Add (1) and Subtract (2) match TextureEditMode. However, 0 is SetPixels here and Multiply there,
/// and this enum has no 3 or 4, so a cast between the two changes meaning.
/// </summary>
public enum TextureEditModeAlpha
{
    SetPixels = 0,
    Add,
    Subtract
}


public enum TextureType
{
    UNKNOWN,
    PNG,
    JPG
}





public enum ThrottleType {
    NoGravity,
    Gravity
}


public enum TimeType {
    Simple,
    Complete
}


public enum TopBarTimers
{
    None,
    Elapsed,
    Remaining,
    Both,
    BestAndActual
}

public interface TPFrameHolder
{
    void addFrame(TPFameInfo frame);
}




/// <summary>
/// Each loader takes an even level and its unloader the next odd one: 0/1, 2/3 and 4/5.
/// kDefaultTaskLevel is -1, outside that range. kiTaskLevelFMonoTools shares 0 with
/// kTaskLevelResourcesStreamerLoader.
/// </summary>
public static class YTMReservedTaskLevels
{
	public const int kTaskLevelResourcesStreamerLoader = 0;
	public const int kTaskLevelResourcesStreamerUnloader = 1;

    public const int kTaskLevelLodGridLoader = 2;
	public const int kTaskLevelLodGridUnloader = 3;

    public const int kTaskLevelFResourceLoader = 4;
    public const int kTaskLevelFResourceUnloader = 5;

    public const int kDefaultTaskLevel = -1;

    // Used internally
    public const int kiTaskLevelFMonoTools = 0;
}

public enum dfClippingMethod : int
{
    Software,
    Shader
}

public enum dfControlOrientation : int
{
    Horizontal,
    Vertical
}



public enum dfDragDropState
{
    None,
    Dragging,
    Dropped,
    Denied,
    Cancelled,
    CancelledNoTarget
}

public enum dfFillDirection
{
    Horizontal,
    Vertical
}


public interface IDFMultiRender
{
    dfList<dfRenderData> RenderMultiple();
}

public interface IDFTouchInputSource
{
	int TouchCount { get; }

	IList<dfTouchInfo> Touches { get; }

	void Update();

	dfTouchInfo GetTouch( int index );

}


public enum dfGestureState
{
	None = 0,
	Possible,
	Began,
	Changed,
	Ended,
	Cancelled,
	Failed
}

[dfEventCategory("Animation Events")]
public delegate void TweenNotification( dfTweenPlayableBase sender );

public interface IDFVirtualScrollingTile
{
	int VirtualScrollItemIndex { get; set; }

	void OnScrollPanelItemVirtualize( object backingListItem );

	dfPanel GetDfPanel();
}

public interface IDataBindingComponent
{
    bool IsBound { get; }
    void Bind();
    void Unbind();
}

public interface IInputAdapter
{

    #region Keyboard input
	
	bool GetKeyDown( KeyCode key );
	
	bool GetKeyUp( KeyCode key );
	
	float GetAxis( string axisName );

    #endregion

    #region Mouse input

    float GetWheelScroll();

    Vector2 GetMousePosition();

    bool GetMouseButton( int button );
    
	bool GetMouseButtonDown( int button );
	
	bool GetMouseButtonUp( int button );

	#endregion

}

public interface INetSerializable
{
    bool Serialize( RawBuffer stream );

    bool Unserialize( RawBuffer stream );
}

public interface IObservableValue
{
    object Value { get; }

    bool HasChanged { get; }
}

public interface IPoolable
{
    void Release();
}

public interface IRendersText
{
    void UpdateFontInfo();
}

[dfEventCategory("Keyboard Input")]
public delegate void KeyPressHandler( dfControl control, dfKeyEventArgs keyEvent );



[dfEventCategory("Mouse Input")]
public delegate void MouseEventHandler(dfControl control, dfMouseEventArgs mouseEvent);



/// <summary>
/// Values are consecutive from ZeroValue = 0, unlike MyEnum, so they cannot be combined as bits.
/// </summary>
public enum MyCollectionEnum {
	ZeroValue = 0,
	FirstValue = 1,
	SecondValue = 2,
	ThirdValue = 3,
	ForthValue = 4,
}

/// <summary>
/// Values are powers of two and can be OR-ed, but the enum carries no [Flags] attribute. FirstValue
/// | SecondValue is 3, which names no member and prints as the number.
/// </summary>
public enum MyEnum {
	FirstValue = 1,
	SecondValue = 2,
	ThirdValue = 4,
	ForthValue = 8,
}

[dfEventCategory("Properties")]
public delegate void PropertyChangedEventHandler<T>( dfControl control, T value );

[dfEventCategory("Properties")]
public delegate void ValueChangedEventHandler<T>( object sender, T value );

public enum dfIntersectionType : int
{
	None,
	Inside,
	Intersecting
}


public delegate void dfGestureEventHandler<T>( T gesture ) where T : dfGestureBase;

/// <summary>
/// Values are implicit from None = 0 and follow the listed order, which is not alphabetical.
/// Inserting or reordering a code shifts every later value and any int already stored for it.
/// </summary>
public enum dfLanguageCode : int
{
    None,
	AB,
	AA,
	AF,
	SQ,
	AM,
	AR,
	AN,
	HY,
	AS,
	AE,
	AY,
	AZ,
	BA,
	EU,
	BE,
	BN,
	BH,
	BI,
	BS,
	BR,
	BG,
	MY,
	CA,
	CH,
	CE,
	ZH,
	CU,
	CV,
	KW,
	CO,
	HR,
	CS,
	DA,
	DV,
	NL,
	DZ,
	EN,
	EO,
	ET,
	FO,
	FJ,
	FI,
	FR,
	GD,
	GL,
	KA,
	DE,
	EL,
	GN,
	GU,
	HT,
	HA,
	HE,
	HZ,
	HI,
	HO,
	HU,
	IS,
	IO,
	ID,
	IA,
	IE,
	IU,
	IK,
	GA,
	IT,
	JA,
	JV,
	KL,
	KN,
	KS,
	KK,
	KM,
	KI,
	RW,
	KY,
	KV,
	KO,
	KJ,
	KU,
	LO,
	LA,
	LV,
	LI,
	LN,
	LT,
	LB,
	MK,
	MG,
	MS,
	ML,
	MT,
	GV,
	MI,
	MR,
	MH,
	MO,
	MN,
	NA,
	NV,
	ND,
	NR,
	NG,
	NE,
	SE,
	NO,
	NB,
	NN,
	NY,
	OC,
	OR,
	OM,
	OS,
	PI,
	PA,
	FA,
	PL,
	PT,
	PS,
	QU,
	RM,
	RO,
	RN,
	RU,
	SM,
	SG,
	SA,
	SC,
	SH,
	SR,
	SN,
	II,
	SD,
	SI,
	SK,
	SL,
	SO,
	ST,
	ES,
	SU,
	SW,
	SS,
	SV,
	TL,
	TY,
	TG,
	TA,
	TT,
	TE,
	TH,
	BO,
	TI,
	TO,
	TS,
	TN,
	TR,
	TK,
	TW,
	UG,
	UK,
	UR,
	UZ,
	VI,
	VO,
	WA,
	CY,
	FY,
	WO,
	XH,
	YI,
	YO,
	ZA,
	ZU
}

public enum dfMarkupDisplayType : int
{
    inline,
    block,
    listItem,
    inlineBlock,
    table,
    inlineTable,
    tableRowGroup,
    tableHeaderGroup,
    tableFooterGroup,
    tableRow,
    tableColumnGroup,
    tableColumn,
    tableCell,
    tableCaption,
    none,
    inherit
}



public enum dfMarkupTextAlign : int
{
    Left,
    Right,
    Center,
    Justify
}

public enum dfMarkupTextDecoration : int
{
    None,
    Underline,
    Overline,
    LineThrough
}



public enum dfMarkupTokenType : int
{
    Invalid,
    Text,
    Whitespace,
    Newline,
    StartTag,
    EndTag
}



public enum dfMarkupVerticalAlign : int
{
    Baseline,
    Top,
    Middle,
    Bottom,
    None
}

public enum dfMobileKeyboardTrigger : int
{
	Manual,
	ShowOnFocus,
	ShowOnClick
}

/// <summary>
/// Buttons combine as bits, e.g. Left | Middle is 5. None is 0 and never shows up in an AND test,
/// so compare it with ==.
/// </summary>
[Flags]
public enum dfMouseButtons : int
{
	None = 0,
	Left = 0x01,
	Right = 0x02,
	Middle = 0x04
}

public enum dfPlayDirection
{
    Forward,
    Reverse
}





public enum dfProgressFillMode
{
	Stretch,
	Fill
}

/// <summary>
/// Flags combine, so FlipHorizontal | FlipVertical is 3, meaning both. Test a single flip with a
/// bitwise AND rather than with ==.
/// </summary>
[Flags]
public enum dfSpriteFlip : int
{
    None = 0,
    FlipHorizontal = 0x01,
    FlipVertical = 0x02
}



public enum dfTextScaleMode : int
{
    None,
    ControlSize,
    ScreenResolution
}

public enum dfTweenLoopType
{
    Once,
    Loop,
    PingPong
}





public enum dfTweenState : int
{
	Stopped,
	Paused,
	Playing,
	Started
}

public enum dfVerticalAlignment : int
{
    Top,
    Middle,
    Bottom
}






namespace ChartboostSDK
{
	public enum CBClickError : int
	{
		UriInvalid = 0,
		UriUnrecognized = 1,
		AgeGateFailure = 2,
		Internal = 3
	}

	/// <summary>
	/// Numbering starts at 1, so 0 names no level type.
	/// </summary>
	public enum CBLevelType : int
	{
		// Highest level reached by a user.
		HIGHEST_LEVEL_REACHED = 1,
		//The level the user is currently playing at.
		CURRENT_AREA = 2,
		// Level that represents character progression.
		CHARACTER_LEVEL = 3,
		// A level indicator for any other sequential level not represented above.
		OTHER_SEQUENTIAL = 4,
		// A non-sequential level indicator.
		OTHER_NONSEQUENTIAL = 5
	}

	public enum CBStatusBarBehavior : int
	{
		/// <summary>
		/// Default. Chartboost will leave the status bar as it is.
		/// </summary>
		Ignore = 0,
		
		/// <summary>
		/// Chartboost will respect the user's preference to show or hide the status bar with the motion sensor button (if available), and will remain hidden until interacted with.
		/// </summary>
		RespectButtons = 1,
		
		/// <summary>
		/// Chartboost will respect the status bar preference as with the above, but will hide the bar as soon as it becomes visible.
		/// </summary>
		Respect = 2
	}
}

namespace DigitalOpus.MB.Core
{
	public enum MB2_LightmapOptions{
		preserve_current_lightmapping,
		ignore_UV2,
		copy_UV2_unchanged,
		generate_new_UV2_layout
	}

	public enum MB2_LogLevel{
		none,
		error,
		warn,
		info,
		debug,
		trace
	}

	/// <summary>
	/// Option names match MB_OutputOptions but the numbers differ. bakeIntoPrefab is 2 here and 0
	/// there, and bakeIntoSceneObject is 0 here and 3 there, so convert between the two enums by
	/// name, never by int.
	/// </summary>
	public enum MB2_OutputOptions
	{
		bakeIntoSceneObject,
		bakeMeshAssetsInPlace,
		bakeIntoPrefab
	}

	public enum MB2_PackingAlgorithmEnum{
		UnitysPackTextures,
		MeshBakerTexturePacker
	}

	public enum MB2_ValidationLevel{
		none,
		quick,
		robust
	}

	public enum MB_ObjsToCombineTypes{
		prefabOnly,
		sceneObjOnly,
		dontCare
	}

	public enum MB_OutputOptions{
		bakeIntoPrefab,
		bakeMeshsInPlace,
		bakeTextureAtlasesOnly,
		bakeIntoSceneObject
	}

	public enum MB_RenderType{
		meshRenderer,
		skinnedMeshRenderer
	}

	public delegate void ProgressUpdateDelegate(string msg, float progress);
}

namespace LorsaVex
{
	/// <summary>
	/// Numbering starts at 1, so a zero-initialized Error matches no member and is not
	/// OperationSuccess. The first block runs from 1 to 16 (InvalidEmailAddress = 16). The block
	/// from 1000 holds the codes marked CloudManager or PlayerPrefsCloud specific and ends at 1007.
	/// New general codes go after 16 so that the 1000 block keeps its numbers.
	/// </summary>
	public enum Error : int
	{
		// Basic success
		OperationSuccess = 1,
		// Basic failure
		OperationFailed,
		// Bad request
		BadRequest,
		// Connection does not belong to a user session
		RegistrationRequired,
		// User ID not available
		UnavailableUserID,
		// Login request required
		LoginRequired,
		// Authentication fail
		AuthenticationFailed,
		// User account is not active
		AccountInactive,
		// Failed because all databases were down
		AllGameDBDown,
		// Game data database is all full
		AllGameDBFull,
		// Email address not available
		UnavailableEmailAddress,
		// User alias not available
		UnavailableUserAlias,
		// We are having issues with our services. Please try again in a few minutes
		ServiceTemporarilyUnavailable,
		// Obsolete protocol version. Please upgrade to a newer version.
		ObsoleteProtocolVersion,
		// Invalid user alias. Only English letters and numbers are allowed.
		InvalidUserAlias,
		// Invalid email address.
		InvalidEmailAddress,

		// Not connected to the cloud (CloudManager specific)
		CloudUnavailable = 1000,
		// Request timed out (PlayerPrefsCloud specific)
		RequestTimedOut,
		// Cloud request error (PlayerPrefsCloud specific)
		RequestError,
		// Cloud sever error (PlayerPrefsCloud specific)
		ServerError,
		// Hashing operation failed (PlayerPrefsCloud specific)
		HashOperationFailed,
		// Registration data incorrect (PlayerPrefsCloud specific)
		RegistrationDataIncorrect,
		// Login data required (PlayerPrefsCloud specific)
		LoginDataRequired,
		// Authentication failed, password may have been changed (PlayerPrefsCloud specific)
		AuthFailedPasswordMyHaveBeenChanged
	}
}

namespace LorsaVex
{
	public enum GDBKeyType : int
	{
		Pref = 0,
		Score = 1,
		Stat = 2,
		InApp = 3,
		Achievement = 4,
		AnyUserData = 5
	}
}

namespace LorsaVex
{
	/// <summary>
	/// Declaration order is not numeric order: Overwrite is 0, Add 6, AppendAlways 7, and
	/// AppendHourly to AppendYearly fill 1 to 5. Look a value up by name, not by its position in
	/// the list.
	/// </summary>
	public enum GDBSetMode : int
	{
		// If the key already exists, it will be overwritten with a new value.
		Overwrite = 0,

		// This mode should be used for current-time sensitive stats--that is,
		// multiple server clients will always be modifying the datum concurrently, so
		// the order in which the updates are received will determine the final value.
		// For example, you can use this mode to store the high scores for a game.
		Add = 6,

		// If the key already exists on the server, the new value will always be
		// appended to the old value.
		// This means, for example, that doing this twice:
		//		 cloud.SetValue("myKey", "foo", "bar", LorsaVex.GDBSetMode.AppendAlways);
		// ... will result in "myKey" being set to "foobarfoobar"
		AppendAlways = 7,

		// If the key already exists, the new value will be *added* to the old value, but NOT
		// after resetting the value back to zero if the player's time is not the same. Note
		// that the server's data timestamp for most stats will be updated whether the value
		// is reset or not, so stats sample application shows the last timestamp when each score was
		// last updated.
		// This means, for example, if player has the value 100, which is updated to 200 today
		// using this mode, it will result in 300 in 2 days time, or 100 if they log back in next week
		AppendHourly = 1,
		/// <summary>
		/// The periodic append modes take 1 through 5 in order of period length, from AppendHourly
		/// = 1 up to AppendYearly = 5.
		/// </summary>
		AppendDaily = 2,
		AppendWeekly = 3,
		AppendMonthly = 4,
		/// <summary>
		/// Values here are set by hand and are out of declaration order. A new member added after
		/// AppendYearly without an explicit value would get 6 and share it with Add, so give new
		/// modes a number above 7.
		/// </summary>
		AppendYearly = 5
	}
}

namespace LorsaVex
{
	public enum GDBValueType : int
	{
		String = 0,
		Int
	};
}

namespace LorsaVex
{
	/// <summary>
	/// Always is 0, so a zero-initialized condition keeps the local value.
	/// </summary>
	public enum GameDatumMergeCondition : int
	{
		// Always keep the local value even if the remote value was set on different day.
		Always = 0,
	
		// Only keep the local value if it's bigger than the remote value.
		IfBigger = 1,
	
		// Only keep the local value if it's smaller than the remote value.
		IfSmaller = 2,

		// The same rule as Always.
		AlwaysFromClient = Always,

		Default = 3,

		AlwaysAdd = 4
	}
}

namespace LorsaVex
{
	/// <summary>
	/// Only Failed is 0, so a zero-initialized result reads as a failed merge.
	/// </summary>
	public enum GameDatumMergeResult : int
	{
		// The merge failed to execute (E.g. merge condition check failed)
		Failed = 0,
	
		// The merge was successful but didn't alter the local or remote value
		DidNothing = 1,
	
		// The merge was successful and the new value was uploaded to the remote
		DiscardedRemoteValue = 2,
	
		// The merge was successful and the new value was stored locally
		UpdatedLocalValue = 3
	}
}

namespace LorsaVex
{
	/// <summary>
	/// Game is 0, so a zero-initialized scope is the game scope, not a global one.
	/// </summary>
	public enum GameDatumScope : int
	{
		// Versus or game public data scope
		Game = 0,
	
		// Global public data scope
		GlobalPublic = 1,
	
		// Private data scope
		GlobalPrivate = 2,

		Profile = 3
	}
}
