using System;
using System.ComponentModel;
using Xamarin.Forms;
using SoldeTor.Softphone.Core.Engine;
using SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MonoStates;
using SoldeTor.Utility.Server.Models;

namespace SoldeTor.Softphone.Core.ViewModels;

/// <summary>
/// Per-call view model; its flags drive which call buttons are enabled.
/// </summary>
public interface ICallViewModel : INotifyPropertyChanged, IDisposable
{
    /// <summary>
    /// Unique call id
    /// </summary>
    Guid CallId { get; }

    /// <summary>
    /// Indicates that call should be showed
    /// </summary>
    bool IsStarted { get; }

    /// <summary>
    /// Indicates if there are no calls on API server
    /// </summary>
    bool IsEnded { get; }

    /// <summary>
    /// Indicates that call is on hold
    /// </summary>
    bool IsOnHold { get; }

    /// <summary>
    /// Number of name of calling caller
    /// </summary>
    string Partner { get; }

    /// <summary>
    /// User avatar
    /// </summary>
    ImageSource PartnerAvatar { get; }

    /// <summary>
    /// Availavble tones for sending
    /// </summary>
    string DtmfTones { get; }

    /// <summary>
    /// WebRTC connection state
    /// </summary>
    IceConnectionState IceConnectionState { get; }

    /// <summary>
    /// Media connection state
    /// </summary>
    CallIncomingState IncomingState { get; }
    /// <summary>
    /// Stream state of the call's audio, separate from IncomingState.
    /// </summary>
    CallStreamState AudioStreamState { get; }

    /// <summary>
    /// Current state
    /// </summary>
    MonoState State { get; }
    /// <summary>
    /// Connection state on the WebRTCState scale, separate from the ICE scale of
    /// IceConnectionState.
    /// </summary>
    WebRTCState WebRTCState { get; }

    /// <summary>
    /// Indicates true if there is incomming call
    /// </summary>
    bool IsInbound { get; }

    /// <summary>
    /// Indecates wheether media connection
    /// </summary>
    bool IsStreamInTerminalState { get; }
    TimeSpan DurationTime { get; }

    CallCapability Capabilities { get; }

    /// <summary>
    /// Can* members follow the call's Capabilities, while IsReadyFor* members follow its current
    /// state.
    /// </summary>
    bool CanAnswer { get; }
    bool CanDrop { get; }
    bool CanHold { get; }
    bool CanUnhold { get; }
    bool CanStartConsultation { get; }

    /// <summary>
    /// Reject is avaible 
    /// </summary>
    bool IsReadyForReject { get; }

    /// <summary>
    /// Accept is available
    /// </summary>
    bool IsReadyForAccept { get; }

    /// <summary>
    /// Disconnecting is available
    /// </summary>
    bool IsReadyForDisconnect { get; }

    /// <summary>
    /// True while the call is being torn down, when new actions on it should not be offered.
    /// </summary>
    bool IsInClosingCallState();

    bool IsReadyForHold { get; }
    bool IsReadyForUnhold { get; }

    void Disconnect();

    void Accept();

    void Reject();

    void SendDtmfTones(string toneString);

    void ToggleHoldState();

    bool IsMuted { get; }

    /// <summary>
    /// Returns whether the mute state was applied.
    /// </summary>
    bool SetMute(bool isMute);

    string Description { get; }

    string MultiCallDescription { get; }

    /// <summary>
    /// Time
    /// </summary>
    string SpentTime { get; }

    string Header { get; }

    /// <summary>
    /// Settable, so the screen can change which call is selected.
    /// </summary>
    bool IsSelected { get; set; }

    int FontSize { get; }

    double Opacity { get; }
}
