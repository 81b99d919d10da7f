/*
 * Shows one chat as a page: the message history comes from a web view loaded from the service, and
 * below it sit a native editor, a send control, an attachment control and a dial-in button.
 * OnShown registers handlers, applies the current connection state and loads the chat page;
 * OnUnload removes those handlers, clears the chat id in the web app settings and sends ChatClose
 * to the server. Whether input is allowed depends on two inputs, the connection state from
 * SetConnectionState and the chat state from SetEnabled, and both are combined in
 * SetEnabledInternal, which fades the input bar and rebuilds the toolbar. Sending goes through
 * EventController, guarded by a busy flag and an activity image, and unsent drafts are cached per
 * chat session id in App.CachedChatMessages. Attachments come from the clipboard, a shared file,
 * the photo picker or the camera, and each hands a stream to the attachment view.
 */
using CALBEREL.Atlas.Web.ServerPush.Base;
using CALBEREL.SoldeTor.Base;
using CALBEREL.SoldeTor.Base.ExtensionMethods;
using CALBEREL.SoldeTor.Chats;
using CALBEREL.SoldeTor.Contacts;
using CALBEREL.SoldeTor.Environment;
using CALBEREL.SoldeTor.Environment.Core;
using CALBEREL.SoldeTor.Logging;
using CALBEREL.SoldeTor.Localization;
using CALBEREL.SoldeTor.Mvc.Dto.Chats;
using CALBEREL.SoldeTor.Net;
using CALBEREL.SoldeTor.UI.Controls;
using CALBEREL.SoldeTor.UI.Navigation;
using MR.Gestures;
using Newtonsoft.Json;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using BaseUI = CALBEREL.SoldeTor.Base.UI;
using Device = Xamarin.Forms.Device;

namespace CALBEREL.SoldeTor.UI.Views
{
    /// <summary>
    /// Implementation of a chat view.
    /// </summary>
    /// <seealso cref="Xamarin.Forms.ContentPage" />
    /// <seealso cref="CALBEREL.SoldeTor.UI.Views.IViewConnectionState" />
    /// <seealso cref="CALBEREL.SoldeTor.UI.Views.IViewSetEnabled" />
    /// <seealso cref="CALBEREL.SoldeTor.UI.Views.IViewWebView" />
    public partial class ViewChat : ContentPage, IViewConnectionState, IViewSetEnabled, IViewShown, IViewUnload, IViewWebView
    {
        #region Private constants

        /// <summary>
        /// Editor_TextChanged tests the editor text against this pattern to choose a font 2.5 times
        /// larger. The pattern is anchored with ^ and $, and its outer group repeats between one
        /// and three times, with each repetition allowing spaces before and after one alternative
        /// of the inner group.
        /// </summary>
        private const string PATTERN_EMOJIS = @"^(?:[ ]*(?:\ud83c\udff4\udb40\udc67\udb40\udc62(?:\udb40\udc65\udb40\udc6e\udb40\udc67|\udb40\udc73\udb40\udc63\udb40\udc74|\udb40\udc77\udb40\udc6c\udb40\udc73)\udb40\udc7f|\ud83d\udc68(?:\ud83c\udffc\u200d(?:\ud83e\udd1d\u200d\ud83d\udc68\ud83c[\udffb-\udfff]|\ud83c[\udf3e\udf73\udf7c\udf93\udfa4\udfa8\udfeb\udfed]|\ud83d[\udcbb\udcbc\udd27\udd2c\ude80\ude92])|\ud83c[\udfff\udffe\udffd\udffc\udffb]\u200d(?:\ud83e\udd1d\u200d\ud83d\udc68(?:\ud83c[\udffc-\udfff])|\ud83c[\udf3e\udf73\udf7c\udf93\udfa4\udfa8\udfeb\udfed]|\ud83d[\udcbb\udcbc\udd27\udd2c\ude80\ude92])|\u200d(?:\u2764\ufe0f\u200d(?:\ud83d\udc8b\u200d)?\ud83d\udc68|(?:\ud83d[\udc68\udc69])\u200d(?:\ud83d\udc66\u200d\ud83d\udc66|\ud83d\udc67\u200d(?:\ud83d[\udc66\udc67]))|\ud83d\udc66\u200d\ud83d\udc66|\ud83d\udc67\u200d(?:\ud83d[\udc66\udc67])|(?:\ud83d[\udc68\udc69])\u200d(?:\ud83d[\udc66\udc67])|[\u2695\u2696\u2708]\ufe0f|\ud83d[\udc66\udc67]|\ud83c[\udf3e\udf73\udf7c\udf93\udfa4\udfa8\udfeb\udfed]|\ud83d[\udcbb\udcbc\udd27\udd2c\ude80\ude92])|(?:\ud83c\udffb\u200d[\u2695\u2696\u2708]|\ud83c\udfff\u200d[\u2695\u2696\u2708]|\ud83c\udffe\u200d[\u2695\u2696\u2708]|\ud83c\udffd\u200d[\u2695\u2696\u2708]|\ud83c\udffc\u200d[\u2695\u2696\u2708])\ufe0f|\ud83c\udffb\u200d(?:\ud83c[\udf3e\udf73\udf7c\udf93\udfa4\udfa8\udfeb\udfed]|\ud83d[\udcbb\udcbc\udd27\udd2c\ude80\ude92])|\ud83c[\udffc-\udfff])|(?:\ud83e\uddd1\ud83c\udffb\u200d\ud83e\udd1d\u200d\ud83e\uddd1|\ud83d\udc69\ud83c\udffc\u200d\ud83e\udd1d\u200d\ud83d\udc69)\ud83c\udffb|\ud83e\uddd1(?:\ud83c\udfff\u200d\ud83e\udd1d\u200d\ud83e\uddd1(?:\ud83c[\udffb-\udffe])|\u200d\ud83e\udd1d\u200d\ud83e\uddd1)|(?:\ud83e\uddd1\ud83c\udffe\u200d\ud83e\udd1d\u200d\ud83e\uddd1|\ud83d\udc69\ud83c\udfff\u200d\ud83e\udd1d\u200d\ud83d\udc69)(?:\ud83c[\udffb-\udffd])|(?:\ud83e\uddd1\ud83c\udffc\u200d\ud83e\udd1d\u200d\ud83e\uddd1|\ud83d\udc69\ud83c\udffd\u200d\ud83e\udd1d\u200d\ud83d\udc69)(?:\ud83c[\udffb\udffc])|\ud83d\udc69(?:\ud83c\udffe\u200d(?:\ud83e\udd1d\u200d\ud83d\udc68(?:\ud83c[\udffb-\udffd\udfff])|\ud83c[\udf3e\udf73\udf7c\udf93\udfa4\udfa8\udfeb\udfed]|\ud83d[\udcbb\udcbc\udd27\udd2c\ude80\ude92])|\ud83c\udffc\u200d(?:\ud83e\udd1d\u200d\ud83d\udc68(?:\ud83c[\udffb-\udffe])|\ud83c[\udf3e\udf73\udf7c\udf93\udfa4\udfa8\udfeb\udfed]|\ud83d[\udcbb\udcbc\udd27\udd2c\ude80\ude92])|\ud83c\udffb\u200d(?:\ud83e\udd1d\u200d\ud83d\udc68(?:\ud83c[\udffc-\udfff])|\ud83c[\udf3e\udf73\udf7c\udf93\udfa4\udfa8\udfeb\udfed]|\ud83d[\udcbb\udcbc\udd27\udd2c\ude80\ude92])|\ud83c\udffd\u200d(?:\ud83e\udd1d\u200d\ud83d\udc68(?:\ud83c[\udffb\udffc\udffe\udfff])|\ud83c[\udf3e\udf73\udf7c\udf93\udfa4\udfa8\udfeb\udfed]|\ud83d[\udcbb\udcbc\udd27\udd2c\ude80\ude92])|\u200d(?:\u2764\ufe0f\u200d(?:\ud83d\udc8b\u200d(?:\ud83d[\udc68\udc69])|\ud83d[\udc68\udc69])|\ud83c[\udf3e\udf73\udf7c\udf93\udfa4\udfa8\udfeb\udfed]|\ud83d[\udcbb\udcbc\udd27\udd2c\ude80\ude92])|\ud83c\udfff\u200d(?:\ud83c[\udf3e\udf73\udf7c\udf93\udfa4\udfa8\udfeb\udfed]|\ud83d[\udcbb\udcbc\udd27\udd2c\ude80\ude92]))|\ud83d\udc69\u200d\ud83d\udc69\u200d(?:\ud83d\udc66\u200d\ud83d\udc66|\ud83d\udc67\u200d(?:\ud83d[\udc66\udc67]))|(?:\ud83e\uddd1\ud83c\udffd\u200d\ud83e\udd1d\u200d\ud83e\uddd1|\ud83d\udc69\ud83c\udffe\u200d\ud83e\udd1d\u200d\ud83d\udc69)(?:\ud83c[\udffb-\udffd\udfff])|\ud83d\udc69\u200d\ud83d\udc66\u200d\ud83d\udc66|\ud83d\udc69\u200d\ud83d\udc69\u200d(?:\ud83d[\udc66\udc67])|(?:\ud83d\udc41\ufe0f\u200d\ud83d\udde8|\ud83d\udc69(?:\ud83c\udfff\u200d[\u2695\u2696\u2708]|\ud83c\udffe\u200d[\u2695\u2696\u2708]|\ud83c\udffc\u200d[\u2695\u2696\u2708]|\ud83c\udffb\u200d[\u2695\u2696\u2708]|\ud83c\udffd\u200d[\u2695\u2696\u2708]|\u200d[\u2695\u2696\u2708])|(?:(?:\u26f9|\ud83c[\udfcb\udfcc]|\ud83d\udd75)\ufe0f|\ud83d\udc6f|\ud83e[\udd3c\udc6f])\u200d[\u2640\u2642]|(?:\u26f9|\ud83c[\udfcb\udfcc]|\ud83d\udd75)(?:\ud83c[\udffb-\udfff])\u200d[\u2640\u2642]|(?:\ud83c[\udfc3\udfc4\udfca]|\ud83d[\udc6e\udc71\udc73\udc77\udc81\udc82\udc86\udc87\ude45-\ude47\ude4b\ude4d\ude4e\udea3\udeb4-\udeb6]|\ud83e[\udd26\udd37-\udd39\udd3d\udd3e\uddb8\uddb9\uddd6-\udddd])(?:(?:\ud83c[\udffb-\udfff])\u200d[\u2640\u2642]|\u200d[\u2640\u2642])|\ud83c\udff4\u200d\u2620)\ufe0f|\ud83d\udc69\u200d\ud83d\udc67\u200d(?:\ud83d[\udc66\udc67])|\ud83c\udff3\ufe0f\u200d\ud83c\udf08|\ud83d\udc15\u200d\ud83e\uddba|\ud83d\udc69\u200d\ud83d\udc66|\ud83d\udc69\u200d\ud83d\udc67|\ud83c\uddfd\ud83c\uddf0|\ud83c\uddf4\ud83c\uddf2|\ud83c\uddf6\ud83c\udde6|[#\*0-9]\ufe0f\u20e3|\ud83c\udde7(?:\ud83c[\udde6\udde7\udde9-\uddef\uddf1-\uddf4\uddf6-\uddf9\uddfb\uddfc\uddfe\uddff])|\ud83c\uddf9(?:\ud83c[\udde6\udde8\udde9\uddeb-\udded\uddef-\uddf4\uddf7\uddf9\uddfb\uddfc\uddff])|\ud83c\uddea(?:\ud83c[\udde6\udde8\uddea\uddec\udded\uddf7-\uddfa])|\ud83e\uddd1(?:\ud83c[\udffb-\udfff])|\ud83c\uddf7(?:\ud83c[\uddea\uddf4\uddf8\uddfa\uddfc])|\ud83d\udc69(?:\ud83c[\udffb-\udfff])|\ud83c\uddf2(?:\ud83c[\udde6\udde8-\udded\uddf0-\uddff])|\ud83c\udde6(?:\ud83c[\udde8-\uddec\uddee\uddf1\uddf2\uddf4\uddf6-\uddfa\uddfc\uddfd\uddff])|\ud83c\uddf0(?:\ud83c[\uddea\uddec-\uddee\uddf2\uddf3\uddf5\uddf7\uddfc\uddfe\uddff])|\ud83c\udded(?:\ud83c[\uddf0\uddf2\uddf3\uddf7\uddf9\uddfa])|\ud83c\udde9(?:\ud83c[\uddea\uddec\uddef\uddf0\uddf2\uddf4\uddff])|\ud83c\uddfe(?:\ud83c[\uddea\uddf9])|\ud83c\uddec(?:\ud83c[\udde6\udde7\udde9-\uddee\uddf1-\uddf3\uddf5-\uddfa\uddfc\uddfe])|\ud83c\uddf8(?:\ud83c[\udde6-\uddea\uddec-\uddf4\uddf7-\uddf9\uddfb\uddfd-\uddff])|\ud83c\uddeb(?:\ud83c[\uddee-\uddf0\uddf2\uddf4\uddf7])|\ud83c\uddf5(?:\ud83c[\udde6\uddea-\udded\uddf0-\uddf3\uddf7-\uddf9\uddfc\uddfe])|\ud83c\uddfb(?:\ud83c[\udde6\udde8\uddea\uddec\uddee\uddf3\uddfa])|\ud83c\uddf3(?:\ud83c[\udde6\udde8\uddea-\uddec\uddee\uddf1\uddf4\uddf5\uddf7\uddfa\uddff])|\ud83c\udde8(?:\ud83c[\udde6\udde8\udde9\uddeb-\uddee\uddf0-\uddf5\uddf7\uddfa-\uddff])|\ud83c\uddf1(?:\ud83c[\udde6-\udde8\uddee\uddf0\uddf7-\uddfb\uddfe])|\ud83c\uddff(?:\ud83c[\udde6\uddf2\uddfc])|\ud83c\uddfc(?:\ud83c[\uddeb\uddf8])|\ud83c\uddfa(?:\ud83c[\udde6\uddec\uddf2\uddf3\uddf8\uddfe\uddff])|\ud83c\uddee(?:\ud83c[\udde8-\uddea\uddf1-\uddf4\uddf6-\uddf9])|\ud83c\uddef(?:\ud83c[\uddea\uddf2\uddf4\uddf5])|(?:\ud83c[\udfc3\udfc4\udfca]|\ud83d[\udc6e\udc71\udc73\udc77\udc81\udc82\udc86\udc87\ude45-\ude47\ude4b\ude4d\ude4e\udea3\udeb4-\udeb6]|\ud83e[\udd26\udd37-\udd39\udd3d\udd3e\uddb8\uddb9\uddd6-\udddd])(?:\ud83c[\udffb-\udfff])|(?:\u26f9|\ud83c[\udfcb\udfcc]|\ud83d\udd75)(?:\ud83c[\udffb-\udfff])|(?:[\u261d\u270a-\u270d]|\ud83c[\udf85\udfc2\udfc7]|\ud83d[\udc42\udc43\udc46-\udc50\udc66\udc67\udc70\udc72\udc74-\udc76\udc78\udc7c\udc83\udc85\udccc\udd74\udd7a\udd90\udd95\udd96\ude4c\ude4f\udec0\udecc]|\ud83e[\udd0f\udd18-\udd1c\udd1e\udd1f\udd30-\udd36\uddb5\uddb6\uddbb\uddd2-\uddd5])(?:\ud83c[\udffb-\udfff])|(?:[\u231a\u231b\u23e9-\u23ec\u23f0\u23f3\u25fd\u25fe\u2614\u2615\u2648-\u2653\u267f\u2693\u26a1\u26aa\u26ab\u26bd\u26be\u26c4\u26c5\u26ce\u26d4\u26ea\u26f2\u26f3\u26f5\u26fa\u26fd\u2705\u270a\u270b\u2728\u274c\u274e\u2753-\u2755\u2757\u2795-\u2797\u27b0\u27bf\u2b1b\u2b1c\u2b50\u2b55]|\ud83c[\udc04\udccf\udd8e\udd91-\udd9a\udde6-\uddff\ude01\ude1a\ude2f\ude32-\ude36\ude38-\ude3a\ude50\ude51\udf00-\udf20\udf2d-\udf35\udf37-\udf7c\udf7e-\udf93\udfa0-\udfca\udfcf-\udfd3\udfe0-\udff0\udff4\udff8-\udfff]|\ud83d[\udc00-\udc3e\udc40\udc42-\udcfc\udcff-\udd3d\udd4b-\udd4e\udd50-\udd67\udd7a\udd95\udd96\udda4\uddfb-\ude4f\ude80-\udec5\udecc\uded0-\uded2\uded5\udeeb\udeec\udef4-\udef9]|\ud83e[\udd10-\udd1e\udd20-\udd27\udd30\udd33-\udd3a\udd3c-\udd3e\udd40-\udd45\udd47-\udd4b\udd50-\udd5e\udd80-\udd91\uddc0]|[\u26f9\u270a-\u270d]|\ud83c[\udf85\udfc2-\udfc4\udfc7\udfca]|\ud83d[\udc42\udc43\udc46-\udc50\udc66-\udc69\udc6e\udc70-\udc78\udc7c\udc81-\udc83\udc85-\udc87\udcaa\udd74\udd75\udd7a\udd90\udd95\udd96\ude45-\ude47\ude4b-\ude4f\udea3\udeb4-\udeb6\udec0\udecc]|\ud83e[\udd0f\udd18-\udd1f\udd26\udd30-\udd39\udd3c-\udd3e\uddb5\uddb6\uddb8\uddb9\uddbb\uddcd-\uddcf\uddd1-\udddd])?)[ ]*){1,3}$";

        #endregion

        #region Private data members

        /// <summary>
        /// Last visibility applied by SetActiveSpeaker; when a new call asks for the same
        /// visibility, no animation is started.
        /// </summary>
        private bool activeSpeakerIsVisible;
        /// <summary>
        /// Cancels the delayed display of the activity image; ShowActivity(true) creates it and
        /// ShowActivity(false) cancels and disposes it.
        /// </summary>
        private CancellationTokenSource activityCancellationTokenSource;
        /// <summary>
        /// Guard that makes repeated ShowActivity calls with the same value do nothing.
        /// </summary>
        private bool activityIsVisible;
        /// <summary>
        /// Set by HandleOnSleep to whether stopping the activity animation actually stopped
        /// something, and read by HandleOnResume to restart it; ShowActivity(false) resets it.
        /// </summary>
        private bool animationWasRunning;
        /// <summary>
        /// Last state passed to SetConnectionState, starting at Unknown; only Connected lets
        /// SetEnabledInternal enable input.
        /// </summary>
        private ConnectionStates connectionState;
        /// <summary>
        /// Cancels the pending 250 ms delayed SetEnabledInternal(true) that SetConnectionState
        /// schedules; it is replaced on every SetConnectionState call and cancelled by SetEnabled.
        /// </summary>
        private CancellationTokenSource connectionStateCancellationTokenSource;
        /// <summary>
        /// Backing field of Contacts, initialised to an empty string in the constructor.
        /// </summary>
        private string contacts;
        /// <summary>
        /// Last dial-in visibility applied by SetMediaStatusSpeech, used to skip redundant fades.
        /// </summary>
        private bool dialInButtonIsVisible;
        /// <summary>
        /// Base editor font size, remembered so Editor_TextChanged can scale up from it and restore
        /// it.
        /// </summary>
        private double fontSize;
        /// <summary>
        /// Chat-level enabled flag from SetEnabled; it is combined with the connection state in
        /// SetEnabledInternal.
        /// </summary>
        private bool isEnabled;
        /// <summary>
        /// Nullable so the first SetEnabledInternal call always applies, because null never equals
        /// a bool; afterwards it holds the last effective enabled state.
        /// </summary>
        private bool? isEnabledInternal;
        /// <summary>
        /// Set by SetEnabled; chooses the members view type and is one of the conditions for the
        /// dial-in button.
        /// </summary>
        private bool isMeeting;
        private bool isAudioConference;
        /// <summary>
        /// Becomes true when the input bar fade-in finishes and false when the fade-out finishes;
        /// SetEnabledInternal reads it to choose between toggling the send control and fading the
        /// whole bar.
        /// </summary>
        private bool isVisible;
        /// <summary>
        /// Last speech status, kept so SetEnabledInternal can re-evaluate dial-in visibility after
        /// the enabled state changes.
        /// </summary>
        private string mediaStatusSpeech;
        /// <summary>
        /// True while a send request is in flight, so a second tap cannot send the same text twice.
        /// </summary>
        private bool sendingTextMessage;
        /// <summary>
        /// Makes OnSizeAllocated compute the initial layout only once.
        /// </summary>
        private bool sizeAllocated;
        /// <summary>
        /// Created lazily by WebViews.
        /// </summary>
        private List<WebViewUI> webViews;

        #endregion

        #region Public constructor

        /// <summary>
        /// Public constructor.
        /// </summary>
        public ViewChat()
        {
            // Must run first, because the following lines read the Editor created from XAML.
            this.InitializeComponent();

            // Set font size for send message editor and remind font size to detect emoji chars
            this.Editor.FontSize = (Screen.Instance.Scale < 3 ? 15 : 18);
            this.connectionState = ConnectionStates.Unknown;
            this.contacts = string.Empty;
            // The base font follows the screen scale chosen above, e.g. 15 on a scale of 2 and 18
            // on a scale of 3 or more.
            this.fontSize = this.Editor.FontSize;
            // Before SetEnabled is called, input counts as enabled only when the service does not
            // report the ModelFeaturesSms feature, and the toolbar is built from that initial
            // value.
            this.isEnabled = !VersionInformation.Instance.CheckServiceVersion(ServiceVersions.ModelFeaturesSms);
            this.InitToolbarItems(this.isEnabled);
        }
        #endregion

        #region Public properties

        /// <summary>
        /// Chat id.
        /// </summary>
        public string ChatId { get; set; }

        /// <summary>
        /// Conference db guid.
        /// </summary>
        public string ConferenceDbGuid { get; set; }

        /// <summary>
        /// Chat contacts.
        /// </summary>
        public string Contacts
        {
            get
            {
                return (this.contacts);
            }
            set
            {
                this.contacts = value;
                // The title is written 250 ms later on the caller's synchronization context, so
                // the setter has to be called from a thread that has one; this delayed write can
                // overwrite the title set in OnShown.
                Task.Delay(250).ContinueWith(t => base.Title = value, TaskScheduler.FromCurrentSynchronizationContext());
            }
        }

        /// <summary>
        /// <c>true</c>, if this instance is shown from a meeting
        /// </summary>
        public bool FromMeeting { get; set; }

        /// <summary>
        /// Gets or sets the session id.
        /// </summary>
        /// <value>
        /// The session id.
        /// </value>
        public string SessionId { get; set; }

        /// <summary>
        /// Gets the web views.
        /// </summary>
        /// <value>
        /// The web views.
        /// </value>
        public List<WebViewUI> WebViews
        {
            get
            {
                // The first access creates a list holding only the page's WebViewUI, and later
                // calls return that same list.
                return (this.webViews ?? (this.webViews = new List<WebViewUI> { this.WebViewUI }));
            }
        }
        #endregion

        #region Display

        /// <summary>
        /// Display action sheet chat.
        /// </summary>
        private void DisplayActionSheetChat()
        {
            // Fetches the chat state first, because the action sheet is built from it; the success
            // callback moves to the main thread before showing the sheet.
            ChatsManager.Instance.GetChatState(this.ChatId, state =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    NavigationManager.Instance.DisplayActionSheetChat(state).ContinueWith(t =>
                    {
                        // The chosen button is identified by comparing its text with the localized
                        // titles; any other choice, such as cancelling, does nothing.
                        if (t.Result.Equals(Texts.ViewChatDetails_Title))
                        {
                            // Show chat details
                            NavigationManager.Instance.EvaluateJavascript("$.app.chat.displayChatDetails");
                        }
                        else if (t.Result.Equals(Texts.ViewMembers_Title))
                        {
                            // Show members
                            NavigationManager.Instance.EvaluateJavascript("$.app.chat.displayViewMembers");
                        }
                        else if (t.Result.Equals(Texts.ActionSheet_MoreGroupChat_SetupMeeting))
                        {
                            // Setup meeting
                            ChatsManager.Instance.SetupMeeting(this.ChatId);
                        }
                    });
                });
            }, exception =>
            {
                // On failure the error is logged with the chat id, and an alert is shown on the
                // main thread because the callback may not run there.
                LogUncategorized.Instance.Write(() => $"{nameof(ViewChat)}.{nameof(DisplayActionSheetChat)}: GetChatState failed. ChatId = [{this.ChatId}]", exception);
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await NavigationManager.Instance.DisplayAlert(Texts.App, Texts.AlertGetChatStateFailed, Texts.OK);
                });
            });
        }

        /// <summary>
        /// Display view members.
        /// </summary>
        public async void DisplayViewMembers()
        {
            // Uses the meeting view type when the last SetEnabled call flagged a meeting,
            // otherwise the chat view type.
            await NavigationManager.Instance.DisplayViewMembers((this.isMeeting ? ViewTypes.Meeting : ViewTypes.Chat), Tabs.Unknown);
        }

        /// <summary>
        /// Handles the on resume.
        /// </summary>
        /// <param name="sender">The sender.</param>
        private void HandleOnResume(App sender)
        {
            // Restarts the activity animation after resume only if HandleOnSleep found it running
            // when the app went to sleep.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (this.animationWasRunning)
                {
                    ViewBase.StartActivityAnimation(this.Image);
                }
            });
        }

        /// <summary>
        /// Handles the on sleep.
        /// </summary>
        /// <param name="sender">The sender.</param>
        private void HandleOnSleep(App sender)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // Stores whether the animation was actually running, so that HandleOnResume
                // restarts only an animation that had been interrupted.
                this.animationWasRunning = ViewBase.StopActivityAnimation(this.Image);
            });
        }

        /// <summary>
        /// Init chat.
        /// </summary>
        private void InitChat()
        {
            // The URL layout depends on the service: with ModelFeaturesSms it is base + "Chats/0?"
            // + encoded id + "&" + raw version, and otherwise base + "Chats/" + encoded id + "?" +
            // raw version.
            if (VersionInformation.Instance.CheckServiceVersion(ServiceVersions.ModelFeaturesSms))
            {
                this.WebViewUI.Source = RequestInfo.Uri.AbsoluteUri + "Chats/0?" + this.ChatId.ConvertToBase64() + "&" + VersionInformation.Instance.ServiceVersionRaw;
            }
            else
            {
                this.WebViewUI.Source = RequestInfo.Uri.AbsoluteUri + "Chats/" + this.ChatId.ConvertToBase64() + "?" + VersionInformation.Instance.ServiceVersionRaw;
            }

            // Update State
            NavigationManager.Instance.EvaluateJavascript("$.app.settings.update", new string[] { JsonConvert.SerializeObject(new { chatId = this.ChatId }) }, Tabs.Chats, false);
        }
        #endregion

        #region Init

        /// <summary>
        /// Init toolbar items.
        /// </summary>
        /// <param name="isEnabled">If set to <c>true</c> is enabled.</param>
        private void InitToolbarItems(bool isEnabled)
        {
            // The toolbar is cleared first because SetEnabledInternal calls this again on every
            // change of the enabled state; without it, items would pile up.
            this.ToolbarItems.Clear();
            // When enabled, a GetState-capable service gets the More item, otherwise a
            // ViewChatDetails-capable service gets the Info item. When disabled, only the Info
            // item is offered, and only if ViewChatDetails is supported. In every other case the
            // toolbar stays empty.
            if (isEnabled)
            {
                if (VersionInformation.Instance.CheckServiceVersion(ServiceVersions.GetState))
                {
                    // Add more
                    this.ToolbarItems.Add(new ToolbarItem(string.Empty, "ToolbarItemMore",
                        new Action(() =>
                        {
                            // The More item opens the action sheet, which fetches the chat state
                            // before offering details, members or meeting setup.
                            this.DisplayActionSheetChat();
                        }),
                        ToolbarItemOrder.Primary));
                }
                else if (VersionInformation.Instance.CheckServiceVersion(ServiceVersions.ViewChatDetails))
                {
                    // Add chat details
                    this.ToolbarItems.Add(new ToolbarItem(string.Empty, "ToolbarItemInfo",
                        new Action(() =>
                        {
                            // Asks the web app to show the chat details.
                            NavigationManager.Instance.EvaluateJavascript("$.app.chat.displayChatDetails");
                        }),
                        ToolbarItemOrder.Primary));
                }
            }
            else if (VersionInformation.Instance.CheckServiceVersion(ServiceVersions.ViewChatDetails))
            {
                // Add chat details only
                this.ToolbarItems.Add(new ToolbarItem(string.Empty, "ToolbarItemInfo",
                    new Action(() =>
                    {
                        NavigationManager.Instance.EvaluateJavascript("$.app.chat.displayChatDetails");
                    }),
                    ToolbarItemOrder.Primary));
            }
        }
        #endregion

        #region Layout

        /// <summary>
        /// Called when size allocated.
        /// </summary>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        protected override void OnSizeAllocated(double width, double height)
        {
            // The base call always runs, but the initial geometry is set only on the first
            // allocation; later size changes keep these values.
            base.OnSizeAllocated(width, height);
            if (this.sizeAllocated)
            {
                return;
            }

            this.sizeAllocated = true;
            // Moves the active speaker grid up by the tab height so that it starts hidden above;
            // SetActiveSpeaker animates it back to 0.
            this.GridActiveSpeaker.TranslationY = -this.ImageActiveSpeakerTab.Height;
            // The dial-in button is twice the platform's default named font size tall.
            this.ButtonDialIn.HeightRequest = 2 * Device.GetNamedSize(NamedSize.Default, this.ButtonDialIn);
            // For a width of 400 the button width is 400 × 0.775 − 45 = 265 on a scale below 3,
            // and 310 − 54 = 256 on a scale of 3 or more.
            this.ButtonDialIn.WidthRequest = width * 0.775 - (Screen.Instance.Scale < 3 ? 45 : 54);
            // Both start hidden; SetMediaStatusSpeech and SetActiveSpeaker later fade them in when
            // needed.
            this.ContentViewDialIn.IsVisible = this.GridActiveSpeaker.IsVisible = false;
        }
        #endregion

        #region Event handling

        /// <summary>
        /// Handles the <see cref="App.ModelIMAttachmentsChanged"/> event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void App_ModelIMAttachmentsChanged(object sender, EventArgs e)
        {
            // Re-applies attachment availability whenever the app-wide setting changes.
            this.UpdateIMAttachmentsAllow();
        }

        /// <summary>
        /// Called when the view appeared.
        /// </summary>
        public void OnShown()
        {
            // Set title (a meeting's chat names the meeting once the server has told its subject)
            base.Title = Texts.ViewChat_Title;
            if (this.FromMeeting)
            {
                // Once the meeting arrives, the title is replaced with the formatted meeting
                // title; a null meeting gives a null subject, which string.Format writes as empty.
                // No failure callback is passed.
                Meetings.MeetingsManager.Instance.GetMeeting(this.ChatId, meeting => base.Title = string.Format(Texts.ViewChat_Title_Meeting, meeting?.Subject), null);
            }

            // Register event handlers
            App.ModelIMAttachmentsChanged += this.App_ModelIMAttachmentsChanged;
            // Both subscriptions are keyed by this page, which lets OnUnload remove exactly these
            // two.
            MessagingCenter.Subscribe<App>(this, "OnResume", sender => this.HandleOnResume(sender));
            MessagingCenter.Subscribe<App>(this, "OnSleep", sender => this.HandleOnSleep(sender));

            // Init
            this.SetConnectionState(NavigationManager.Instance.ConnectionState);
            // The connection state is applied before the chat is loaded, so SetEnabledInternal
            // already knows whether the client is connected.
            this.UpdateIMAttachmentsAllow();
            this.InitChat();
        }

        /// <summary>
        /// Undoes what OnShown set up. Each teardown step sits in its own try block, so a failure
        /// in one step does not skip the later steps, the state reset or the ChatClose
        /// notification.
        /// </summary>
        public void OnUnload()
        {
            try
            {
                if (this.Editor.AnimationIsRunning("Editor"))
                {
                    this.Editor.AbortAnimation("Editor");
                }
            }
            catch
            {
                // Exception does not matter
            }

            // Unregister event handler
            try
            {
                // Removes the handler added in OnShown so the static event no longer calls back
                // into this page.
                App.ModelIMAttachmentsChanged -= this.App_ModelIMAttachmentsChanged;
            }
            catch
            {
                // Exception does not matter
            }
            try
            {
                // Removes the resume subscription registered in OnShown.
                MessagingCenter.Unsubscribe<App>(this, "OnResume");
            }
            catch
            {
                // Exception does not matter
            }
            try
            {
                // Removes the sleep subscription registered in OnShown.
                MessagingCenter.Unsubscribe<App>(this, "OnSleep");
            }
            catch
            {
                // Exception does not matter
            }

            // Reset state
            NavigationManager.Instance.EvaluateJavascript("$.app.settings.update", new string[] { JsonConvert.SerializeObject(new { chatId = string.Empty }) }, Tabs.Chats, false);

            // Notify server
            EventController.Instance.SendCommand("ChatClose", this.ChatId);
        }
        #endregion

        #region Internal methods

        /// <summary>
        /// Sends the text message.
        /// </summary>
        private void SendTextMessage()
        {
            // The send control is enabled only while SetEnabledInternal finds the client connected
            // and the chat enabled, so taps in any other state are ignored here.
            if (!this.ContentViewSend.IsEnabled)
            {
                return;
            }

            // The trimmed text is written back into the editor, which fires TextChanged and
            // updates the cached draft; for example "  hi  " becomes "hi".
            this.Editor.Text = (this.Editor.Text ?? string.Empty).Trim();
            // Nothing is sent when only whitespace was typed or when an earlier send has not
            // answered yet.
            if (this.Editor.Text.Length == 0 || this.sendingTextMessage)
            {
                return;
            }

            // The guard is set before the request and cleared in both the success handler and the
            // failure handler.
            this.sendingTextMessage = true;
            this.ShowActivity(true);
            // The payload is JSON holding chatId and message. An Ok result counts as success; a
            // null result, any other result type or an exception goes to the failure handler with
            // whatever message is available.
            EventController.Instance.SendCommand("SendTextMessage", JsonConvert.SerializeObject(new { chatId = this.ChatId, message = this.Editor.Text }), result =>
            {
                if ((result != null) && (result.ResultType == ResultTypes.Ok))
                {
                    this.SendTextMessageSucceeded(result);
                }
                else
                {
                    this.SendTextMessageFailed(result?.ResultMessage);
                }
            }, exception => this.SendTextMessageFailed(exception.ToString()));
        }

        /// <summary>
        /// Send chat message failed.
        /// </summary>
        /// <param name="message">Exception message</param>
        private async void SendTextMessageFailed(string message)
        {
            // The editor text is left unchanged, so the user can retry after the alert; the guard
            // and the activity image are reset first so the send control works again.
            LogUncategorized.Instance.Write(() => $"{nameof(ViewChat)}.{nameof(SendTextMessageFailed)}: sending chat message failed. Exception = [{message}]");
            this.sendingTextMessage = false;
            this.ShowActivity(false);
            await NavigationManager.Instance.DisplayAlert(Texts.App, Texts.ViewChat_SendTextMessageFailed, Texts.OK);
        }

        /// <summary>
        /// Send chat message succeeded.
        /// </summary>
        /// <param name="result">Result</param>
        private void SendTextMessageSucceeded(Result result)
        {
            // The cached draft for this session is dropped because it has been sent; clearing the
            // editor below fires TextChanged, which stores an empty draft under the same session
            // id.
            if (!string.IsNullOrEmpty(this.SessionId))
            {
                App.CachedChatMessages.Remove(this.SessionId);
            }
            this.sendingTextMessage = false;
            this.ShowActivity(false);
            this.Editor.Text = string.Empty;
        }

        /// <summary>
        /// Sets the active speaker.
        /// </summary>
        /// <param name="displayName">The display name.</param>
        public void SetActiveSpeaker(string displayName)
        {
            // Update label active speaker
            bool isVisible = !string.IsNullOrWhiteSpace(displayName);
            // A non-empty name is fitted into the tab. The available width is the tab width minus
            // the microphone width minus 40; for example 300 − 24 − 40 = 236. If the full name
            // fits, the label sizes itself (−1). Otherwise the short form is tried, and if that
            // still does not fit, the label is fixed at the available width. When the width is not
            // positive, as before layout, the text is set without measuring.
            if (isVisible)
            {
                this.LabelActiveSpeaker.Text = displayName;
                double maxWidth = this.ImageActiveSpeakerTab.Width - this.ImageActiveSpeakerMicrophone.Width - 10 - 30;
                if (maxWidth > 0)
                {
                    if (this.LabelActiveSpeaker.Measure(maxWidth, 0).Request.Width < maxWidth)
                    {
                        this.LabelActiveSpeaker.WidthRequest = -1;
                    }
                    else
                    {
                        this.LabelActiveSpeaker.Text = displayName.DisplayNameShort();
                        if (this.LabelActiveSpeaker.Measure(maxWidth, 0).Request.Width < maxWidth)
                        {
                            this.LabelActiveSpeaker.WidthRequest = -1;
                        }
                        else
                        {
                            this.LabelActiveSpeaker.WidthRequest = maxWidth;
                        }
                    }
                }
            }

            // Is visible?
            if (isVisible == this.activeSpeakerIsVisible)
            {
                // The animation below runs only when the visibility actually changes; a new name
                // with unchanged visibility just updates the text.
                return;
            }
            this.activeSpeakerIsVisible = isVisible;

            // Any running slide is aborted so the new one starts from wherever the grid currently
            // is.
            try
            {
                if (this.GridActiveSpeaker.AnimationIsRunning("GridActiveSpeaker"))
                {
                    this.GridActiveSpeaker.AbortAnimation("GridActiveSpeaker");
                }
            }
            catch
            {
                // Exception does not matter
            }

            // Start values are captured so that a reversed animation continues from its mid-point
            // instead of jumping.
            double height = this.ImageActiveSpeakerTab.Height;
            double opacity = this.GridActiveSpeaker.Opacity;
            double translationY = this.GridActiveSpeaker.TranslationY;

            if (isVisible)
            {
                this.GridActiveSpeaker.IsVisible = true;
                // Fade in and slide down. Opacity goes from its start value to 1 and translation
                // from its start value to 0; for example, starting at opacity 0 and −40, the
                // halfway point gives 0.5 and −20. Each frame is 16 ms.
                this.GridActiveSpeaker.Animate("GridActiveSpeaker", value =>
                {
                    this.GridActiveSpeaker.Opacity = opacity + ((1 - opacity) * value);
                    this.GridActiveSpeaker.TranslationY = translationY * (1 - value);
                }, 16, BaseUI.ANIMATION_GENERAL_LENGTH, Easing.CubicInOut, null, null);
            }
            else
            {
                // Fade out and slide up by the tab height. Starting at 0 with a height of 40,
                // translation ends at −40 and opacity at 0, and the grid is hidden when the
                // animation finishes.
                this.GridActiveSpeaker.Animate("GridActiveSpeaker", value =>
                {
                    this.GridActiveSpeaker.Opacity = opacity * (1 - value);
                    this.GridActiveSpeaker.TranslationY = translationY - ((height + translationY) * value);
                }, 16, BaseUI.ANIMATION_GENERAL_LENGTH, Easing.CubicInOut, (p1, p2) => this.GridActiveSpeaker.IsVisible = false, null);
            }
        }

        /// <summary>
        /// Sets the state of the connection.
        /// </summary>
        /// <param name="connectionState">State of the connection.</param>
        public void SetConnectionState(ConnectionStates connectionState)
        {
            // The new state is stored at once; any state other than Connected shows the Connecting
            // text in the editor placeholder label.
            this.connectionState = connectionState;
            if (this.connectionState != ConnectionStates.Connected)
            {
                this.LabelEditor.Text = Texts.Connecting;
            }

            // Any delayed enable from an earlier call is cancelled so that only the newest one can
            // run.
            if (this.connectionStateCancellationTokenSource != null)
            {
                try
                {
                    if (!this.connectionStateCancellationTokenSource.IsCancellationRequested)
                    {
                        this.connectionStateCancellationTokenSource.Cancel();
                    }
                    this.connectionStateCancellationTokenSource.Dispose();
                }
                catch
                {
                    // Exception does not matter
                }
            }
            // SetEnabledInternal(true) runs on the main thread 250 ms later. NotOnCanceled skips
            // it if another SetConnectionState or a SetEnabled call cancels first, so rapid
            // changes lead to a single update.
            var cts = this.connectionStateCancellationTokenSource = new CancellationTokenSource();
            Task.Delay(250, cts.Token).ContinueWith(t => Device.BeginInvokeOnMainThread(() =>
            {
                this.SetEnabledInternal(true);
            }), TaskContinuationOptions.NotOnCanceled);

            // The connection indicator is updated at once, unlike the delayed input state.
            ViewBase.SetConnectionState(this.connectionState, this.BoxView);
        }

        /// <summary>
        /// Sets the enabled.
        /// </summary>
        /// <param name="isEnabled">If set to <c>true</c> is enabled.</param>
        /// <param name="isMeeting">If set to <c>true</c> is meeting.</param>
        /// <param name="isAudioConference">If set to <c>true</c> is audio conference.</param>
        public void SetEnabled(bool isEnabled, bool isMeeting, bool isAudioConference)
        {
            LogUncategorized.Instance.Write(() => $"{nameof(ViewChat)}.{nameof(SetEnabled)}. isEnabled = [{isEnabled}], isMeeting = [{isMeeting}], isAudioConference = [{isAudioConference}].");
            // The three flags are stored first, because SetEnabledInternal and
            // SetMediaStatusSpeech read them.
            this.isEnabled = isEnabled;
            this.isMeeting = isMeeting;
            this.isAudioConference = isAudioConference;

            if (!isEnabled)
            {
                // A disabled chat shows the closed-meeting text when opened from a meeting or
                // flagged as a meeting, and the closed-chat text otherwise.
                this.LabelEditor.Text = (this.FromMeeting || isMeeting) ? Texts.ViewChat_ClosedMeeting : Texts.ViewChat_ClosedChat;
            }

            // The pending delayed enable from SetConnectionState is cancelled, so this call's
            // SetEnabledInternal(false) decides the input state.
            if (this.connectionStateCancellationTokenSource != null)
            {
                try
                {
                    if (!this.connectionStateCancellationTokenSource.IsCancellationRequested)
                    {
                        this.connectionStateCancellationTokenSource.Cancel();
                    }
                    this.connectionStateCancellationTokenSource.Dispose();
                }
                catch
                {
                    // Exception does not matter
                }
            }

            // When the chat is enabled and the service supports session ids, the session id is
            // fetched first so the draft can be restored before input is enabled. Success and
            // failure both end in SetEnabledInternal(false) on the main thread.
            if (isEnabled && VersionInformation.Instance.CheckServiceVersion(ServiceVersions.ChatSessionId))
            {
                ChatsManager.Instance.ChatSessionId(this.ChatId, (ChatSessionIdResponse chatSessionIdResponse) =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        this.SessionId = chatSessionIdResponse.ChatSessionId;
                        // A cached draft is restored only if there is a session id and the editor
                        // is still empty, so text the user already typed is never replaced.
                        if (!string.IsNullOrEmpty(this.SessionId) && string.IsNullOrEmpty(this.Editor.Text) && App.CachedChatMessages.ContainsKey(this.SessionId))
                        {
                            this.Editor.Text = App.CachedChatMessages[this.SessionId];
                        }

                        this.SetEnabledInternal(false);
                    });
                }, (exception) =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        this.SetEnabledInternal(false);
                    });
                });
            }
            else
            {
                // Without session support, or when disabled, the input state is applied directly.
                this.SetEnabledInternal(false);
            }
        }

        /// <summary>
        /// Sets the enabled internal.
        /// </summary>
        /// <param name="updateConnectionState">If set to <c>true</c> update connection state.</param>
        private void SetEnabledInternal(bool updateConnectionState)
        {
            // Called with true from the delayed connection path and with false from SetEnabled;
            // the flag chooses how the change is shown.
            LogUncategorized.Instance.Write(() => $"{nameof(ViewChat)}.{nameof(SetEnabledInternal)}. connectionState = [{this.connectionState}], isEnabled = [{this.isEnabled}], " +
                $"isVisible = [{this.isVisible}], updateConnectionState = [{updateConnectionState}].");

            // Input is enabled only when connected and the chat is enabled; for example, connected
            // but with a closed chat gives false.
            bool isEnabled = ((this.connectionState == ConnectionStates.Connected) && this.isEnabled);
            // The activity image is hidden every time, even if the effective state stays the same.
            this.ShowActivity(false);

            // Update internal state
            if (isEnabled.Equals(this.isEnabledInternal))
            {
                return;
            }
            // After the controls are updated, the toolbar is rebuilt and dial-in visibility is
            // re-evaluated with the stored speech status, because both depend on the enabled
            // state.
            this.isEnabledInternal = isEnabled;

            // Update UI controls
            if (this.isVisible && updateConnectionState)
            {
                // When the bar is already shown and the change came from the connection path, only
                // the send control is toggled and dimmed to 0.5; for example, a dropped connection
                // greys out send but leaves the editor visible.
                this.ContentViewSend.IsEnabled = isEnabled;
                this.ContentViewSend.Opacity = isEnabled ? 1 : 0.5f;
            }
            else
            {
                // Abort running animation
                try
                {
                    // In every other case the whole bar is faded, so a running fade is aborted
                    // first and the new one starts from the current opacities.
                    if (this.Editor.AnimationIsRunning("Editor"))
                    {
                        this.Editor.AbortAnimation("Editor");
                    }
                }
                catch
                {
                    // Exception does not matter
                }

                // The send control's enabled state is set at once; only its appearance is
                // animated.
                this.ContentViewSend.IsEnabled = isEnabled;
                if (isEnabled)
                {
                    // InputBar fade in
                    this.InputBarFadeIn(this.Editor.Opacity, this.LabelEditor.Opacity);
                }
                else
                {
                    // InputBar fade out
                    this.InputBarFadeOut(this.Editor.Opacity, this.LabelEditor.Opacity);
                }
            }
            // Init toolbar items
            this.InitToolbarItems(isEnabled);

            // Update speech status label
            this.SetMediaStatusSpeech(this.mediaStatusSpeech);
        }

        /// <summary>
        /// Inputs the bar fade in.
        /// </summary>
        /// <param name="opacityEditor">The opacity editor.</param>
        /// <param name="opacityLabelEditor">The opacity label editor.</param>
        private void InputBarFadeIn(double opacityEditor, double opacityLabelEditor)
        {
            // Show attachment, send button and editor entry
            this.Animate("Editor", value =>
            {
                // Send, attachment and editor fade from the given start to 1 while the placeholder
                // label fades to 0; for example, a start of 0.4 gives 0.7 halfway through. The
                // animation runs on the page under the name "Editor".
                this.ContentViewSend.Opacity = this.ContentViewAttachment.Opacity = this.Editor.Opacity = opacityEditor + ((1 - opacityEditor) * value);

                // Reset label editor entry
                this.LabelEditor.Opacity = opacityLabelEditor * (1 - value);
            }, 16, BaseUI.ANIMATION_GENERAL_LENGTH, Easing.CubicInOut, (p1, p2) =>
            {
                // The bar counts as visible only once the fade-in has finished.
                this.isVisible = true;
            }, null);
        }

        /// <summary>
        /// Inputs the bar fade out.
        /// </summary>
        /// <param name="opacityEditor">The opacity editor.</param>
        /// <param name="opacityLabelEditor">The opacity label editor.</param>
        private void InputBarFadeOut(double opacityEditor, double opacityLabelEditor)
        {
            // Hide attachment, send button and editor entry
            this.Animate("Editor", value =>
            {
                // Mirror of the fade-in: the controls go to 0 and the label to 1; for example, a
                // start of 0.8 gives 0.6 a quarter of the way through.
                this.ContentViewSend.Opacity = this.ContentViewAttachment.Opacity = this.Editor.Opacity = opacityEditor * (1 - value);

                // Show label editor entry
                this.LabelEditor.Opacity = opacityLabelEditor + ((1 - opacityLabelEditor) * value);
            }, 16, BaseUI.ANIMATION_GENERAL_LENGTH, Easing.CubicInOut, (p1, p2) =>
            {
                // Cleared at the end of the fade-out, so the next SetEnabledInternal call fades
                // the bar back in.
                this.isVisible = false;
            }, null);
        }

        /// <summary>
        /// Set MediaStatusSpeech.
        /// </summary>
        /// <param name="mediaStatusSpeech">MediaStatusSpeech</param>
        public void SetMediaStatusSpeech(string mediaStatusSpeech)
        {
            // The status is stored so that SetEnabledInternal can replay it later.
            this.mediaStatusSpeech = mediaStatusSpeech;
            bool newDialInButtonIsVisible = false;
            // The dial-in button is a candidate only for speech status "1" or "2" in an enabled
            // meeting, using the chat flag rather than the connection state.
            if (((mediaStatusSpeech == "1") || (mediaStatusSpeech == "2")) && this.isEnabled && this.isMeeting)
            {
                newDialInButtonIsVisible = true;
            }
            // Even then, it is hidden when the session is not an audio conference and the service
            // supports GetState; for example, status "1" in an enabled meeting without an audio
            // conference stays hidden on such a service.
            if (this.isAudioConference == false && VersionInformation.Instance.CheckServiceVersion(ServiceVersions.GetState))
            {
                newDialInButtonIsVisible = false;
            }

            if (newDialInButtonIsVisible.Equals(this.dialInButtonIsVisible))
            {
                // An unchanged result starts no animation.
                return;
            }
            this.dialInButtonIsVisible = newDialInButtonIsVisible;

            try
            {
                if (this.ContentViewDialIn.AnimationIsRunning("ContentViewDialIn"))
                {
                    this.ContentViewDialIn.AbortAnimation("ContentViewDialIn");
                }
            }
            catch
            {
                // Exception does not matter
            }

            // The current opacity is captured so a reversed fade continues from its mid-point.
            double opacity = ContentViewDialIn.Opacity;

            if (this.dialInButtonIsVisible)
            {
                this.ContentViewDialIn.IsVisible = true;
                // The view is made visible before fading in so the fade can be seen.
                this.ContentViewDialIn.Animate("ContentViewDialIn", value =>
                {
                    this.ContentViewDialIn.Opacity = opacity + ((1 - opacity) * value);
                }, 16, BaseUI.ANIMATION_GENERAL_LENGTH, Easing.CubicInOut, null, null);
            }
            else
            {
                // The view is faded out and hidden when the animation finishes, so it no longer
                // takes part in hit testing.
                this.ContentViewDialIn.Animate("ContentViewDialIn", value =>
                {
                    this.ContentViewDialIn.Opacity = opacity * (1 - value);
                }, 16, BaseUI.ANIMATION_GENERAL_LENGTH, Easing.CubicInOut, (p1, p2) => this.ContentViewDialIn.IsVisible = false, null);
            }
        }

        /// <summary>
        /// Shows the activity.
        /// </summary>
        /// <param name="isVisible">If set to <c>true</c> is visible.</param>
        private void ShowActivity(bool isVisible)
        {
            // Repeated calls with the same value return here. Because the flag starts false, a
            // hide call can only pass this guard after a show call has created the token source.
            if (this.activityIsVisible == isVisible)
            {
                return;
            }
            this.activityIsVisible = isVisible;

            if (isVisible)
            {
                // The image appears only after ANIMATION_ACTIVITY_DELAY. If the activity ends
                // sooner, the cancellation stops the continuation, so quick sends never show it.
                var cts = this.activityCancellationTokenSource = new CancellationTokenSource();
                Task.Delay(BaseUI.ANIMATION_ACTIVITY_DELAY, cts.Token).ContinueWith(t => Device.BeginInvokeOnMainThread(() =>
                {
                    // Show image
                    this.ContentViewImage.Opacity = 1;
                    // While the activity image is shown, the send control is made transparent.
                    this.ContentViewSend.Opacity = 0;
                    ViewBase.StartActivityAnimation(this.Image);
                }), TaskContinuationOptions.NotOnCanceled);
            }
            else
            {
                try
                {
                    // The delayed show is cancelled if it has not run yet, and its token source is
                    // then disposed.
                    if (!this.activityCancellationTokenSource.IsCancellationRequested)
                    {
                        this.activityCancellationTokenSource.Cancel();
                    }
                    this.activityCancellationTokenSource.Dispose();
                }
                catch
                {
                    // Exception does not matter
                }
                // Resetting the opacities and stopping the animation is posted to the main thread,
                // because callers such as send callbacks may not run there.
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Hide image
                    this.ContentViewImage.Opacity = 0;
                    this.ContentViewSend.Opacity = 1;
                    ViewBase.StopActivityAnimation(this.Image);
                });
                // Cleared so a later resume does not restart an activity animation that was
                // deliberately stopped.
                this.animationWasRunning = false;
            }
        }

        /// <summary>
        /// Updates the IM attachments allow.
        /// </summary>
        private void UpdateIMAttachmentsAllow()
        {
            // Update view
            if (!this.ContentViewAttachment.IsVisible.Equals(App.ModelIMAttachmentsAllow))
            {
                // Visibility and layout change only when the app setting differs from what is
                // currently shown.
                this.ContentViewAttachment.IsVisible = App.ModelIMAttachmentsAllow;
                this.UpdateLayout();
            }
        }

        /// <summary>
        /// Updates the layout.
        /// </summary>
        private void UpdateLayout()
        {
            // The grid is laid out again within its current bounds so the attachment control's new
            // visibility takes effect, and then the keyboard is hidden.
            var rect = this.Grid.Bounds;

            // Layout grid with its current bounds and hide keyboard
            this.Grid.Layout(new Rectangle(rect.X, rect.Y, rect.Width, rect.Height));
            NavigationManager.Instance.HideKeyboard();
        }
        #endregion

        #region Click Handling

        /// <summary>
        /// Handles the <see cref="Button.Clicked"/> event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        protected void ButtonDialIn_Clicked(object sender, EventArgs e)
        {
            // Dialing is done by the web app, and this page is passed along with the call.
            NavigationManager.Instance.EvaluateJavascript("$.app.chat.dial", this);
        }

        /// <summary>
        /// Handles the Up event of the ContentViewAttachment control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DownUpEventArgs"/> instance containing the event data.</param>
        protected async void ContentViewAttachment_Up(object sender, DownUpEventArgs e)
        {
            // Collects an alert text from the branches below; it is shown once at the end if any
            // branch set it.
            string message = string.Empty;
            // A null sheet result becomes an empty string, which matches no branch.
            string result = (await NavigationManager.Instance.DisplayActionSheetAttachment() ?? string.Empty);
            if (result.Equals(Texts.ActionSheet_Attachment_Clipboard))
            {
                // Add photo from clipboard
                try
                {
                    // The clipboard image is used only when the clipboard reports images and
                    // actually returns a stream.
                    if (Environment.Clipboard.Instance.HasImages)
                    {
                        Stream stream;
                        if ((stream = Environment.Clipboard.Instance.Image) != null)
                        {
                            await NavigationManager.Instance.DisplayViewChatAttachmentAddPhotoVideo(this.ChatId, stream);
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogUncategorized.Instance.Write(() => $"{nameof(ViewChat)}.{nameof(ContentViewAttachment_Up)}: adding photo from clipboard failed", ex);
                    message = Texts.AlertCannotAddPhotoClipboard;
                }
            }
            else if (result.Equals(Texts.ActionSheet_Attachment_Contact))
            {
                // Attach contact: not supported
            }
            else if (result.Equals(Texts.ActionSheet_Attachment_Document))
            {
                // Attach document: not supported
            }
            else if (result.Equals(Texts.ActionSheet_Attachment_Location))
            {
                // Attach location: not supported
            }
            else if (result.Equals(Texts.ActionSheet_Attachment_PhotoVideoPick))
            {
                // Android at or above the Tiramisu SDK level uses the Essentials picker; other
                // platforms and older Android use the Plugin.Media picker.
                if (Device.RuntimePlatform == Device.Android && VersionInformation.Instance.VersionSdk >= VersionInformation.Instance.VersionSdkTiramisu)
                {
                    await this.PickOrCapturePhotoAsync(AccessPhoto.Pick);
                }
                else
                {
                    await this.SelectPhoto();
                }
            }
            else if (result.Equals(Texts.ActionSheet_Attachment_PhotoVideoShared))
            {
                // Add photo or video from shared file
                try
                {
                    ISharedFile sharedFile;
                    // A shared file is attached only if the app was opened with one.
                    if ((sharedFile = App.OpenedWithSharedFile) != null)
                    {
                        await NavigationManager.Instance.DisplayViewChatAttachmentAddPhotoVideo(this.ChatId, sharedFile.GetStream());
                    }
                }
                catch (Exception ex)
                {
                    LogUncategorized.Instance.Write(() => $"{nameof(ViewChat)}.{nameof(ContentViewAttachment_Up)}: adding shared photo failed", ex);
                    message = Texts.AlertCannotAddPhotoShared;
                }
            }
            else if (result.Equals(Texts.ActionSheet_Attachment_PhotoVideoTake))
            {
                // Take photo or video
                await this.PickOrCapturePhotoAsync(AccessPhoto.Capture);
                // Returns early because PickOrCapturePhotoAsync shows its own alerts.
                return;
            }

            // Show info
            if (!string.IsNullOrEmpty(message))
            {
                // Shown only when a clipboard or shared-file branch failed.
                await NavigationManager.Instance.DisplayAlert(Texts.App, message, Texts.OK);
            }
        }

        /// <summary>
        /// Selects a photo from local photo album.
        /// </summary>
        /// <returns>The task.</returns>
        private async Task SelectPhoto()
        {
            // Permission denial and an unsupported picker return silently, because
            // CheckPermissions has already shown its alert. Any exception is logged and reported
            // with the generic photo alert.
            try
            {
                if (!await this.CheckPermissions(AccessPhoto.Pick))
                {
                    return;
                }

                // The media plugin must be initialised before its capability flags are read.
                await CrossMedia.Current.Initialize();
                if (!CrossMedia.Current.IsPickPhotoSupported)
                {
                    return;
                }

                // The status bar is switched to dark while the picker is open and back to light
                // once the picker returns.
                NavigationManager.Instance.SetStatusBarStyle(StatusBarStyles.Dark);
                // The MediaFile is disposed only after the attachment view call has returned, so
                // its stream stays usable until then.
                using (MediaFile file = await CrossMedia.Current.PickPhotoAsync())
                {
                    NavigationManager.Instance.SetStatusBarStyle(StatusBarStyles.Light);
                    if (file != null)
                    {
                        await NavigationManager.Instance.DisplayViewChatAttachmentAddPhotoVideo(this.ChatId, file.GetStream());
                    }
                }
            }
            catch (Exception ex)
            {
                // The log entry names ContentViewAttachment_Up as the caller.
                LogUncategorized.Instance.Write(() => $"{nameof(ViewChat)}.{nameof(ContentViewAttachment_Up)}: picking photo failed", ex);
                await NavigationManager.Instance.DisplayAlert(Texts.AlertCannotPickOrTakePhotoTitle, Texts.AlertCannotPickOrTakePhotoText, Texts.OK);
            }
        }

        /// <summary>
        /// Picks or capture the photo.
        /// </summary>
        /// <param name="typeAccessPhoto">The type of access to photo</param>
        /// <returns>The task.</returns>
        private async Task PickOrCapturePhotoAsync(AccessPhoto typeAccessPhoto)
        {
            // The title and message stay at their defaults unless an exception changes them; an
            // empty message means no alert.
            string message = string.Empty;
            string title = Texts.AlertCannotPickOrTakePhotoTitle;
            try
            {
                if (!await this.CheckPermissions(typeAccessPhoto))
                {
                    return;
                }

                NavigationManager.Instance.SetStatusBarStyle(StatusBarStyles.Dark);
                FileResult result = null;
                // Pick uses the Essentials media picker and Capture uses the camera capture
                // helper.
                if (typeAccessPhoto == AccessPhoto.Pick)
                {
                    result = await MediaPicker.PickPhotoAsync();
                }
                else
                {
                    result = await CameraPhotoCapture.Instance.CapturePhotoAsync();
                }
                NavigationManager.Instance.SetStatusBarStyle(StatusBarStyles.Light);
                // A null result means the user cancelled, so nothing is attached and no alert is
                // shown.
                if (result == null)
                {
                    return;
                }

                // The opened stream is handed to the attachment view together with the chat id.
                var stream = await result.OpenReadAsync();
                await NavigationManager.Instance.DisplayViewChatAttachmentAddPhotoVideo(this.ChatId, stream);
            }
            catch (FeatureNotSupportedException ex)
            {
                // An unsupported picker or camera gets the generic photo alert.
                LogUncategorized.Instance.Write(() => $"{nameof(ViewChat)}.{nameof(ContentViewAttachment_Up)}: picking photo not supported", ex);
                message = Texts.AlertCannotPickOrTakePhotoText;
            }
            catch (PermissionException ex)
            {
                LogUncategorized.Instance.Write(() => $"{nameof(ViewChat)}.{nameof(ContentViewAttachment_Up)}: picking photo Permission not granted", ex);
                // A permission refusal raised by the picker gets the platform-specific permission
                // text under the permission title.
                message = this.GetPermissionDeniedMessageText(typeAccessPhoto);
                title = Texts.AlertCannotPickPhoto_PermissionTitle;
            }
            catch (Exception ex)
            {
                LogUncategorized.Instance.Write(() => $"{nameof(ViewChat)}.{nameof(ContentViewAttachment_Up)}: picking photo failed", ex);
                // Any other failure gets the generic photo alert.
                message = Texts.AlertCannotPickOrTakePhotoText;
            }

            // Show info
            if (!string.IsNullOrEmpty(message))
            {
                // Shown only when one of the catch blocks set a message.
                await NavigationManager.Instance.DisplayAlert(title, message, Texts.OK);
            }
        }

        /// <summary>
        /// Gets the text of error message in case when permission denied.
        /// </summary>
        /// <param name="typeAccessPhoto">The type of access to photo</param>
        /// <returns></returns>
        string GetPermissionDeniedMessageText(AccessPhoto typeAccessPhoto)
        {
            // The format text depends on the access type (pick or capture). The permission name
            // inserted into it depends on the platform: iOS, Android below the Tiramisu SDK level,
            // or Android at or above it.
            return string.Format(typeAccessPhoto == AccessPhoto.Pick ? Texts.AlertCannotPickPhoto_Permission : Texts.AlertCannotTakePhoto_Premission,
                (Device.RuntimePlatform == Device.iOS ? Texts.PhotoPermissionNameiOS : VersionInformation.Instance.VersionSdk < VersionInformation.Instance.VersionSdkTiramisu ? Texts.PhotoPermissionNameAndroid12 : Texts.PhotoPermissionNameAndroid13));
        }

        /// <summary>
        /// Checks the permissions.
        /// </summary>
        /// <param name="typeAccessPhoto">The type of access to photo</param>
        private async Task<bool> CheckPermissions(AccessPhoto typeAccessPhoto)
        {
            // Pick needs the read-photos permission and Capture needs the camera; on refusal an
            // alert is shown here and false is returned, so callers just return.
            if (typeAccessPhoto == AccessPhoto.Pick)
            {
                if (!await PermissionManager.Instance.RequestPermissionAsync(GarveNixPermission.ReadPhotos))
                {
                    await NavigationManager.Instance.DisplayAlert(Texts.AlertCannotPickPhoto_PermissionTitle, this.GetPermissionDeniedMessageText(typeAccessPhoto), Texts.OK);
                    return false;
                }
            }
            else // Capture
            {
                if (!await PermissionManager.Instance.RequestPermissionAsync(GarveNixPermission.Camera))
                {
                    await NavigationManager.Instance.DisplayAlert(Texts.AlertCannotPickPhoto_PermissionTitle, this.GetPermissionDeniedMessageText(typeAccessPhoto), Texts.OK);
                    return false;
                }
            }
            // Reached only when the required permission was granted.
            return true;
        }

        /// <summary>
        /// Handles the Down event of the ContentViewSend control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DownUpEventArgs"/> instance containing the event data.</param>
        protected void ContentViewSend_Down(object sender, DownUpEventArgs e)
        {
            // Android or iOS
            if ((Device.RuntimePlatform == Device.Android) || (Device.RuntimePlatform == Device.iOS))
            {
                // Don't hide keyboard
                App.ShouldEndEditing = false;
            }
        }

        /// <summary>
        /// Handles the Up event of the ContentViewSend control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DownUpEventArgs"/> instance containing the event data.</param>
        protected void ContentViewSend_Up(object sender, DownUpEventArgs e)
        {
            // Android or iOS
            if ((Device.RuntimePlatform == Device.Android) || (Device.RuntimePlatform == Device.iOS))
            {
                // Hide keyboard
                App.ShouldEndEditing = true;
            }
            // On Android and iOS, the press sets ShouldEndEditing to false so that
            // WebViewUI_Focused keeps the keyboard open while the tap is in progress; the release
            // restores it to true and then sends.
            this.SendTextMessage();
        }

        /// <summary>
        /// Handles the <see cref="Editor.Focused"/> event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="FocusEventArgs" /> instance containing the event data.</param>
        protected void Editor_Focused(object sender, FocusEventArgs args)
        {
            // The delayed scroll happens only when the web view asks to scroll to the bottom when
            // the keyboard shows, and only on Android.
            if ((this.WebViewUI.Options & WebViewOptions.ScrollToBottomWhenKeyboardWillShow) == WebViewOptions.ScrollToBottomWhenKeyboardWillShow)
            {
                // Android
                if (Device.RuntimePlatform.Equals(Device.Android))
                {
                    // After 250 ms the web view is scrolled to the bottom on the UI context,
                    // giving the keyboard time to appear first.
                    Task.Delay(250).ContinueWith(t => this.WebViewUI.WebView.RaiseScrollDown(true), TaskScheduler.FromCurrentSynchronizationContext());
                }
            }
        }

        /// <summary>
        /// Handles the <see cref="Editor.SizeChanged"/> event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        protected void Editor_SizeChanged(object sender, EventArgs e)
        {
            // Handle bug: Not expanded to the full height of incoming text.
            // Remarks: When the Editor's text is set via the app (rather than the user), the Editor does not auto-size correctly.
            // The GridEditor and  LabelEditor are not affected by the bug!
            if (Device.RuntimePlatform == Device.iOS)
            {
                // On iOS the grid height is copied from the editor so the grid follows its actual
                // height.
                this.GridEditor.HeightRequest = this.Editor.Height;
            }
        }

        /// <summary>
        /// Handles the <see cref="Editor.TextChanged"/> event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="TextChangedEventArgs" /> instance containing the event data.</param>
        protected void Editor_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Remember cached text
            if (!string.IsNullOrEmpty(this.SessionId))
            {
                // Every edit, including the app's own writes, updates the draft cached under the
                // session id, so the draft survives leaving and reopening the chat.
                App.CachedChatMessages[this.SessionId] = this.Editor.Text;
            }

            // With smiley, increase height and increase font
            if (Regex.IsMatch(this.Editor.Text, ViewChat.PATTERN_EMOJIS))
            {
                // Text matching the emoji pattern is shown at 2.5 times the base size, e.g. 37.5
                // for 15 or 45 for 18; any other text returns to the base size.
                this.Editor.FontSize = this.fontSize * 2.5;
            }
            else
            {
                this.Editor.FontSize = this.fontSize;
            }
        }

        /// <summary>
        /// Handles the <see cref="Grid.SizeChanged"/> event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        protected void GridEditor_SizeChanged(object sender, EventArgs e)
        {
            // When the editor area grows or shrinks, the web view is told to scroll down so the
            // latest messages stay in view.
            this.WebViewUI.WebView.RaiseScrollDown(false);
        }

        /// <summary>
        /// Handles the <see cref="WebViewUI.Focused"/> event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="FocusEventArgs" /> instance containing the event data.</param>
        protected void WebViewUI_Focused(object sender, FocusEventArgs e)
        {
            // Focusing the web view hides the keyboard, unless a send press has just set
            // ShouldEndEditing to false.
            if (App.ShouldEndEditing)
            {
                NavigationManager.Instance.HideKeyboard();
            }
        }
        #endregion
    }
}
