/*
 * Registered as the Xamarin.Forms dependency for IKeyboardHelper, it hides the soft keyboard on
 * Android. It asks the current activity's input method manager to hide input for the focused
 * view's window, then clears focus from the window's root view.
 */
using Android.App;
using Android.Content;
using Android.Views.InputMethods;
using CALBEREL.SoldeTor.Services.Misc;
using Xamarin.Essentials;

[assembly: Xamarin.Forms.Dependency(typeof(CALBEREL.SoldeTor.Android.Classes.Services.AndroidKeyboardHelper))]

namespace CALBEREL.SoldeTor.Android.Classes.Services
{
    class AndroidKeyboardHelper : IKeyboardHelper
    {
        public void HideKeyboard()
        {
            var currentActivity = Xamarin.Essentials.Platform.CurrentActivity;
            var inputMethodManager = ((Context)currentActivity)?.GetSystemService(Context.InputMethodService) as InputMethodManager;
            // The activity can be null, and then the ?. chain also leaves the manager null, so
            // both are checked before either is used.
            if (inputMethodManager != null && currentActivity != null)
            {
                var token = currentActivity.CurrentFocus?.WindowToken;
                inputMethodManager.HideSoftInputFromWindow(token, HideSoftInputFlags.None);

                currentActivity.Window.DecorView.ClearFocus();
            }
        }
    }
}
