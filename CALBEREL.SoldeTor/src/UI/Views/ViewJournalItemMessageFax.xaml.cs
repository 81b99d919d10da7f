/*
 * Shows a fax journal item as a set of page images that can be paged through. The constructor
 * starts the activity spinner and attaches an ImageViewer to the Image, ContentView and Label.
 * OnShown subscribes to the journal cache's data event and to the app's sleep and resume messages,
 * then asks the cache for the item's data. The data handler stops the spinner, marks the item read
 * and turns the JSON data into page images. OnUnload undoes each subscription and detaches the
 * viewer. animationWasRunning carries the spinner state across sleep and resume.
 */
using System.Collections.Generic;
using CALBEREL.SoldeTor.Journal;
using CALBEREL.SoldeTor.Localization;
using CALBEREL.SoldeTor.Mvc.Dto.Journal;
using CALBEREL.SoldeTor.Net;
using CALBEREL.SoldeTor.UI.Decorators;
using CALBEREL.SoldeTor.UI.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CALBEREL.SoldeTor.UI.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewJournalItemMessageFax: IViewConnectionState, IViewShown, IViewUnload, IViewWillUnload
    {
        #region Public members

        public ViewJournalItemMessageFax ()
		{
            this.InitializeComponent ();

            ViewBase.StartActivityAnimation(this.ImageActivity);
            // Stays false until HandleOnSleep records that it stopped a running spinner.
            this.animationWasRunning = false;

            this.imageViewer = ImageViewer.Attach(this.Image, this.ContentView, this.Label);

            JournalItemId = null;
		}

        public string JournalItemId { get; set; }

	    #endregion

        #region Private members

        /// <summary>
        /// Only HandleOnSleep sets this to true, and the data handler clears it. Because of this,
        /// resume restarts the spinner only if it was spinning at sleep and no data has arrived
        /// since.
        /// </summary>
        private bool animationWasRunning;

        /// <summary>
        /// Handles page navigation, layout fit and orientation for the fax pages. It is detached in
        /// OnUnload.
        /// </summary>
        private ImageViewer imageViewer;

        private void HandleOnResume(App sender)
        {
            // Animation changes must run on the UI thread, so the work is queued there.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (this.animationWasRunning)
                {
                    ViewBase.StartActivityAnimation(this.ImageActivity);
                }
            });
        }

        private void HandleOnSleep(App sender)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // Records the result of the stop call, so a spinner that had already stopped is
                // not restarted on resume.
                this.animationWasRunning = ViewBase.StopActivityAnimation(this.ImageActivity);
            });
        }

        #endregion

        #region Overrides

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Passes the orientation worked out from each new size to the viewer, so it can lay
            // out the pages again when the device rotates.
            this.imageViewer.InterfaceOrientation = ViewBase.GetInterfaceOrientation(new Size(width, height));
        }

        #endregion

        #region IViewShown

        public void OnShown()
        {
            // File data response
            JournalCache.Instance.ResolvedJournalItemData += Instance_ResolvedJournalItemData;

            // App events
            MessagingCenter.Subscribe<App>(this, "OnResume", sender => { HandleOnResume(sender); });
            MessagingCenter.Subscribe<App>(this, "OnSleep", sender => { HandleOnSleep(sender); });

            SetConnectionState(NavigationManager.Instance.ConnectionState);

            // The request is sent only after the handler is attached, so a reply raised during
            // this call still reaches the handler.
            JournalCache.Instance.ResolveJournalItemData(JournalItemId);
        }

        #endregion

        #region IViewUnload

        public void OnUnload()
        {
            // Each step sits in its own try block, so a failure in one still lets the other
            // subscriptions be removed.
            try { this.imageViewer.Detach(); }
            catch { }

            try { JournalCache.Instance.ResolvedJournalItemData -= Instance_ResolvedJournalItemData; }
            catch { }

            try { MessagingCenter.Unsubscribe<App>(this, "OnResume"); }
            catch { }

            try { MessagingCenter.Unsubscribe<App>(this, "OnSleep"); }
            catch { }
        }

        #endregion

        #region IViewWillUnload

        public void OnWillUnload()
        {
            // Puts the viewer back to its default fit before the view is unloaded.
            this.imageViewer.ShowDefaultLayoutFit();
        }

        #endregion

        #region IViewConnectionState

        public void SetConnectionState(ConnectionStates connectionState)
        {
            ViewBase.SetConnectionState(connectionState, this.BoxView);
        }

        protected void ContentViewNext_Up(object sender, MR.Gestures.DownUpEventArgs e)
        {
            // Show next page
            this.imageViewer.ShowNextPage();
        }

        protected void ContentViewPrevious_Up(object sender, MR.Gestures.DownUpEventArgs e)
        {
            // Show previous page
            this.imageViewer.ShowPreviousPage();
        }

        #endregion

        #region Event handler 

        private void Instance_ResolvedJournalItemData(object sender, EventArgsJournalItemData e)
        {
            // The spinner is stopped and the flag cleared for every reply. The rest of the handler
            // runs only while Image has no source, so a reply that comes after pages are already
            // showing changes nothing.
            ViewBase.StopActivityAnimation(this.ImageActivity);
            this.animationWasRunning = false;

            // Do we have a file?
            if (this.Image.Source == null)
            {
                // Mark the message as read now
                NavigationManager.Instance.SetStatusUnread(JournalItemId, false);

                if (e.Data == null)
                {
                    // No data, just show "no content"
                    this.Label.Text = Texts.ViewJournalItemMessageFax_NoPages;
                    // A null payload leaves Image without a source, so a later reply can still
                    // fill in the pages.
                    this.ImageNoPages.IsVisible = true;

                    return;
                }

                // Create pages from data
                this.imageViewer.Pages = Newtonsoft.Json.JsonConvert.DeserializeObject<List<byte[]>>(e.Data);

                // Panel to navigate pages
                this.GridPage.IsVisible = this.imageViewer.Pages.Count > 1;

                // The data is a JSON array of byte arrays, one per page. The page navigation grid
                // is shown only for two or more pages, so a single-page fax hides it.
                this.ImageNoPages.IsVisible = false;

                // Start with first page
                this.imageViewer.ShowFirstPage();
            }
        }

        #endregion
    }
}
