/*
 * Backs an announcement page with a stored hide flag, a dismiss label that follows that flag, and
 * a tap command. The command broadcasts its string parameter through MessagingCenter.
 */
#region Using Directives

using System;
using CALBEREL.SoldeTor.Localization;
using CALBEREL.SoldeTor.Settings;
using System.Windows.Input;
using Xamarin.Forms;

#endregion


namespace CALBEREL.SoldeTor.UI.ViewModels
{
    public class ViewModelInfoCallAnnouncement : ViewModelBase
    {
        #region Public Properties

        public string Dismiss =>
            HideInfoCallAnnouoncement ? Texts.ViewInfoCallAnnouncement_DismissHideInfo : Texts.ViewInfoCallAnnouncement_Dismiss;

        public bool HideInfoCallAnnouoncement
        {
            get => Settings.Settings.HideInfoCallAnnouoncement;
            set
            {
                // Equal values return early, so no change notifications are raised.
                if (value.Equals(Settings.Settings.HideInfoCallAnnouoncement))
                    return;

                Settings.Settings.HideInfoCallAnnouoncement = value;
                RaisePropertyChanged(nameof(HideInfoCallAnnouoncement));
                // Dismiss is derived from the flag, so it has to be re-raised with it.
                RaisePropertyChanged(nameof(Dismiss));
            }
        }

        public ICommand TapGestureCommand { get; private set; }

        #endregion
        #region Constructors

        public ViewModelInfoCallAnnouncement()
        {
            TapGestureCommand = new Command(OnTapGestureCommand);
        }

        #endregion

        #region Event Handlers

        private void OnTapGestureCommand(object commandParameter)
        {
            var messageCenter = MessagingCenter.Instance;
            // The parameter becomes the message name, with this view model as sender; a non-string
            // parameter throws InvalidCastException.
            messageCenter.Send(this, ((string) commandParameter));
        }

        #endregion
    }
}
