using CALBEREL.SoldeTor.Localization;
using System;
using System.Windows.Input;
using SoldeTor.Utility.Server.Models;

namespace CALBEREL.SoldeTor.UI.ViewItems
{
    /// <summary>
    /// View item for call forwarding view.
    /// </summary>
    public class ViewItemCallForwarding: ViewItemBase
    {
        #region Private Fields
        private string _entryValue;
        private CallForwardingFollowMe _followMe;
        private bool _isFollowMeOn;
        private CallForwarding _callForwarding;
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets or sets if input field is enabled for manual call forwarding type.
        /// </summary>
        public bool IsInputField { get; set; }
        /// <summary>
        /// Gets or sets the value of the input field.
        /// </summary>
        public string EntryValue { get { return _entryValue; } set { _entryValue = value; OnPropertyChanged(nameof(EntryValue)); } }
        /// <summary>
        /// Gets or sets the manual call forwarding.
        /// </summary>
        public CallForwardingType ManualCallForwardingType { get; set; }
        /// <summary>
        /// Gets or sets the entry changed command for input field.
        /// </summary>
        public ICommand EntryChangedCommand { get; set; }
        /// <summary>
        /// Gets or sets the follow me object.
        /// </summary>
        public CallForwardingFollowMe FollowMe { get { return _followMe; } set { _followMe = value; SetTitleBasedOnFollowMe(); OnPropertyChanged(nameof(FollowMe)); } }
        /// <summary>
        /// Gets or sets if fol follow me device is on.
        /// </summary>
        public bool IsFollowMeOn { get { return _isFollowMeOn; } set { _isFollowMeOn = value; SetTitleBasedOnFollowMe(); OnPropertyChanged(nameof(IsFollowMeOn)); } }
        /// <summary>
        /// Gets or sets the call forwarding item.
        /// </summary>
        public CallForwarding CallForwarding
        {
            get { return _callForwarding; }
            // Setting CallForwarding replaces Title each time; the title rules below decide what
            // the list row shows.
            set { _callForwarding = value; SetTitleBasedOnCallForwardingType(); OnPropertyChanged(nameof(CallForwarding)); }
        }
        #endregion

        /// <summary>
        /// Sets the title based on the follow me settings.
        /// </summary>
        private void SetTitleBasedOnFollowMe()
        {
            // Only a FollowMe with a Device can build a title; a null Device throws here.
            if (FollowMe != null)
            {
                if (IsFollowMeOn)
                {
                    // The active-device text is added directly after the number with no separator.
                    Title = FollowMe.Device.DisplayName + " | " + FollowMe.Device.DisplayNumber + Texts.ViewCallForwarding_ActiveDevice;
                }
                else
                {
                    Title = FollowMe.Device.DisplayName + " | " + FollowMe.Device.DisplayNumber;
                }
            }
        }

        /// <summary>
        /// Sets the title of the item based on the callforwarding type.
        /// </summary>
        private void SetTitleBasedOnCallForwardingType()
        {
            if(CallForwarding !=null)
            {
                // Types not listed here leave the previous Title unchanged.
                switch (CallForwarding.Type)
                {
                    case CallForwardingType.None:
                        Title = Texts.ViewCallForwarding_ForwardingTypeOff;
                        break;
                    case CallForwardingType.DoNotDisturb:
                        Title = Texts.ViewCallForwarding_ForwardingTypeDoNotDisturb;
                        break;
                    case CallForwardingType.Manual:
                        // Manual, Automatic and FollowMe all show the target number, prefixed by
                        // its number type.
                        SetTitleBasedOnCallForwardingNumberType();
                        break;
                    case CallForwardingType.Automatic:
                        SetTitleBasedOnCallForwardingNumberType();
                        break;
                    case CallForwardingType.FollowMe:
                        SetTitleBasedOnCallForwardingNumberType();
                        break;
                }
            }
        }

        /// <summary>
        /// Sets the title of the item based on the callforwarding number type.
        /// </summary>
        private void SetTitleBasedOnCallForwardingNumberType()
        {
            if (CallForwarding != null)
            {
                switch (CallForwarding.CallNumberType)
                {
                    // A custom number has no type label, so only the number is shown, as for
                    // unknown types.
                    case CallForwardingNumberType.Custom: { Title = CallForwarding.CallNumberToDisplay; break; }
                    case CallForwardingNumberType.Office: { Title = Texts.ViewCallForwarding_ForwardingNumberTypeOffice + " | " + CallForwarding.CallNumberToDisplay; break; }
                    case CallForwardingNumberType.Mobile: { Title = Texts.ViewCallForwarding_ForwardingNumberTypeMobile + " | " + CallForwarding.CallNumberToDisplay; break; }
                    case CallForwardingNumberType.HomeOffice: { Title = Texts.ViewCallForwarding_ForwardingNumberTypeHomeOffice + " | " + CallForwarding.CallNumberToDisplay; break; }
                    case CallForwardingNumberType.Private: { Title = Texts.ViewCallForwarding_ForwardingNumberTypePrivate + " | " + CallForwarding.CallNumberToDisplay; break; }
                    case CallForwardingNumberType.Voicemail: { Title = Texts.ViewCallForwarding_ForwardingNumberTypeVoicemail + " | " + CallForwarding.CallNumberToDisplay; break; }
                    default: { Title = CallForwarding.CallNumberToDisplay; break; }
                }
            }
        }
    }
}
