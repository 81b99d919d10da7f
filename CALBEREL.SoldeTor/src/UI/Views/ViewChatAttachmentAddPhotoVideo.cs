/*
 * Lets the user preview a picked image, add text in an editor and upload both to a chat. OnShown
 * subscribes to resume, sleep and upload-progress messages, then downscales ImageStream on a
 * worker thread and shows the result in the image viewer. The send button is enabled only while
 * connected, applied after a short debounce. Pressing send checks the size limit, fades in the
 * progress overlay and starts an upload under a fresh id. Progress messages for that id fade the
 * overlay out and alert on error, pop the page on success, and otherwise move the progress bar.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using CALBEREL.SoldeTor.Base;
using CALBEREL.SoldeTor.Environment;
using CALBEREL.SoldeTor.Net;
using CALBEREL.SoldeTor.UI.Decorators;
using CALBEREL.SoldeTor.UI.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Device = Xamarin.Forms.Device;

namespace CALBEREL.SoldeTor.UI.Views
{
    public partial class ViewChatAttachmentAddPhotoVideo : ContentPage, IViewConnectionState, IViewShown, IViewUnload, IViewWillUnload
    {
        private bool animationWasRunning;
        /// <summary>
        /// Latest state, read by the delayed continuation in SetConnectionState, so the send button
        /// reflects the newest value rather than the one passed to that call.
        /// </summary>
        private ConnectionStates connectionState;
        /// <summary>
        /// Token source for the pending debounce delay; each SetConnectionState call cancels and
        /// replaces it.
        /// </summary>
        private CancellationTokenSource connectionStateCancellationTokenSource;
		/// <summary>
		/// Id of the current upload; null until the send animation finishes. Progress messages are
		/// matched against it.
		/// </summary>
		private string uploadId;
        /// <summary>
        /// Downscaled image bytes, or null when there is no readable stream; send does nothing
        /// while null.
        /// </summary>
        private byte[] imageBuffer;
        private ImageViewer imageViewer;
        private Size size;
        /// <summary>
        /// Blocks a second send while one is in progress; cleared when the size check fails or
        /// after the error fade completes.
        /// </summary>
        private bool uploading;

        public ViewChatAttachmentAddPhotoVideo()
        {
            InitializeComponent();

            // Activity: begin animation
            ViewBase.StartActivityAnimation(this.ImageActivity);
            this.animationWasRunning = false;
            this.connectionState = ConnectionStates.Unknown;
            this.connectionStateCancellationTokenSource = null;
			this.uploadId = null;

            // Image viewer
            this.imageViewer = ImageViewer.Attach(this.Image, this.ContentView);
            
            // Other
            this.size = Size.Zero;
            this.uploading = false;

			this.ImageStream = null;

			// Screens with scale below 3 get the editor font one step below the maximum.
			if (Screen.Instance.Scale < 3)
			{
				this.Editor.FontSize = FontSizeProvider.Instance.GetFontSize(GarveNixFontSize.GarveNixCoreViewMax - 1);
			}
			else
			{
				this.Editor.FontSize = FontSizeProvider.Instance.GetFontSize(GarveNixFontSize.GarveNixCoreViewMax);
			}
        }

        public String ChatId { get; set; }

		/// <summary>
		/// Set by the caller before the page is shown; OnUnload disposes it.
		/// </summary>
		public Stream ImageStream { get; set; }

		private void DisposeImageStream()
		{
            try 
            { 
				if (this.ImageStream != null)
				{
					this.ImageStream.Dispose();
				}
            }
			catch { }
		}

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

		private void HandleOnSleep(App sender)
		{
			Device.BeginInvokeOnMainThread(() => {

				// Activity: restore animation
				this.animationWasRunning = ViewBase.StopActivityAnimation(this.ImageActivity);
			});
		}

		/// <summary>
		/// For a null or unreadable stream, clears imageBuffer and returns an already completed
		/// null task. Otherwise the resize runs on the thread pool and only returns the bytes; the
		/// caller stores them in imageBuffer.
		/// </summary>
		private Task<byte[]> InitImageBuffer(Stream value)
		{
			if ((value == null) || (value.CanRead == false))
            {
				this.imageBuffer = null;
				return Task.FromResult<byte[]>(null);
			}

			var result = Task.Run(() =>
			{
				using (var memoryStream = new MemoryStream())
				{
					SoldeTor.Graphics.Graphics.Instance.ResizePicture(value, 1280, 80).CopyTo(memoryStream);
					return memoryStream.ToArray();
				}
			});
			return result;
		}

        public async void OnShown()
        {
			MessagingCenter.Subscribe<App>(this, "OnResume", sender => { this.HandleOnResume(sender); });
			MessagingCenter.Subscribe<App>(this, "OnSleep", sender => { this.HandleOnSleep(sender); });
            MessagingCenter.Subscribe<DataTransferManager, DataTransferMessageUploadProgress>(this, Messages.MESSAGE_UPLOADPROGRESS, (sender, message) =>
            {
                // Messages for other uploads, or any that arrive before uploadId is set, are
                // ignored.
                if (String.Equals(message.Id, this.uploadId))
                {
					if (message.ProgressState == DataTransferProgressStates.Error)
					{
						Device.BeginInvokeOnMainThread(() => {
							// Reverses the send animation: at value 0 the image is at 0.33 opacity
							// and the overlay fully visible; at 1 the image is opaque and the
							// overlay hidden.
							this.Animate("UploadProgress", (value) => {
								this.Image.Opacity = 0.33 + (value * 0.67);
								this.StackLayout.Opacity = (1.0 - value);
							}, length: Base.UI.ANIMATION_GENERAL_LENGTH, easing: Easing.CubicOut, finished: async (p1, p2) => {
								// uploading is reset only after the fade ends, so send cannot be
								// retried mid-animation.
								this.uploading = false;
								this.StackLayout.IsVisible = false;
								await NavigationManager.Instance.DisplayAlert(Localization.Texts.App, message.ProgressStateMessage, Localization.Texts.OK);
							});
						});
					}
					else if (message.ProgressState == DataTransferProgressStates.Success)
                    {
						Device.BeginInvokeOnMainThread(async () => {
							await NavigationManager.Instance.PopAsync();
						});
					}
					else
					{
						Device.BeginInvokeOnMainThread(() => {
							this.ProgressBar.Progress = message.Progress;
						});

					}
                }
            });

			// The assignment inside the condition stores the result in the field and tests it for
			// null in one step.
			var imageBuffer = await this.InitImageBuffer(this.ImageStream);
			if ((this.imageBuffer = imageBuffer) != null)
            {
				this.imageViewer.Pages = new List<byte[]>() { this.imageBuffer };
				this.imageViewer.ShowFirstPage();
            }	
            // The connection state and animation stop are applied whether or not an image was
            // loaded.
            this.SetConnectionState(NavigationManager.Instance.ConnectionState);

			// Activity: stop animation
			ViewBase.StopActivityAnimation(this.ImageActivity);
			this.animationWasRunning = false;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
			base.OnSizeAllocated(width, height);

			this.imageViewer.InterfaceOrientation = ViewBase.GetInterfaceOrientation(new Size(width, height));
        }

        public void OnUnload()
        {
			this.DisposeImageStream();

            try { this.imageViewer.Detach(); }
            catch { }

			try { MessagingCenter.Unsubscribe<App>(this, "OnResume"); }
			catch { }

			try { MessagingCenter.Unsubscribe<App>(this, "OnSleep"); }
			catch { }

            try { MessagingCenter.Unsubscribe<DataTransferManager, DataTransferMessageUploadProgress>(this, Messages.MESSAGE_UPLOADPROGRESS); }
            catch { }
        }

		public void OnWillUnload()
		{
			// Free all resources
			this.imageViewer.ShowDefaultLayoutFit();
		}

        /// <summary>
        /// Debounces button updates: each call cancels the pending 250 ms delay and starts a new
        /// one, and the continuation runs only if its delay completes uncancelled. For example,
        /// Disconnected followed by Connected 100 ms later cancels the first update, so only the
        /// enabled state is applied. The BoxView is updated at once.
        /// </summary>
        public void SetConnectionState(ConnectionStates connectionState)
        {
            this.connectionState = connectionState;

            if ((this.connectionStateCancellationTokenSource != null))
            {
                try
                {
                    if (!this.connectionStateCancellationTokenSource.IsCancellationRequested) { this.connectionStateCancellationTokenSource.Cancel(); }
                    this.connectionStateCancellationTokenSource.Dispose();
                }
                catch { }
            }
            var connectionStateCancellationTokenSource = this.connectionStateCancellationTokenSource = new CancellationTokenSource();
            Task.Delay(250, connectionStateCancellationTokenSource.Token).ContinueWith((t) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    if ((this.connectionState == ConnectionStates.Connected))
                    {
                        this.ContentViewSend.IsEnabled = true;
                        this.ContentViewSend.Opacity = 1;
                    }
                    else
                    {
                        this.ContentViewSend.IsEnabled = false;
                        this.ContentViewSend.Opacity = 0.5;
                    }
                });
            }, TaskContinuationOptions.OnlyOnRanToCompletion);

			// We also have to update our local "BoxView".
			ViewBase.SetConnectionState(connectionState, this.BoxView);
        }
        
        /// <summary>
        /// Proceeds only if the button is enabled, an image is loaded and no upload is in progress.
        /// </summary>
        protected async void ContentViewSend_Up(object sender, MR.Gestures.DownUpEventArgs e)
        {
            if ((this.ContentViewSend.IsEnabled)
                && (this.imageBuffer != null) 
                && !this.uploading)
            {
                this.uploading = true;
                // The limit is in megabytes: with ModelIMAttachmentsMaxSize 5 the bound is 5 ×
                // 1024 × 1024 = 5,242,880 bytes, and a larger buffer only shows an alert.
                if (this.imageBuffer.Length > App.ModelIMAttachmentsMaxSize * 1024 * 1024)
                {
                    this.uploading = false;
                    await NavigationManager.Instance.DisplayAlert(Localization.Texts.App, String.Format(Localization.Texts.DataTransfer_ErrorSize, App.ModelIMAttachmentsMaxSize), Localization.Texts.OK);
                }
                else
                {
                    this.ProgressBar.Progress = 0;
                    this.StackLayout.Opacity = 0;
                    this.StackLayout.IsVisible = true;

                    // Dims the image to 0.33 and fades the overlay in; the upload starts only when
                    // the animation finishes.
                    this.Animate("ContentViewSend_Up", (value) =>
                    {
						this.Image.Opacity = 1.0 - (value * 0.67);
						this.StackLayout.Opacity = value;
                    }, length: Base.UI.ANIMATION_GENERAL_LENGTH, easing: Easing.CubicOut, finished: (p1, p2) =>
                    {
						// A new id is assigned before Upload is called, so progress messages for
						// this transfer can match it.
						this.uploadId = Guid.NewGuid().ToString();
						DataTransferManager.Instance.Upload(this.ChatId, this.uploadId, this.imageBuffer, "image/jpeg", this.Editor.Text);
					});
                }
            }
		}

		/// <summary>
		/// On iOS the surrounding grid's height follows the editor's height.
		/// </summary>
		protected void Editor_SizeChanged(object sender, EventArgs e)
		{
			if (Device.RuntimePlatform == Device.iOS)
			{
				this.GridEditor.HeightRequest = this.Editor.Height;
			}
		}
    }
}
