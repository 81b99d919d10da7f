/*
 * Shows one phone line's call state in a Xamarin.Forms view by turning a UIDialogState into an
 * icon prefix for the number label and a visibility setting for the Grid element.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using CALBEREL.SoldeTor.PushTypes;
using CALBEREL.SoldeTor.Softphone.Core;
using CALBEREL.SoldeTor.Softphone.Core.DialogStates;

namespace CALBEREL.SoldeTor.UI.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ViewSoftphone : ContentView
	{
		public ViewSoftphone()
		{
			InitializeComponent();
		}

        /// <summary>
        /// Each state either hides or shows Grid and sets the icon prefix; Idle and any unlisted
        /// state leave the prefix empty.
        /// </summary>
        public async void UpdateGUIPhoneLineState( string phoneNumber, UIDialogState dialogState )
        {
            string dialogStateIconName = "";

            switch ( dialogState )
            {
                case UIDialogState.Idle:
                    Grid.IsVisible = false;
                    break;

                case UIDialogState.Offering:
                    dialogStateIconName = Constants.IconCallReceived;
                    Grid.IsVisible = true;
                    break;

                case UIDialogState.Setup:
                    dialogStateIconName = Constants.IconCallOutgoingRinging;
                    Grid.IsVisible = true;
                    break;

                // Setup, Proceeding and Early all share the outgoing-ringing icon, so the label
                // cannot tell these three states apart.
                case UIDialogState.Proceeding:
                    dialogStateIconName = Constants.IconCallOutgoingRinging;
                    Grid.IsVisible = true;
                    break;

                case UIDialogState.Early:
                    dialogStateIconName = Constants.IconCallOutgoingRinging;
                    Grid.IsVisible = true;
                    break;

                // Confirmed and Terminated still set an icon in the label but hide Grid, just as
                // Idle does.
                case UIDialogState.Confirmed:
                    dialogStateIconName = Constants.IconCallProgress;
                    Grid.IsVisible = false;
                    break;

                case UIDialogState.Terminated:
                    dialogStateIconName = Constants.IconCallRejected;
                    Grid.IsVisible = false;
                    break;

                default:
                    Grid.IsVisible = false;
                    break;
            }

            // The label is rewritten in every state; with an empty prefix it starts with a space,
            // for example " 123".
            LabelPhoneNumber.Text = dialogStateIconName + " " + phoneNumber;
        }
    }
}
