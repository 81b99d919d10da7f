namespace SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MonoStates;

/// <summary>
/// The value 2 is skipped: Signaling is pinned to 3, so stored or sent numeric values stay stable.
/// Do not renumber.
/// </summary>
public enum MonoState
{
    /// <summary>
    /// No data
    /// </summary>
    Empty,
    None = Empty,
    /// <summary>
    /// Outbound call initializing
    /// </summary>
    Dialing,
    /// <summary>
    /// Inbound call is pushed
    /// </summary>
    Signaling = 3,
    /// <summary>
    /// Call is accepting
    /// </summary>
    Accepting,
    /// <summary>
    /// Call is rejecting
    /// </summary>
    Rejecting,
    /// <summary>
    /// All calls are connected.
    /// </summary>
    Connected,
    /// <summary>
    /// The user user declined the call because of the user is busy
    /// </summary>
    Busy,
    /// <summary>
    /// Call disconnect requested
    /// </summary>
    Disconnecting,
    /// <summary>
    /// No active calls
    /// </summary>
    Idle,
    /// <summary>
    /// The softphone was opened but didn't interact with the user yet.
    /// </summary>
    Initiating,
    /// <summary>
    /// Connection is broken and trying repair
    /// </summary>
    Repair,
    /// <summary>
    /// Requested hold state. User will not be interacting with the call.
    /// </summary>
    Holding,
    /// <summary>
    /// Call is on hold
    /// </summary>
    OnHold,
    /// <summary>
    /// User requested unhold.
    /// </summary>
    Unholding,
    Held = OnHold,
    Held_Puttingheld = Holding,
    Held_Hung = Unholding,

    // Names the Android platform code uses for the same values.
    Incoming = Signaling,
    Null = Empty,
    IncomingBusy = Busy,
    Disconnected = Disconnecting,
    Completed = Idle,
    Failed = Error,
    Accepted = Accepting,
    InitialAndLocalAccept = Accepting,
    InitialSendAnswer = Accepting,
    ConnectingBla = Accepting,
    Alerting = Dialing,
    UserProgression = Dialing,

    /// <summary>
    /// Outbound call, the remote side is ringing (told apart from Dialing and Incoming by the telecom connection).
    /// </summary>
    Ringing = 15,
    /// <summary>
    /// More than one call is in progress.
    /// </summary>
    MultipleCalls = 16,
    /// <summary>
    /// Swapping between the active and the held call.
    /// </summary>
    SwapHold = 17,

    /// <summary>
    /// Error sits at int.MaxValue so that later members never collide with it.
    /// </summary>
    Error = int.MaxValue
}
