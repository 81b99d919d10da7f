/*
 * Adapts the keyguard dismiss callback to three plain actions, one for each outcome: success,
 * cancel or error. Each override runs its action, skipping it when null, and then calls the base
 * handler.
 */
using System;
using Android.App;

namespace SoldeTor.Environment.Android
{
    internal class XPKeyguardDismissCallback : KeyguardManager.KeyguardDismissCallback
    {
        private Action _dismissSucessAction;
        private Action _dismissCancelAction;
        private Action _dismissErrorAction;

        /// <summary>
        /// The parameters come in the order success, cancel, error; any of them may be null.
        /// </summary>
        public XPKeyguardDismissCallback(Action dismissSucessAction, Action dismissCancelAction, Action dismissErrorAction)
        {
            _dismissErrorAction = dismissErrorAction;
            _dismissCancelAction = dismissCancelAction;
            _dismissSucessAction = dismissSucessAction;
        }

        public override void OnDismissError()
        {
            _dismissErrorAction?.Invoke();
            base.OnDismissError();
        }

        public override void OnDismissSucceeded()
        {
            _dismissSucessAction?.Invoke();
            base.OnDismissSucceeded();
        }

        public override void OnDismissCancelled()
        {
            _dismissCancelAction?.Invoke();
            base.OnDismissCancelled();
        }
    }
}
