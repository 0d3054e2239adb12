/// <summary>
/// Google Play Games option sets: achievement states and types, leaderboard spans and collections,
/// connection state, log levels, app-state and activity result codes, invitations, quests and
/// real-time messaging.
/// </summary>
public enum GPAchievementState {
    STATE_UNLOCKED,
    STATE_REVEALED,
    STATE_HIDDEN
}

public enum GPAchievementType {
    TYPE_STANDARD,
    TYPE_INCREMENTAL
}

/// <summary>
/// Uses the same values as the Game Center spans: TODAY 0, WEEK 1, ALL_TIME 2.
/// </summary>
public enum GPBoardTimeSpan {
    ALL_TIME = 2,
    WEEK = 1,
    TODAY = 0
}

/// <summary>
/// GLOBAL is 0 and FRIENDS 1, opposite to GCCollectionType, so casting one to the other through int
/// swaps their meaning.
/// </summary>
public enum GPCollectionType {
    GLOBAL = 0,
    FRIENDS = 1
}

public enum GPConnectionState {
    STATE_UNCONFIGURED,
    STATE_DISCONNECTED,
    STATE_CONNECTING,
    STATE_CONNECTED
}

/// <summary>
/// Starts at 1, so 0 names no member.
/// </summary>
public enum GPGameRequestType {
    TYPE_GIFT = 1,
    TYPE_WISH = 2
}

public enum GPLogLevel {
    VERBOSE,
    INFO,
    WARNING,
    ERROR
}

/// <summary>
/// Codes jump from 7 to 14, then to 2000, so they are not a dense range and cannot index an array.
/// </summary>
public enum GP_AppStateStatusCodes {
    STATUS_OK = 0,
    STATUS_INTERNAL_ERROR = 1,
    STATUS_CLIENT_RECONNECT_REQUIRED = 2,
    STATUS_NETWORK_ERROR_STALE_DATA = 3,
    STATUS_NETWORK_ERROR_NO_DATA = 4,
    STATUS_NETWORK_ERROR_OPERATION_DEFERRED = 5,
    STATUS_NETWORK_ERROR_OPERATION_FAILED = 6,
    STATUS_DEVELOPER_ERROR = 7,
    STATUS_INTERRUPTED = 14,
    STATUS_TIMEOUT = 15,
    STATUS_WRITE_OUT_OF_DATE_VERSION = 2000,
    STATUS_WRITE_SIZE_EXCEEDED = 2001,
    STATUS_STATE_KEY_NOT_FOUND = 2002,
    STATUS_STATE_KEY_LIMIT_EXCEEDED = 2003
}

/// <summary>
/// RESULT_OK is -1 and RESULT_CANCELED 0, so a default-initialised field reads as canceled.
/// </summary>
public enum GP_GamesActivityResultCodes {
    RESULT_OK = -1,
    RESULT_CANCELED = 0,
    RESULT_FIRST_USER = 1,
    RESULT_RECONNECT_REQUIRED = 10001,
    RESULT_SIGN_IN_FAILED = 10002,
    RESULT_LICENSE_FAILED = 10003,
    RESULT_APP_MISCONFIGURED = 10004,
    RESULT_LEFT_ROOM = 10005,
    RESULT_NETWORK_FAILURE = 10006,
    RESULT_SEND_REQUEST_FAILED = 10007,
    RESULT_INVALID_ROOM = 10008
}

public enum GP_InvitationType {
    INVITATION_TYPE_REAL_TIME,
    INVITATION_TYPE_TURN_BASED
}

/// <summary>
/// Listed out of numeric order: SERVICE_UPDATING (18) comes before SERVICE_VERSION_UPDATE_REQUIRED
/// (2).
/// </summary>
public enum GP_PlayServicesStatus {
    SUCCESS = 0,
    SERVICE_MISSING = 1,
    SERVICE_UPDATING = 18,
    SERVICE_VERSION_UPDATE_REQUIRED = 2,
    SERVICE_DISABLED = 3,
    SERVICE_INVALID = 9
}

public enum GP_QuestSortOrder {
    SORT_ORDER_RECENTLY_UPDATED_FIRST,
    SORT_ORDER_ENDING_SOON_FIRST
}

public enum GP_QuestState {
    STATE_UPCOMING = 1,
    STATE_OPEN = 2,
    STATE_ACCEPTED = 3,
    STATE_COMPLETED = 4,
    STATE_EXPIRED = 5,
    STATE_FAILED = 6
}

/// <summary>
/// Values 1 to 6 match GP_QuestState member for member; the last two jump to 101 and 102 and have
/// no state counterpart.
/// </summary>
public enum GP_QuestsSelect {
    SELECT_UPCOMING = 1,
    SELECT_OPEN = 2,
    SELECT_ACCEPTED = 3,
    SELECT_COMPLETED = 4,
    SELECT_EXPIRED = 5,
    SELECT_FAILED = 6,
    SELECT_COMPLETED_UNCLAIMED = 101,
    SELECT_ENDING_SOON = 102
}

public enum GP_RTM_MessageType {
    Reliable,
    Unreliable
}

/// <summary>
/// Same order as GP_RTM_MessageType: the reliable member is 0, the unreliable one 1.
/// </summary>
public enum GP_RTM_PackageType {
    RELIABLE,
    UNRELIABLE
}

public enum GP_RTM_ParticipantStatus {
    STATUS_NOT_INVITED_YET,
    STATUS_INVITED,
    STATUS_JOINED,
    STATUS_DECLINED,
    STATUS_LEFT,
    STATUS_FINISHED,
    STATUS_UNRESPONSIVE
}
