/*
 * The softphone screen's bindable surface: a call list with a selected call, total time and header
 * text, and error text. Each button has separate Active, Visible or Enabled flags. Commands cover
 * mute, swapping hold, switching to one call and consultation transfer.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace SoldeTor.Softphone.Core.ViewModels;

public interface ISoftphoneViewModel
{
    /// <summary>
    /// SelectedCallId is settable, unlike SelectedCall, so the view selects a call by its id.
    /// </summary>
    Guid SelectedCallId { get; set; }
    ObservableCollection<ICallViewModel> Calls { get; }

    /// <summary>
    /// Indicates that at least on call exists
    /// </summary>
    bool IsAnyCallStarted { get; }

    /// <summary>
    /// Indicates that that all calls are ended
    /// </summary>
    bool IsAllCallsEnded { get; }

    /// <summary>
    /// The event is declared here directly; this interface does not extend INotifyPropertyChanged,
    /// although ICallViewModel does.
    /// </summary>
    event PropertyChangedEventHandler PropertyChanged;
    /// <summary>
    /// Dispose is a plain member; this interface does not extend IDisposable.
    /// </summary>
    void Dispose();

    string TotalSpentTime { get; }
    string DtmfTones { get; }
    string Header { get; }
    ICallViewModel SelectedCall { get; }

    string ErrorMessageTitle { get; }
    string ErrorMessage { get; }

    bool IsAcceptButtonActive { get; }
    bool IsRejectButtonActive { get; }
    bool IsDisconnectButtonActive { get; }
    bool IsHoldButtonActive { get; }
    bool IsKeypadButtonActive { get; }
    bool IsConsultationButtonActive { get; }
    bool IsMuteButtonActive { get; }
    bool IsLoudspeakerButtonActive { get; }

    bool IsAcceptButtonVisible { get; }
    bool IsRejectButtonVisible { get; }
    bool IsDisconnectButtonVisible { get; }
    bool IsHoldButtonVisible { get; }
    bool IsConsultationButtonVisible { get; }
    bool IsForwardButtonVisible { get; }
    bool IsRedirectButtonVisible { get; }

    bool IsRedirectButtonEnabled { get; }

    bool IsToggleButtonEnabled { get; }
    bool IsToggleButtonVisible { get; }
    bool HasMultipleCalls { get; }
    bool HasOneCall { get; }
    string HeaderSecondLine { get; }
    bool IsDialPadVisible { get; }
    bool IsMuted { get; }

    bool IsRendered { get; set; }

    void ToggleMute();

    void SwapHold();

    void SwapToCall(Guid callGuid);
    void ConsultationTransfer();
}
