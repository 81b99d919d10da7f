/*
 * Exposes one tap command that publishes the tapped element's string parameter through
 * MessagingCenter, with this view model as sender, so subscribers registered for
 * ViewModelLoginScan senders can react.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace CALBEREL.SoldeTor.UI.ViewModels
{
	public class ViewModelLoginScan : ViewModelBase
	{
		#region Constructors
		public ViewModelLoginScan() : base()
		{
			this.TapGestureCommand = new Command((commandParameter) => this.OnTapGestureCommand(commandParameter));
		}
		#endregion

		#region Properties
		public ICommand TapGestureCommand { get; private set; }
		#endregion

		#region Methods
		private void OnTapGestureCommand(object commandParameter)
		{
			MessagingCenter.Send(this, (string)commandParameter);
		}
		#endregion
	}
}
