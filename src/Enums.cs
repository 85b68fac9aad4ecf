// The game's enums, named and ordered by their callers.

// MidiUtils: NORMAL (PlayerState's default) is 0, the first step is type 1 (START) and only types 2
// and up count as directions, END never being among its steps; types >= UP are the action points.
public enum MapType
{
    NORMAL,
    START,
    END,
    UP,
    LEFTUP,
    RIGHTUP,
    LEFT,
    RIGHT,
    DOWN,
    SMALL,
    JUMP
}

public enum ObjectMoveType
{
    STAR,
    CIRCLE
}

public enum CharacterState
{
    IDLE,
    MOVE,
    JUMP,
    DIE
}

// Cast to int as error numbers; StageView.DoRollBack's own 5 and 999 and MapRegenaration's 9
// must stay apart from the cache and connection codes.
public enum AssetBundleStatus
{
    None,
    Checking,
    Done,
    TimeOut,
    UrlNotFound,
    AssetNotFound,
    AssetNull,
    AssetBundleNull,
    NoInternet,
    NotUpdatedCache = 10,
    LostConnection
}

// The first member is the value before initializing starts.
public enum FirebaseStatus
{
    Conecting,
    Initializing,
    Initialized,
    IsCompleted,
    IsFaulted,
    IsCanceled,
    TimeOut
}

public enum ConnectionStage
{
    IsChecking,
    IsConnected,
    IsDisconnected,
    TimeOut
}
