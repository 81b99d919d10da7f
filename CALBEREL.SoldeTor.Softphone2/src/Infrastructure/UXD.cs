/*
 * Wraps Android toasts, dialogs and main-thread posting in static helpers, and turns each
 * callback-driven dialog into a Task. Each dialog helper builds an AlertDialog, completes a
 * TaskCompletionSource from its button or item click listeners, and returns that task, so callers
 * await the user's choice instead of wiring up listeners themselves. ShowCommands is built on
 * ShowItems, while ShowSystemAlert and ShowConfirmationAlert only preset arguments for ShowAlert.
 * Progress keeps the ProgressDialog it creates so the caller can update or dismiss it later.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Infrastructure
{
    public static class UXD
    {
        /// <summary>
        /// Pairs a list label with the action ShowCommands runs when that label is picked; Handler
        /// may be null, and then picking the item does nothing.
        /// </summary>
        public class Command
        {
            public readonly string Text;
            public readonly System.Action Handler;
            public readonly CommandType Type;

            public Command(string title, System.Action handler, CommandType type = CommandType.Other)
            {
                Text = title;
                Handler = handler;
                Type = type;
            }
        };
        public class Commands : List<Command>
        {
        };

        public enum CommandType { Cancel, Destroy, Other };

        private static volatile Handler handler = null;

        public static void InvokeOnMainThread(System.Action action)
        {
            // On the first call handler is null, so the null-conditional yields null, which
            // differs from MainLooper and builds the Handler. Two threads racing here may each
            // build one, and either one posts to the same main looper.
            if (handler?.Looper != Looper.MainLooper) { handler = new Handler(Looper.MainLooper); }
            // Post queues the action instead of running it inline, so even a caller already on the
            // main thread sees it run later.
            handler.Post(action);
        }

        public static void ShowToast(Context context, string message)
        {
            Toast.MakeText(context, message, ToastLength.Long).Show();
        }

        public static void ShowNotImplementedAlert(Context context)
        {
            ShowAlert(context, "Not implemented");
        }

        public static Task ShowAlert(Context context, string message)
        {
            return ShowAlert(context, "Alert", message, "OK");
        }

        /// <summary>
        /// The returned task completes with true from the positive button and false from the
        /// negative one, and only these click listeners set it.
        /// </summary>
        public static Task<bool> ShowAlert(Context context, string title, string message,
                                           string positiveButton = null, string negativeButton = null,
                                           WindowManagerTypes alertType = default(WindowManagerTypes))
        {
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();

            var alert = new AlertDialog.Builder(context);
            alert.SetTitle(title);
            alert.SetMessage(message);
            // A dialog with a positive button can't be closed with back or an outside tap, so the
            // user must press a button; without one it stays cancelable.
            alert.SetCancelable(positiveButton==null);
            if (positiveButton!=null)
            {
                alert.SetPositiveButton(positiveButton, (a, b) => tcs.SetResult(true));
            }
            if (negativeButton != null)
            {
                alert.SetNegativeButton(negativeButton, (a, b) => tcs.SetResult(false));
            }
            var al = alert.Create();
            // The default WindowManagerTypes value means the window type is left as the builder
            // made it; ShowSystemAlert passes SystemAlert to change it before Show.
            if (alertType != default(WindowManagerTypes)) 
            {
                al.Window.SetType(alertType);
            }
            al.Show();

            return tcs.Task;
        }

        public static Task<bool> ShowSystemAlert(Context context, string title, string message,
                                             string positiveButton = null, string negativeButton = null)
        {
            return ShowAlert(context, title, message, positiveButton, negativeButton, WindowManagerTypes.SystemAlert);
        }

        public static async Task<bool> ShowConfirmationAlert(Context context, string title = "Alert", string message = "Are you sure?",
                                                             string positiveButton = "Yes", string negativeButton = "No")
        {
            return await ShowAlert(context, title, message, positiveButton, negativeButton);
        }

        /// <summary>
        /// Completes with the edited text when the positive button is pressed and with null on the
        /// negative one. SetCancelable(false) stops back and outside taps from closing the dialog
        /// without setting the task.
        /// </summary>
        public static Task<string> ShowInput(Context context, string title, string def,
                                             string positiveButton = "OK", string negativeButton = "Cancel")
        {
            var tcs = new TaskCompletionSource<string>();

            var alert = new AlertDialog.Builder(context);
            var customTitle = new TextView(context);
            customTitle.SetTextColor(Color.Black);
            customTitle.TextSize = 20;
            customTitle.Typeface = Typeface.DefaultBold;
            var titleLayoutParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
            titleLayoutParams.SetMargins(0, 20, 0, 20);
            customTitle.LayoutParameters = titleLayoutParams;
            customTitle.Text = title;
            customTitle.Gravity = GravityFlags.Center;
            alert.SetCustomTitle(customTitle);

            alert.SetCancelable(false);
            var input = new EditText(context) { Text = def };
            var methodManager = (Android.Views.InputMethods.InputMethodManager)context.GetSystemService(Context.InputMethodService);
            // ToggleSoftInput flips the keyboard's visibility. This forced call shows the keyboard
            // while the dialog is built, and the same toggle in each button listener hides it
            // again, so removing either half leaves the keyboard in the wrong state.
            methodManager.ToggleSoftInput(Android.Views.InputMethods.ShowFlags.Forced, Android.Views.InputMethods.HideSoftInputFlags.None);

            alert.SetView(input);
            alert.SetPositiveButton(positiveButton, (a, b) =>
            {
                methodManager.ToggleSoftInput(Android.Views.InputMethods.ShowFlags.Implicit, Android.Views.InputMethods.HideSoftInputFlags.None);
                var text = input.Text;
                tcs.SetResult(text);
            });
            alert.SetNegativeButton(negativeButton, (a, b) =>
            {
                methodManager.ToggleSoftInput(Android.Views.InputMethods.ShowFlags.Implicit, Android.Views.InputMethods.HideSoftInputFlags.None);
                tcs.SetResult(null);
            });
            alert.Show();

            return tcs.Task;
        }

        /// <summary>
        /// Completes with the zero-based index of the tapped entry, in the order the items are
        /// given.
        /// </summary>
        public static Task<int> ShowItems(Context context, string title, params string[] items)
        {
            var tcs = new TaskCompletionSource<int>();

            var alert = new AlertDialog.Builder(context);
            alert.SetTitle(title);
            alert.SetItems(items, (sender, e) => tcs.SetResult(e.Which));
            alert.Show();

            return tcs.Task;
        }

        /// <summary>
        /// This method is async void, so callers can't await the choice or the handler; control
        /// returns to the caller once the dialog is shown.
        /// </summary>
        public static async void ShowCommands(Context context, string title, Commands commands)
        {
            // Labels are taken in list order, so the index that ShowItems returns selects the
            // matching Command below.
            var items = commands.Select(command => command.Text).ToArray();
            int result = await ShowItems(context, title, items);
            commands[result].Handler?.Invoke();
        }

        /// <summary>
        /// shows simple progress dialog
        /// </summary>
        /// <param name="context">dialog host context</param>
        /// <param name="title">dialog title</param>
        /// <param name="message">dialog message caption</param>
        public static Progress ShowProgress(Context context, string title, string message = "wokring...")
        {
            // The dialog is shown at once and can't be cancelled by the user, so the caller must
            // keep the returned Progress and call Hide to close it.
            var progress = new Progress(context, title, message);
            progress.Show();
            return progress;
        }

        public class Progress
        {
            private readonly ProgressDialog dialog;

            internal Progress(Context context, string title, string message) 
            {
                dialog = new ProgressDialog(context);
                dialog.SetTitle(title);
                dialog.SetMessage(message);
                dialog.SetCancelable(false);
            }

            public void Show()
            {
                Dialog.Show();
            }

            public void Hide()
            {
                Dialog.Dismiss();
            }

            /// <summary>
            /// Write-only; it replaces the dialog's message while the dialog stays on screen.
            /// </summary>
            public string Caption { set => Dialog.SetMessage(value); }

            public ProgressDialog Dialog => dialog;
        }
    }
}
