/*
 * Watches the phone's call state through the older PhoneStateListener callback and, while a call
 * rings, shows a pop-up that names the caller from the local identification data. Each state
 * change enters OnCallStateChanged. A state without the Ringing flag dismisses the pop-up. An
 * authorized ring whose number has an entry schedules ShowIdentificationDialog after a fixed,
 * cancellable delay. The alertDialog and alertDialogCancellationTokenSource fields are shared by
 * these methods, and DismissAlertDialog runs before each new schedule, so only the latest ring's
 * timer can lead to a show.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Telephony;
using Android.Views;
using CALBEREL.SoldeTor.Base;
using CALBEREL.SoldeTor.DataBase.Telephony;
using CALBEREL.SoldeTor.Environment;
using CALBEREL.SoldeTor.Localization;
using CALBEREL.SoldeTor.Logging;
using CallEntryType = CALBEREL.Atlas.PushNotifications.Client.PNCallTypes;

namespace CALBEREL.SoldeTor.Android.Telephony
{
    /// <summary>
    /// Legacy PhoneStateListener variant. The number arrives with each callback.
    /// </summary>
    public class GarveNixPhoneStateListener : PhoneStateListener
    {
        /// <summary>
        /// ShowIdentificationDialog assigns this field, and DismissAlertDialog dismisses and
        /// disposes the dialog it holds.
        /// </summary>
        global::Android.App.AlertDialog alertDialog = null;
        /// <summary>
        /// Replaced on each authorized ring that finds an entry; its token drives the delay, so
        /// cancelling it here stops the pending show.
        /// </summary>
        CancellationTokenSource alertDialogCancellationTokenSource = null;
        /// <summary>
        /// Used to create Device when it is missing, to get the layout inflater and as the dialog's
        /// context.
        /// </summary>
        Context context;

        public GarveNixPhoneStateListener(Context context)
        {
            this.context = context;
        }

        /// <summary>
        /// Dismisses any shown pop-up and cancels a pending delayed show. Failures are ignored.
        /// </summary>
        public void DismissAlertDialog()
        {
            // The field is read into a local first, so both calls act on the same dialog.
            try
            {
                var _alertDialog = alertDialog;
                _alertDialog?.Dismiss();
                _alertDialog?.Dispose();
            }
            catch { }
            // A separate try means a failure while dismissing the dialog still lets the pending
            // timer be cancelled.
            try
            {
                var cancellationTokenSource = this.alertDialogCancellationTokenSource;

                // Stays null until the first show has been scheduled.
                if (cancellationTokenSource is null)
                    return;

                // Cancelling moves the Task.Delay to Canceled, so its OnlyOnRanToCompletion
                // continuation never runs.
                if (!cancellationTokenSource.IsCancellationRequested)
                    cancellationTokenSource.Cancel();

                cancellationTokenSource.Dispose();
            }
            catch { }
        }

        /// <summary>
        /// Only purely numeric numbers are looked up; other input returns null.
        /// </summary>
        IdentificationEntry GetIdentificationEntry(string incomingNumber)
        {
            if (string.IsNullOrWhiteSpace(incomingNumber))
                return null;

            IdentificationEntry identificationEntry = null;
            long number;

            // The default integer style accepts leading or trailing whitespace and a leading sign,
            // but dashes, inner spaces or parentheses make TryParse fail and leave the result
            // null. Leading zeros are lost: "0891234" is looked up as 891234.
            if (long.TryParse(incomingNumber, out number))
                identificationEntry = CALBEREL.SoldeTor.DataBase.Telephony.Telephony.Instance.GetIdentificationEntry(number);

            return identificationEntry;
        }

        public override void OnCallStateChanged(CallState state, string incomingNumber)
        {
            // The callback can arrive before the app has created Device.
            if (Device.Instance == null)
                Device.Instance = new SoldeTor.Android.Environment.Device(this.context, this.context.PackageManager, this.context.PackageName);

            // Null becomes empty so that Shorten can read Length; GetIdentificationEntry then
            // returns null for it.
            if (incomingNumber == null)
                incomingNumber = string.Empty;

            // Only the first three digits are logged. For example, "0891234" is logged as
            // "089...".
            LogUncategorized.Instance.Write(
                () => "GarveNixPhoneStateListener.OnCallStateChanged: " +
                    $"CallAnnouncement = [{Device.Instance.CallAnnouncement}], " +
                    $"state = [{state}], " +
                    "incomingNumber = [" + Shorten(incomingNumber, "...") + "]");

            // Leaving the Ringing state closes the pop-up and cancels a pending show.
            if ((state & CallState.Ringing) != CallState.Ringing)
            {
                this.DismissAlertDialog();
                return;
            }

            // Without authorization a ring does nothing, and an earlier pop-up is not dismissed
            // here.
            if (Device.Instance.CallAnnouncement != AuthorizationStatus.Authorized)
                return;

            // A new ring replaces any earlier pop-up or pending timer.
            this.DismissAlertDialog();
            // The lookup follows the dismissal, so a ring from an unknown number still clears an
            // earlier pop-up and timer.
            var identificationEntry = GetIdentificationEntry(incomingNumber);

            if (identificationEntry == null)
                return;

            // Kept in the field for DismissAlertDialog and in a local whose token goes to
            // Task.Delay. FromCurrentSynchronizationContext throws if the calling thread has no
            // synchronization context, so this call needs one.
            var alertDialogCancellationTokenSource = this.alertDialogCancellationTokenSource = new CancellationTokenSource();

            // The delay is cancellable. The show runs only if the delay completed, and it runs on
            // the caller's synchronization context.
            Task.Delay(CALBEREL.SoldeTor.Base.UI.DELAY_ALERT_CALLANNOUNCEMENT, alertDialogCancellationTokenSource.Token).ContinueWith((t) =>
            {
                // Runs through the captured scheduler, after the delay has run to completion.
                this.ShowIdentificationDialog(identificationEntry);
            }, CancellationToken.None, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Keeps the first three characters and appends ending; input of three characters or fewer
        /// is returned whole, so "089" stays "089". Input must not be null.
        /// </summary>
        string Shorten(string input, string ending)
        {
            if (input.Length <= 3)
                return input;
            else
                return input.Substring(0, 3) + ending;
        }

        void ShowIdentificationDialog(IdentificationEntry identificationEntry)
        {
            // The authorization is checked again after the delay.
            if (Device.Instance.CallAnnouncement != AuthorizationStatus.Authorized)
                return;

            // With no name, first name, company or department there is nothing to show.
            if (string.IsNullOrWhiteSpace(identificationEntry.Company) &&
                    string.IsNullOrWhiteSpace(identificationEntry.Department) &&
                    string.IsNullOrWhiteSpace(identificationEntry.FirstName) &&
                    string.IsNullOrWhiteSpace(identificationEntry.Name))
                return;

            View layout = null;

            // The inflater is disposed after use, and the layout is inflated without a parent.
            using (var inflator = this.context.GetSystemService(Context.LayoutInflaterService) as LayoutInflater)
            {
                if (inflator != null)
                    layout = inflator.Inflate(Resource.Layout.alert_identificationentry, null);
            }

            if (layout == null)
            {
                // SetTitle is called twice, so the later Texts.App title replaces the
                // call-direction title. Trim applies only to the company or department part. For
                // example, an incoming call with FirstName "A", Name "B", an empty company and
                // department "Sales" gives "A B, Sales", and with both company and department
                // empty it gives "A B, ".
                alertDialog = new global::Android.App.AlertDialog.Builder(this.context, 2131755586)
                       .SetCancelable(true)
                       .SetIcon(Resource.Mipmap.notification_icon)
                       .SetMessage(identificationEntry.FirstName + @" " + identificationEntry.Name + @", " + (((identificationEntry.CallType & CallEntryType.Incoming) == CallEntryType.Incoming ? string.IsNullOrEmpty(identificationEntry.Company) ? identificationEntry.Department : identificationEntry.Company : string.IsNullOrEmpty(identificationEntry.Department) ? identificationEntry.Company : identificationEntry.Department) ?? "").Trim(' ', ','))
                       .SetTitle((identificationEntry.CallType & CallEntryType.Outgoing) == CallEntryType.Outgoing ? Texts.CallAnnouncementOutgoing + " " + Texts.CallAnnouncementOutgoingTitle : Texts.CallAnnouncementIncoming + " " + Texts.CallAnnouncementIncomingTitle)
                       .SetNeutralButton(Texts.Close, (sender, e) => { })
                       .SetTitle(Texts.App)
                       .Create();
            }
            else
            {
                var textView_Header = layout.FindViewById<global::Android.Widget.TextView>(Resource.Id.header);
                var textView_Title = layout.FindViewById<global::Android.Widget.TextView>(Resource.Id.title);
                var textView_Subtitle = layout.FindViewById<global::Android.Widget.TextView>(Resource.Id.subtitle);
                // The header depends on the Outgoing flag, while the subtitle below depends on the
                // Incoming flag.
                textView_Header.Text = (identificationEntry.CallType & CallEntryType.Outgoing) == CallEntryType.Outgoing ? Texts.CallAnnouncementOutgoing + " " + Texts.CallAnnouncementOutgoingTitle : Texts.CallAnnouncementIncoming + " " + Texts.CallAnnouncementIncomingTitle;

                // Trim removes the joining space when one name part is empty: a null FirstName and
                // Name "B" give "B".
                var title = (identificationEntry.FirstName + " " + identificationEntry.Name).Trim();
                // For incoming calls the company comes first; otherwise the department comes
                // first.
                var subtitle = ((identificationEntry.CallType & CallEntryType.Incoming) == CallEntryType.Incoming ? string.IsNullOrEmpty(identificationEntry.Company) ? identificationEntry.Department : identificationEntry.Company : string.IsNullOrEmpty(identificationEntry.Department) ? identificationEntry.Company : identificationEntry.Department);

                // When only one line has text, it becomes the title and the subtitle row is
                // hidden.
                if (!string.IsNullOrWhiteSpace(title) && !string.IsNullOrWhiteSpace(subtitle))
                {
                    textView_Title.Text = title;
                    textView_Subtitle.Text = subtitle;
                    textView_Subtitle.Visibility = ViewStates.Visible;
                }
                else
                {
                    // For example, an empty title and the subtitle "Sales" put "Sales" in the
                    // title row.
                    textView_Title.Text = string.IsNullOrWhiteSpace(title) ? subtitle : title;
                    textView_Subtitle.Text = string.Empty;
                    textView_Subtitle.Visibility = ViewStates.Gone;
                }

                this.alertDialog = new global::Android.App.AlertDialog.Builder(this.context).SetCancelable(true).SetView(layout).Create();
            }

            if (this.alertDialog == null)
                return;

            // Non-modal, shown over the lock screen, not dimmed, and drawn as an overlay, which
            // needs the overlay permission.
            this.alertDialog.Window.AddFlags(WindowManagerFlags.NotTouchModal | WindowManagerFlags.ShowWhenLocked);
            this.alertDialog.Window.ClearFlags(WindowManagerFlags.DimBehind);
            this.alertDialog.Window.SetType(WindowManagerTypes.ApplicationOverlay);

            try
            {
                // If Show throws, for example without the overlay permission, the error is logged
                // and the callback returns normally.
                this.alertDialog.Show();
            }
            catch (Exception ex)
            {
                LogPushNotifications.Instance.Write(() => $"GarveNixPhoneStateListener.ShowIdentificationDialog: failed to display call partner info", ex);
            }
        }
    }
}
