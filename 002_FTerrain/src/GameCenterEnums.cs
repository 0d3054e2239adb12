/// <summary>
/// Game Center option sets: leaderboard spans and collections, invite responses, send modes, match
/// types, photo sizes, connection state and turn-based results.
/// </summary>
public enum GCBoardTimeSpan {
    ALL_TIME = 2,
    WEEK = 1,
    TODAY = 0
}

/// <summary>
/// Same names and values as GCBoardTimeSpan and GK_TimeSpan (TODAY 0, WEEK 1, ALL_TIME 2), so an
/// int cast converts between them.
/// </summary>
public enum GCBoardTimeSpanEx {
    ALL_TIME = 2,
    WEEK = 1,
    TODAY = 0
}

/// <summary>
/// FRIENDS is 0 here, the reverse of GPCollectionType, where GLOBAL is 0.
/// </summary>
public enum GCCollectionType {
    GLOBAL = 1,
    FRIENDS = 0
}

public enum GK_CollectionType {
    GLOBAL = 1,
    FRIENDS = 0
}

public enum GK_InviteRecipientResponse {
    Accepted,
    Declined,
    Failed,
    Incompatible,
    UnableToConnect,
    NoAnswer
}

public enum GK_MatchSendDataMode {
    RELIABLE,
    UNRELIABLE
}

public enum GK_MatchType {
    TurnBased,
    RealTime
}

public enum GK_PhotoSize {
    GKPhotoSizeSmall,
    GKPhotoSizeNormal
}

public enum GK_PlayerConnectionState {
    Unknown,
    Connected,
    Disconnected
}

public enum GK_TimeSpan {
    ALL_TIME = 2,
    WEEK = 1,
    TODAY = 0
}

public enum GK_TurnBasedMatchOutcome {
    None,
    Quit,
    Won,
    Lost,
    Tied,
    TimeExpired,
    First,
    Second,
    Third,
    Fourth
}

public enum GK_TurnBasedMatchStatus {
    Unknown,
    Open,
    Ended,
    Matching
}

public enum GK_TurnBasedParticipantStatus {
    Unknown,
    Invited,
    Declined,
    Matching,
    Active,
    Done
}
