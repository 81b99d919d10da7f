using Android.Content;
using Android.Graphics;
using Android.Hardware;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System;

namespace FM.IceLink.Android
{
    /// <summary>
    /// A camera preview type that can be associated with a camera as it opens or switches.
    /// </summary>
    public class CameraPreview
    {
        private LayoutScale _scale;
        /// <summary>
        /// Gets or sets the layout scale factor for the video.
        /// </summary>
        /// <value>The layout scale factor for the video.</value>
        public LayoutScale ViewScale
        {
            get
            {
                return _scale;
            }
            set
            {
                _scale = value;
            }
        }

        /// <summary>
        /// Guards _camera across the UI thread, which receives surface callbacks, and the callers
        /// of SetCamera and Dispose.
        /// </summary>
        private object _cameraLock = new object();
        private global::Android.Hardware.Camera _camera;
        private Context _context;
        /// <summary>
        /// Gets the context.
        /// </summary>
        /// <value>The context.</value>
        public Context Context
        {
            get
            {
                return _context;
            }
        }

        private TextureView _cameraView;
        /// <summary>
        /// Gets the camera preview view.
        /// </summary>
        /// <value>The image view.</value>
        protected TextureView CameraView
        {
            get
            {
                return _cameraView;
            }
        }

        private global::Android.Views.ViewGroup _cameraViewContainer;
        /// <summary>
        /// Gets the view.
        /// </summary>
        /// <value>The view.</value>
        public global::Android.Views.View View
        {
            get
            {
                return _cameraViewContainer;
            }
        }

        /// <summary>
        /// Sets the camera.
        /// </summary>
        /// <param name="camera">The camera.</param>
        public void SetCamera(global::Android.Hardware.Camera camera)
        {
            if (camera != null)
            {
                // If the texture already exists, the preview starts now. Otherwise the camera is
                // stored and OnSurfaceTextureAvailable starts it later.
                lock (_cameraLock)
                {
                    this._camera = camera;

                    // _cameraView is created asynchronously on the main thread by the constructor.
                    // If SetCamera runs before that, it is still null here.
                    SurfaceTexture surface = _cameraView.SurfaceTexture;
                    if (surface != null)
                    {
                        StartPreview(surface);
                    }
                    else
                    {
                        UpdateSurfaceSize();
                    }
                }
            }
            else
            {
                // Passing null stops the current preview and drops the camera reference; it does
                // not release the camera.
                StopPreview();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to disable the camera preview display or not.
        /// </summary>
        /// <value><c>true</c> 
        /// if [Mute] is enabled; otherwise, <c>false</c>.</value>
        public Boolean Muted
        {
            get
            {
                return muted;
            }
            set
            {
                if (muted != value)
                {
                    muted = value;
                    // Alpha changes must happen on the UI thread. The posted action reads muted
                    // when it runs, so quick toggles end in the latest state.
                    new Handler(global::Android.OS.Looper.MainLooper).Post(() =>
                    {
                        if (muted)
                        {
                            // Hiding with alpha keeps the TextureView and its surface alive, so
                            // the preview is not torn down while muted.
                            this._cameraViewContainer.Alpha = 0f;
                        }
                        else
                        {
                            this._cameraViewContainer.Alpha = 1f;
                        }
                    });
                }
            }
        }
        private Boolean muted;

        private int cameraRotation;

        /// <summary>
        /// Initializes a new instance of the <see cref="CameraPreview" /> class.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="scale">The layout scale factor for the video.</param>
        public CameraPreview(Context context, LayoutScale scale)
        {
            _scale = scale;
            if (context == null)
            {
                throw new Exception("Context cannot be null.");
            }
            // The application context is kept so the preview does not hold on to an activity.
            _context = context.ApplicationContext;
            Utility.DispatchToMainThread(delegate
            {
                this._cameraView = new TextureView(this._context);

                this._cameraViewContainer = new FrameLayout(this._context);
                // Starts at 0x0 and is resized by UpdateSurfaceSize once both the container size
                // and the preview size are known.
                this._cameraViewContainer.AddView(this._cameraView, new FrameLayout.LayoutParams(0, 0));
                this._cameraViewContainer.LayoutChange += OnLayoutChange;

                this._cameraView.SurfaceTextureAvailable += OnSurfaceTextureAvailable;
                this._cameraView.SurfaceTextureDestroyed += OnSurfaceTextureDestroyed;
            }, true);
        }

        /// <summary>
        /// Occurs when the surface texture is available.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The eventargs.</param>
        public void OnSurfaceTextureAvailable(object sender, TextureView.SurfaceTextureAvailableEventArgs e)
        {
            StartPreview(e.Surface);
        }

        /// <summary>
        /// Occurs when the surface texture is destroyed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The eventargs.</param>
        public void OnSurfaceTextureDestroyed(object sender, TextureView.SurfaceTextureDestroyedEventArgs e)
        {
            StopPreview();
        }

        /// <summary>
        /// Occurs when the layout changes.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The eventargs.</param>
        public void OnLayoutChange(object sender, global::Android.Views.View.LayoutChangeEventArgs e)
        {
            // Resizes only when the container's bounds actually change, not on every layout pass.
            if (e.Left != e.OldLeft || e.Top != e.OldTop || e.Right != e.OldRight || e.Bottom != e.OldBottom)
            {
                UpdateSurfaceSize();
            }
        }

        /// <summary>
        /// Updates the surface size.
        /// </summary>
        protected void UpdateSurfaceSize()
        {
            Utility.DispatchToMainThread(delegate
            {
                try
                {
                    int containerWidth = 0;
                    int containerHeight = 0;

                    // Tries, in order, the explicit layout size, the laid-out size and the
                    // measured size. MATCH_PARENT and WRAP_CONTENT are negative, so they fall
                    // through to the actual dimensions.
                    ViewGroup.LayoutParams lp = this._cameraViewContainer.LayoutParameters;
                    if (lp != null)
                    {
                        containerWidth = lp.Width;
                        containerHeight = lp.Height;
                    }

                    if (containerWidth < 0 || containerHeight < 0)
                    {
                        containerWidth = this._cameraViewContainer.Width;
                        containerHeight = this._cameraViewContainer.Height;
                    }

                    if (containerWidth < 0 || containerHeight < 0)
                    {
                        containerWidth = this._cameraViewContainer.MeasuredWidth;
                        containerHeight = this._cameraViewContainer.MeasuredHeight;
                    }

                    // If the container is 0x0 or no camera is set, nothing is changed; a later
                    // layout change or StartPreview tries again.
                    if (containerWidth > 0 && containerHeight > 0 && this._camera != null)
                    {
                        // This reads _camera on the UI thread without taking _cameraLock.
                        global::Android.Hardware.Camera.Size previewSize = this._camera.GetParameters().PreviewSize;
                        int previewWidth = previewSize.Width;
                        int previewHeight = previewSize.Height;

                        if (previewWidth > 0 && previewHeight > 0)
                        {
                            // At 90 or 270 degrees the preview is shown sideways, so width and
                            // height are swapped before fitting. For example, 640x480 becomes
                            // 480x640.
                            if (cameraRotation % 180 != 0)
                            {
                                var temp = previewWidth;
                                previewWidth = previewHeight;
                                previewHeight = temp;
                            }

                            LayoutFrame frame = LayoutFrame.GetScaledFrame(_scale, containerWidth, containerHeight, previewWidth, previewHeight);
                            int x = frame.X;
                            int y = frame.Y;
                            int width = frame.Width;
                            int height = frame.Height;

                            this._cameraView.SetX(x);
                            this._cameraView.SetY(y);

                            ViewGroup.LayoutParams cameraViewLP = this._cameraView.LayoutParameters;
                            cameraViewLP.Width = width;
                            cameraViewLP.Height = height;
                            this._cameraView.LayoutParameters = cameraViewLP;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("Could not update camera preview surface size.", ex);
                }
            });
        }

        /// <summary>
        /// Sets the camera rotation.
        /// </summary>
        /// <param name="cameraRotation">The camera rotation amount (in degrees).</param>
        public void SetCameraRotation(int cameraRotation)
        {
            // Only stored; the next UpdateSurfaceSize applies it. Nothing resizes the view
            // immediately.
            this.cameraRotation = cameraRotation;
        }

        /// <summary>
        /// Starts the preview.
        /// </summary>
        /// <param name="surface">The surface.</param>
        protected void StartPreview(SurfaceTexture surface)
        {
            lock (_cameraLock)
            {
                if (this._camera != null)
                {
                    try
                    {
                        // The texture must be attached before StartPreview. The resize is then
                        // scheduled with the camera's current preview size.
                        this._camera.SetPreviewTexture(surface);
                        this._camera.StartPreview();
                        UpdateSurfaceSize();
                    }
                    catch (Exception ex)
                    {
                        Log.Error("Could not start camera preview.", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Stops the preview.
        /// </summary>
        protected void StopPreview()
        {
            lock (_cameraLock)
            {
                if (this._camera != null)
                {
                    try
                    {
                        this._camera.StopPreview();
                        // The reference is dropped only if StopPreview succeeds. On an exception
                        // the camera stays set and is logged.
                        this._camera = null;
                    }
                    catch (Exception ex)
                    {
                        Log.Error("Could not stop camera preview.", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        public void Dispose()
        {
            StopPreview();
        }
    }
}
