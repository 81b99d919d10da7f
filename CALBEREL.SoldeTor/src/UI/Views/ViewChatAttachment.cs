/*
 * Displays a chat attachment as one or more image pages once the attachment cache has resolved its
 * data. OnShown subscribes to the cache's resolved event and the app's resume and sleep messages,
 * then asks the cache for AttachmentId. The handler stops the busy animation, decodes the JSON
 * payload into page images and a MIME type, and adds a share toolbar button. The attached image
 * viewer handles paging, orientation and layout. OnUnload detaches the viewer and removes each
 * subscription made in OnShown.
 */
using System;
using System.Linq;
using CALBEREL.SoldeTor.Base;
using CALBEREL.SoldeTor.Chats;
using CALBEREL.SoldeTor.Environment;
using CALBEREL.SoldeTor.Logging;
using CALBEREL.SoldeTor.Net;
using CALBEREL.SoldeTor.Mvc.Dto.Conversations;
using CALBEREL.SoldeTor.UI.Decorators;
using CALBEREL.SoldeTor.UI.Navigation;
using CALBEREL.SoldeTor.UI.Resources;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Device = Xamarin.Forms.Device;

namespace CALBEREL.SoldeTor.UI.Views
{
    public partial class ViewChatAttachment : ContentPage, IViewConnectionState, IViewShown, IViewUnload, IViewWillUnload
    {
		/// <summary>
		/// True when the activity animation was running as the app went to sleep, so resume
		/// restarts it only in that case; cleared once data arrives.
		/// </summary>
		private bool animationWasRunning;
		private ImageViewer imageViewer;
        private string mimeType;

		public ViewChatAttachment()
        {
            InitializeComponent();

			// Activity: begin animation
			ViewBase.StartActivityAnimation(this.ImageActivity);
			this.animationWasRunning = false;

			// Image viewer
			this.imageViewer = ImageViewer.Attach(this.Image, this.ContentView, this.Label);

            this.mimeType = null;
			this.AttachmentId = null;
        }

		public String AttachmentId { get; set; }
			
		private void HandleOnResume(App sender)
        {
            Device.BeginInvokeOnMainThread(() => {

				// Activity: begin animation
				if (this.animationWasRunning)
				{
					ViewBase.StartActivityAnimation(this.ImageActivity);
				}
            });
		}

		/// <summary>
		/// StopActivityAnimation's return value is kept so HandleOnResume knows whether to restart
		/// the animation.
		/// </summary>
		private void HandleOnSleep(App sender)
		{
			Device.BeginInvokeOnMainThread(() => {

				// Activity: restore animation
				this.animationWasRunning = ViewBase.StopActivityAnimation(this.ImageActivity);
			});
		}
		
		public void OnShown()
        {
            // The handler is attached before ResolveAttachmentData is called, so a result raised
            // during that call still reaches this page.
            AttachmentCache.Instance.ResolvedAttachmentData += new EventHandlerAttachmentData(this.Instance_ResolvedAttachmentData);
			MessagingCenter.Subscribe<App>(this, "OnResume", sender => { this.HandleOnResume(sender); });
			MessagingCenter.Subscribe<App>(this, "OnSleep", sender => { this.HandleOnSleep(sender); });
			this.SetConnectionState(NavigationManager.Instance.ConnectionState);

			AttachmentCache.Instance.ResolveAttachmentData(this.AttachmentId);
		}

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

			// Orientation is recomputed from the new size on every allocation, so the viewer
			// follows rotation.
			this.imageViewer.InterfaceOrientation = ViewBase.GetInterfaceOrientation(new Size(width, height));
        }

        public void OnUnload()
        {
			// Each cleanup step has its own try block, so a failure in one does not skip the later
			// unsubscriptions.
			try { this.imageViewer.Detach(); }
			catch { }

            // A new delegate instance still removes the handler, because delegate equality
            // compares target and method.
            try { AttachmentCache.Instance.ResolvedAttachmentData -= new EventHandlerAttachmentData(this.Instance_ResolvedAttachmentData); }
            catch { }

			try { MessagingCenter.Unsubscribe<App>(this, "OnResume"); }
			catch { }

			try { MessagingCenter.Unsubscribe<App>(this, "OnSleep"); }
			catch { }
        }

		public void OnWillUnload()
		{
			// Free all resources
			this.imageViewer.ShowDefaultLayoutFit();
		}

		public void SetConnectionState(ConnectionStates connectionState)
        {
            // We also have to update our local "BoxView".
            ViewBase.SetConnectionState(connectionState, this.BoxView);
        }
        
        protected void ContentViewNext_Up(object sender, MR.Gestures.DownUpEventArgs e)
        {
			this.imageViewer.ShowNextPage();
        }

		protected void ContentViewPrevious_Up(object sender, MR.Gestures.DownUpEventArgs e)
		{
			this.imageViewer.ShowPreviousPage();
		}

		/// <summary>
		/// Populates the page only while Image.Source is still null; later events leave an already
		/// shown image alone.
		/// </summary>
		private void Instance_ResolvedAttachmentData(object sender, EventArgsAttachmentData e)
        {
			// Activity: stop animation
			ViewBase.StopActivityAnimation(this.ImageActivity);
			this.animationWasRunning = false;

            if ((this.Image.Source == null))
            {
                // Null data means there is nothing to display, so the no-pages label and image are
                // shown instead.
                if ((e.Data == null))
                {
                    this.Label.Text = Localization.Texts.ViewChatAttachment_NoPages;
                    this.ImageNoPages.IsVisible = true;
                }
                else
				{
					// On Android the user picks copy, save or share from an action sheet;
					// dismissing it leaves Unknown and nothing is sent. Other platforms always
					// share.
					ToolbarItem toolbarItem = new ToolbarItem(string.Empty, "ToolbarItemShare", new Action(async () => {

						var shareAction = ShareActions.Unknown;
						if (Device.RuntimePlatform.Equals(Device.Android))
						{
							var result = await NavigationManager.Instance.DisplayActionSheetShareActionsImage();
							if (result == Localization.Texts.ActionSheet_MoreShareAction_Copy)
							{
								shareAction = ShareActions.Copy;
							}
							else if (result == Localization.Texts.ActionSheet_MoreShareAction_Save)
							{
								shareAction = ShareActions.Save;
							}
							else if (result == Localization.Texts.ActionSheet_MoreShareAction_Share)
							{
								shareAction = ShareActions.Share;
							}
						}
						else
						{
							shareAction = ShareActions.Share;
						}

						if (shareAction != ShareActions.Unknown)
						{
							// Sends the bytes of the page currently shown, together with the
							// payload's MIME type, to whichever subscriber handles MESSAGE_SHARE.
							MessagingCenter.Send<Page, Tuple<ConversationChatMessageAttachmentTypes, ShareActions, string, byte[]>>(this, Messages.MESSAGE_SHARE, Tuple.Create<ConversationChatMessageAttachmentTypes, ShareActions, string, byte[]>(ConversationChatMessageAttachmentTypes.ImageJpeg, shareAction, this.mimeType, this.imageViewer.CurrentPageImageData));
						}
					}));
					this.ToolbarItems.Add(toolbarItem);

					// The payload is a JSON object with a "Pages" array of base64 strings and a
					// "MimeType" string. For example, two entries give two byte arrays, and
					// GridPage becomes visible because 2 > 1.
					var dataAsJsonObject = JObject.Parse(e.Data);
					this.imageViewer.Pages = dataAsJsonObject.Value<JArray>("Pages").Values<string>().Select(s => Convert.FromBase64String(s)).ToList();
					this.mimeType = dataAsJsonObject.Value<String>("MimeType");
					this.GridPage.IsVisible = (this.imageViewer.Pages.Count > 1);
					this.ImageNoPages.IsVisible = false;
					this.imageViewer.ShowFirstPage();
				}
            }
        }
    }
}
