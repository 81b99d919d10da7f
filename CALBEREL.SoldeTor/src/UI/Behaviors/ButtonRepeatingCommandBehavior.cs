/*
 * Repeats a button's command while it is held. A press waits 500 ms, then starts a 100 ms timer
 * that runs the command on each tick while the repeat flag stays set and CanExecute is true; held
 * for one second, the command runs about five times, near 600, 700, 800, 900 and 1000 ms. Release,
 * an "OnSleep" message from App, or detaching calls CancelRepetition, which cancels a pending
 * delay and clears the flag so a running timer stops at its next tick.
 */
namespace CALBEREL.SoldeTor.UI.Behaviors
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using Xamarin.Forms;

    public class ButtonRepeatingCommandBehavior : Behavior<Xamarin.Forms.Button>
    {
        private CancellationTokenSource cancellationTokenSource;
        /// <summary>
        /// Shared with the timer callback; the timer keeps running only while this is true.
        /// </summary>
        private bool repeat;

        public ButtonRepeatingCommandBehavior()
        {
            cancellationTokenSource = null;
            repeat = false;
        }

        protected override void OnAttachedTo(Xamarin.Forms.Button button)
        {
            base.OnAttachedTo(button);
            button.Pressed += Button_Pressed;
            button.Released += Button_Released;
            MessagingCenter.Subscribe<App>(this, "OnSleep", sender => { CancelRepetition(); });
        }

        protected override void OnDetachingFrom(Xamarin.Forms.Button button)
        {
            CancelRepetition();
            try { button.Pressed -= Button_Pressed; } catch { }
            try { button.Released -= Button_Released; } catch { }
            try { MessagingCenter.Unsubscribe<App>(this, "OnSleep"); } catch { }
            base.OnDetachingFrom(button);
        }

        private void Button_Pressed(object sender, EventArgs e)
        {
            CancelRepetition();
            System.Windows.Input.ICommand command = null;
            var commandParameter = ((Xamarin.Forms.Button)sender).CommandParameter;
            // CanExecute is also checked at press; if it is false nothing is scheduled.
            if ((command = ((Xamarin.Forms.Button)sender).Command) is object && command.CanExecute(commandParameter))
            {
                cancellationTokenSource = new CancellationTokenSource();
                var token = cancellationTokenSource.Token;
                Task.Delay(500, token).ContinueWith(t =>
                {
                    // Cancellation can arrive after the delay has finished but before this
                    // continuation runs, which NotOnCanceled does not catch.
                    if (token.IsCancellationRequested) return;
                    repeat = true;
                    Device.StartTimer(TimeSpan.FromMilliseconds(100), () =>
                    {
                        // Once false, the flag stays false for this timer, so it stops even if
                        // CanExecute later turns true again.
                        repeat &= command.CanExecute(commandParameter);
                        if (repeat)
                        {
                            command.Execute(commandParameter);
                        }
                        return repeat;
                    });
                }, CancellationToken.None, TaskContinuationOptions.NotOnCanceled, TaskScheduler.FromCurrentSynchronizationContext());
            }
        }

        private void Button_Released(object sender, EventArgs e)
        {
            CancelRepetition();
        }

        private void CancelRepetition()
        {
            repeat = false;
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
