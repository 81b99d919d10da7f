namespace SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MultiStates;

/// <summary>
/// Empty is the default value (0); NotInService is the stopped service.
/// </summary>
public enum MultiState
{
    Empty,
    Unknown = Empty,
    /// <summary>
    /// Service stopped
    /// </summary>
    NotInService,
    /// <summary>
    /// Starting state monitoring
    /// </summary>
    Initiating,
    /// <summary>
    /// Phone is unregistered at the phone server.
    /// The API session is established, but the user doesn't interact with the API yet.
    /// </summary>
    LineOutOfService,
    /// <summary>
    /// Phone is registered for phone server.
    /// API interaction is possible
    /// </summary>
    LineInService,
    Idle = LineInService,
    IDLE = LineInService,
    Connected = LineInService,
    ServiceStarted = LineInService,
    /// <summary>
    /// XCC processing call
    /// </summary>
    Processing,
    CallConnected = Processing,
    /// <summary>
    /// Call offered
    /// </summary>
    SoftphoneOpening,
    /// <summary>
    /// Service is reconnecting
    /// </summary>
    Reconnecting,
    /// <summary>
    /// Some problem with call found on API server and device.
    /// </summary>
    Synchronizing,

    /// <summary>
    /// Call states of the older single-call machine that 006's bridge still reads; the multi machine does not enter them.
    /// </summary>
    CallDialing,
    CallOnHold,
    ConferenceCall,

    /// <summary>
    /// Error sits at int.MaxValue so that later members never collide with it.
    /// </summary>
    Error = int.MaxValue
}
