/*
 * Turns a press held for half a second into one run of the button's command. Pressing starts a 500
 * ms cancellable delay; if nothing cancels it first, the command runs on the synchronization
 * context captured at the press. Releasing, any property change on the button, an "OnSleep"
 * message from App, or detaching cancels the pending delay through the shared
 * cancellationTokenSource, so a short tap never reaches the command.
 */
namespace CALBEREL.SoldeTor.UI.Behaviors
{
    using System;
    using System.ComponentModel;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Xamarin.Forms;

    public class ButtonLongTapCommandBehavior : Behavior<Xamarin.Forms.Button>
    {
        /// <summary>
        /// Source for the delay of the press now pending; each press replaces it.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;

        public ButtonLongTapCommandBehavior()
        {
            cancellationTokenSource = null;
        }

        /// <summary>
        /// When set, used instead of the button's own CommandParameter.
        /// </summary>
        public object CommandParameter { get; set; }

        protected override void OnAttachedTo(Xamarin.Forms.Button button)
        {
            base.OnAttachedTo(button);
            button.Pressed += Button_Pressed;
            button.PropertyChanged += Button_PropertyChanged;
            button.Released += Button_Released;
            MessagingCenter.Subscribe<App>(this, "OnSleep", sender => { CancelLongTap(); });
        }

        protected override void OnDetachingFrom(Xamarin.Forms.Button button)
        {
            CancelLongTap();
            try { button.Pressed -= Button_Pressed; } catch { }
            try { button.PropertyChanged -= Button_PropertyChanged; } catch { }
            try { button.Released -= Button_Released; } catch { }
            try { MessagingCenter.Unsubscribe<App>(this, "OnSleep"); } catch { }
            base.OnDetachingFrom(button);
        }

        private void Button_Pressed(object sender, EventArgs e)
        {
            CancelLongTap();
            ICommand command = null;
            if ((command = ((Xamarin.Forms.Button)sender).Command) is object)
            {
                cancellationTokenSource = new CancellationTokenSource();
                // The parameter is read at press time, so later changes do not affect the run
                // already pending.
                var commandParameter = CommandParameter ?? ((Xamarin.Forms.Button)sender).CommandParameter;
                // Cancelling ends the delay task as cancelled, and NotOnCanceled then skips the
                // continuation; only a delay that finishes checks CanExecute and executes.
                Task.Delay(500, cancellationTokenSource.Token).ContinueWith(t =>
                {
                    if (command.CanExecute(commandParameter))
                    {
                        command.Execute(commandParameter);
                    }
                }, CancellationToken.None, TaskContinuationOptions.NotOnCanceled, TaskScheduler.FromCurrentSynchronizationContext());
            }
        }

        private void Button_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            CancelLongTap();
        }

        private void Button_Released(object sender, EventArgs e)
        {
            CancelLongTap();
        }

        private void CancelLongTap()
        {
            if (cancellationTokenSource is object && !cancellationTokenSource.IsCancellationRequested)
            {
                cancellationTokenSource.Cancel();
                try
                {
                    cancellationTokenSource.Dispose();
                }
                catch
                {
                }
            }
        }
    }
}
