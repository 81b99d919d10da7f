using System;
using Android.App;
using Android.Content;
using CALBEREL.SoldeTor.Logging;

namespace SoldeTor.Environment.Android
{
    /// <summary>
    /// Lock-screen state for the call screens: whether the phone is locked, the phone state the
    /// call service reports, and asking the person to unlock before a view that needs it.
    /// </summary>
    public class LockManager
    {
        readonly Context _context;
        readonly ILogWithLevel _log;

        public LockManager(Context context, ILogWithLevel log)
        {
            _context = context ?? throw new ArgumentNullException(nameof(context));
            _log = log;
        }

        public PhoneState PhoneState { get; private set; }

        public static bool PhoneIsLocked(Context context)
        {
            return (context?.GetSystemService(Context.KeyguardService) as KeyguardManager)?.IsKeyguardLocked == true;
        }

        public void UpdatePhoneState(PhoneState phoneState)
        {
            _log?.Info2($"{PhoneState} -> {phoneState}");
            PhoneState = phoneState;
        }

        /// <summary>
        /// Runs onUnlocked at once when the phone is not locked; otherwise asks to dismiss the lock
        /// screen and runs the action that matches the person's answer.
        /// </summary>
        public void UnlockNow(Activity activity, Action onUnlocked, Action onCancelled, Action onError)
        {
            if (!PhoneIsLocked(activity ?? _context))
            {
                onUnlocked?.Invoke();
                return;
            }
            _log?.Info2("Request to dismiss the lock screen");
            var keyguardManager = (activity ?? _context).GetSystemService(Context.KeyguardService) as KeyguardManager;
            keyguardManager.RequestDismissKeyguard(activity, new XPKeyguardDismissCallback(onUnlocked, onCancelled, onError));
        }
    }
}
