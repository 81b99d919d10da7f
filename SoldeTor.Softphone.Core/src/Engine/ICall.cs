/*
 * Declares the contracts for a single call, its remote party and the set of tracked calls, with no
 * logic of its own. State handlers reach a call through ICall: the unholding handler, for example,
 * passes Id to the server unhold request and overwrites Capabilities from each server call-state
 * event. ICallCollection reports changes through one event that carries pairs of a call and a
 * CallChangeActionType. ICallPartner raises events carrying a string when its content or contact
 * id changes.
 */
using System;
using System.Threading.Tasks;
using SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MonoStates;
using System.Collections.Generic;
using SoldeTor.Softphone.Core.Engine.StateMachines.StateMachineEvents;
using System.ComponentModel;
using SoldeTor.Utility.Server.Models;

namespace SoldeTor.Softphone.Core.Engine
{
    /// <summary>
    /// A single call: its state, media and user actions.
    /// </summary>
    public interface ICall : INotifyPropertyChanged
    {
        /// <summary>
        /// Id is the key that FindCall, FindAnyCall and RemoveCall take, and the value the
        /// unholding handler sends to the server and writes to its log entries.
        /// </summary>
        Guid Id { get; }
        bool IsInbound { get; }
        bool AnsweredOnAnotherDevice { get; set; }
        bool EarlyMediaEnabled { get; set; }
        bool ShouldDetectSound { get; set; }

        /// <summary>
        /// Ringing has the same value as Signaling in CallIncomingState, so a call in either one
        /// compares equal to both.
        /// </summary>
        CallIncomingState IncomingState { get; set; }

        ICallPartner Partner { get; }

        MonoState State { get; set; }
        WebRTCState WebRTCState { get; }
        string SentDtmfTones { get; set; }

        /// <summary>
        /// Current Call Stream State
        /// </summary>
        CallStreamState AudioStreamState { get; }
        bool IsStreamInTerminalState { get; }
        /// <summary>
        /// Current Ice Connection State
        /// </summary>
        IceConnectionState IceConnectionState { get; }

        /// <summary>
        /// Replaced from server call-state events while the call is being unheld.
        /// </summary>
        CallCapability Capabilities { get; set; }

        bool IsOnHold { get; }
        bool IsStarted { get; }
        bool IsEnded { get; }
        bool IsMuted { get; }
        bool IsAnonimous { get; }

        void Disconnect();
        Task DisconnectMediaAsync();
        Task ResetMediaAsync();
        void Accept();
        void Reject();
        bool SetMute(bool isMute);

        Task<string> OnInitOutboundAsync();
        Task<string> OnInitInboundAsync(string outgoingSdp);
        Task OnEarlySdpForIncomingCallAsync(string outgoingSdp);
        Task OnReceiveSdpAsync(string sdp);

        void SendDtmfTones(string toneString);

        TimeSpan GetTimePassed();
        bool IsReadyForDisconnectingCallState();
        bool IsInProcessingCallState();
        bool IsInClosingCallState();
        bool IsInActiveCallProcessingState();
        bool IsInReadyForUserReactionState();
        bool IsReadyForAccepting();
        bool IsReadyForRejecting();
        bool IsReadyForUnholding();
        bool IsReadyForHolding();
        void ToggleHoldState();

        bool IsIceConnectionBroken();

        Task OnHeld();
        Task OnUnheld(); 
    }

    /// <summary>
    /// The remote party; a change raises ContentChanged or ContactIdChanged.
    /// </summary>
    public interface ICallPartner
    {
        event EventHandler<string> ContentChanged;
        event EventHandler<string> ContactIdChanged;

        string Number { get; }
        string DisplayName { get; }
        string ContactId { get; set; }
        bool IsEmpty { get; }

        /// <summary>
        /// Both overloads report success as a bool; the second also takes a number, while the first
        /// changes only the display name.
        /// </summary>
        bool TryToChange(string displayName);
        bool TryToChange(string displayName, string number);
    }

    /// <summary>
    /// The calls that are currently tracked, keyed by call id.
    /// </summary>
    public interface ICallCollection
    {
        /// <summary>
        /// FindCall and FindAnyCall take the same Guid key, and each returns an ICall.
        /// </summary>
        ICall FindCall(Guid callId);
        ICall FindAnyCall(Guid callId);
        (ICall call, CallChangeActionType changeType) TryAddCall(Guid newCallId, Func<Guid, ICall> callFactory, Func<ICall, ICall> updatePartner = null);
        (ICall call, CallChangeActionType changeType) AddCall(Guid newCallId, Func<Guid, ICall> callFactory, Func<ICall, ICall> updatePartner = null);
        void RemoveCall(Guid callId);
        List<ICall> GetAll();
        void Clear();
        bool Any();

        ICall FirstOrDefault();
        string ToString();
        /// <summary>
        /// Because the argument is a sequence of pairs, one raise can report several calls, each
        /// with its own action type such as CallAdded, Duplicate or EarlyCallUpdated.
        /// </summary>
        event EventHandler<IEnumerable<(ICall Call, CallChangeActionType)>> CallCollectionChanged;

        bool HasEarlyCall();
        bool IsEarlyCall(ICall call);
    }
}
