/*
 * Shows a two-button permission explanation dialog whose message and icon depend on the permission
 * kind, then reports the user's choice through a callback. OnCreateDialog inflates the layout,
 * fills it through SetDialogType and wraps it in a cancelable AlertDialog. OnCreateView makes the
 * window background transparent. Each button sets Result and dismisses the dialog, and OnDismiss
 * passes Result to Callback. A cancel by back press therefore reports whatever Result already
 * holds, which is false unless a button set it.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using CALBEREL.SoldeTor.Logging;
using CALBEREL.SoldeTor.Environment.Core;
using CALBEREL.SoldeTor.Localization;
using Resource = CALBEREL.SoldeTor.Android.Resource;

namespace SoldeTor.Environment.Android
{
    public class CustomConfirmationDialog : DialogFragment
    {
        /// <summary>
        /// The inflated layout, kept so SetDialogType can look up its child views; it stays null
        /// when no inflater service is returned.
        /// </summary>
        private View _view;
        private ILogWithLevel _log;
        private GarveNixPermission _dialogType;
        /// <summary>
        /// When true, the right button shows the OK text from ViewInfoCallAnnouncement instead of
        /// the usual permission OK text.
        /// </summary>
        private bool _forSettings;

        /// <summary>
        /// Throws ArgumentNullException for a null log; the kind and flag are only stored here and
        /// used once the dialog is built.
        /// </summary>
        public CustomConfirmationDialog(ILogWithLevel log, GarveNixPermission dialogType, bool forSettings)
        {
            _log = log ?? throw new ArgumentNullException(nameof(log));
            _dialogType = dialogType;
            _forSettings = forSettings;
        }
        /// <summary>
        /// Starts false, is set by either button, and is read by OnDismiss.
        /// </summary>
        public bool Result { get; private set; }
        /// <summary>
        /// Receives Result when the dialog is dismissed; it may be left null, and then nothing is
        /// reported.
        /// </summary>
        public Action<bool> Callback { get; set; }


        public override global::Android.App.Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            LayoutInflater inflater = (LayoutInflater)Context.GetSystemService(Context.LayoutInflaterService);
            // A null root means the view is not attached to a parent here; the builder later sets
            // it as the dialog content.
            _view = inflater?.Inflate(Resource.Layout.CustomConfirmationLayout, null);

            AlertDialog.Builder builder = new AlertDialog.Builder(Activity);
            builder.SetCancelable(true);

            // Must run after inflation because it finds its views inside _view.
            SetDialogType(_dialogType);
            builder.SetView(_view);
            return builder.Create();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Clears the window background so only the layout's own drawing shows around the
            // content.
            Dialog?.Window?.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));
            return base.OnCreateView(inflater, container, savedInstanceState);
        }

        private void SetDialogType(GarveNixPermission dialogType)
        {
            TextView textViewMessage = _view?.FindViewById<TextView>(Resource.Id.textViewMessage);

            var buttonLeft = _view?.FindViewById<Button>(Resource.Id.buttonLeft);
            // Every lookup is null-checked, so a missing view or a failed inflate leaves that part
            // unset instead of throwing.
            if (buttonLeft != null)
            {
                buttonLeft.Text = Texts.PermissionDialogNotNowButtonText;
                buttonLeft.Click += ButtonLeft_Click;
            }

            var buttonRight = _view?.FindViewById<Button>(Resource.Id.buttonRight);
            if (buttonRight != null)
            {
                buttonRight.Text = _forSettings ? Texts.ViewInfoCallAnnouncement_OK : Texts.PermissionDialogOkButtonText;
                buttonRight.Click += ButtonRight_Click;
            }

            // Microphone keeps the icon the layout already has, while the other handled kinds
            // replace it; any unhandled kind leaves both message and icon as the layout defines
            // them.
            ImageView iconPermission = _view?.FindViewById<ImageView>(Resource.Id.iconPermission);

            if (dialogType == GarveNixPermission.Microphone)
            {
                if (textViewMessage != null)
                {
                    textViewMessage.Text = Texts.PermissionMicrophoneExplanationMessageAndroid;
                }
            }
            else if (dialogType == GarveNixPermission.Headset)
            {
               if (textViewMessage != null)
               {
                    textViewMessage.Text = Texts.PermissionBluetoothExplanationMessageAndroid;
               }  

               if (iconPermission != null)
               {
                    iconPermission.SetImageResource(Resource.Drawable.bluetooth);
               }
            }
            else if (dialogType == GarveNixPermission.Notifications)
            {
               if (textViewMessage != null)
               {
                    textViewMessage.Text = Texts.PermissionNotificationsExplanationMessageAndroid;
               }

               if (iconPermission != null)
               {
                    iconPermission.SetImageResource(Resource.Drawable.notification);
               }
            }  
            else if (dialogType == GarveNixPermission.IgnoreBackgroundDataRestrictions)
            {
               if (textViewMessage != null)
               {
                    textViewMessage.Text = Texts.IgnoreBackgroundDataRestrictionExplanationMessageAndroid;
               }

               if (iconPermission != null)
               {
                    iconPermission.SetImageResource(Resource.Drawable.datasaver);
               }
            }
        }

        /// <summary>
        /// The "not now" choice records a refusal before dismissing, so OnDismiss reports false.
        /// </summary>
        private void ButtonLeft_Click(object sender, EventArgs e)
        {
            Console.WriteLine("left clicked");
            Result = false;
            Dismiss();
        }

        private void ButtonRight_Click(object sender, EventArgs e)
        {
            Console.WriteLine("right clicked");
            Result = true;
            Dismiss();
        }

        /// <summary>
        /// Runs for button dismissals and for cancels alike, so the callback gets the last Result
        /// whichever way the dialog closes.
        /// </summary>
        public override void OnDismiss(IDialogInterface dialog)
        {
            Callback?.Invoke(Result);
            base.OnDismiss(dialog);
        }
    }
}
