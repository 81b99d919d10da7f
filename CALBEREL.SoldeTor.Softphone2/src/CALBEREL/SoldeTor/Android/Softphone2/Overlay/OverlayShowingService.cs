/*
 * Shows a draggable floating call button over other apps while the service runs, and a tap on it
 * asks the call service to show the active call view. OnCreate inflates the layout and works out
 * the start position, then adds two overlay windows: the button and a zero-size anchor pinned at
 * the top-left. Touches arrive through OnTouch. A press records where the finger sits relative to
 * the window. A move past a DPI-based threshold drags the window, using the anchor's screen
 * location to turn raw screen coordinates into window coordinates. A release without a drag counts
 * as a tap. OnDestroy removes both windows.
 */
using CALBEREL.SoldeTor.Logging;
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using Android.Views;
using CALBEREL.SoldeTor.NativeDependencyInjection;
using static System.Math;
using CALBEREL.SoldeTor.Android;
using View = Android.Views.View;
using CALBEREL.SoldeTor.Softphone2;
using SoldeTor.Softphone.Core.Logging;
using SoldeTor.Softphone.Core.Engine;

namespace CALBEREL.SoldeTor.Android.Softphone2.Overlay
{
    [Service(Exported = false)]
    public class OverlayShowingService : Service, View.IOnClickListener, View.IOnTouchListener
    {
        /// <summary>
        /// Zero-size window at gravity origin (0,0). Its on-screen location is the offset between
        /// screen coordinates and overlay window coordinates.
        /// </summary>
        private View topLeftView;
        private View layout;
        private ImageButton btnOverlayedCall;
        /// <summary>
        /// Window position minus finger position, captured on press, so the grabbed point stays
        /// under the finger while dragging.
        /// </summary>
        private float offsetX;
        private float offsetY;
        /// <summary>
        /// Set first to the start placement, then overwritten with the window's screen location on
        /// every press.
        /// </summary>
        private int originalXPos;
        private int originalYPos;
        /// <summary>
        /// Set once a drag passes the threshold, and reset on press. While true, a release is not
        /// treated as a tap.
        /// </summary>
        private bool moving;
        private IWindowManager windowManager;
        /// <summary>
        /// Minimum finger travel in pixels before a press turns into a drag.
        /// </summary>
        private double pixelToIgnoreMovingAction;

        public override IBinder OnBind(Intent intent)
        {
            // Returning null means the service can only be started, never bound.
            return null;
        }

        public override void OnCreate()
        {
            LogSoftphone.Instance.Info();

            base.OnCreate();
            // Application.Context's window service is converted to IWindowManager with JavaCast,
            // so AddView and UpdateViewLayout can be called on it.
            windowManager = Application.Context.GetSystemService(WindowService).JavaCast<IWindowManager>();
            // InitLayout must run before ShowOverlay because it sets layout and the start position
            // that ShowOverlay places.
            InitLayout();
            ShowOverlay();

            // The threshold is Xdpi / 40 with a floor of 4 px. For example, Xdpi 400 gives 10 px,
            // while Xdpi 120 gives 3, which is raised to 4.
            pixelToIgnoreMovingAction = Max((Application.Context.Resources.DisplayMetrics.Xdpi / 40f), 4f);
        }

        /// <summary>
        /// Calcualte the Hover Buttons original Positions
        /// </summary>
        private void SetDisplayMetrics()
        {
            DisplayMetrics displayMetrics = Resources.DisplayMetrics;
            // Both the margin and the button size are in dp, scaled by Density. With Density 2,
            // WidthPixels 1080 and HeightPixels 2340, X = 1080 - 160 - 40 = 880 and Y = 780.
            float displayMargin = 20 * displayMetrics.Density;

            float layoutSize = 80 * displayMetrics.Density;
            // Abs keeps X non-negative even when the screen is narrower than the button plus the
            // margin.
            originalXPos = (int)Abs(displayMetrics.WidthPixels - layoutSize - displayMargin);
            originalYPos = displayMetrics.HeightPixels / 3;
        }

        /// <summary>
        /// Init the Needed view, layou and clickListener
        /// </summary>
        private void InitLayout()
        {
            try
            {
                LogSoftphone.Instance.Info();

                LayoutInflater inflater = (LayoutInflater)GetSystemService(LayoutInflaterService);

                // Inflated with no parent, because the view becomes the root of its own overlay
                // window.
                layout = inflater.Inflate(Resource.Layout.OverlayActiveCall, null);

                btnOverlayedCall = layout.FindViewById(Resource.Id.btnOverlayCall) as ImageButton;
                // Both handlers end in OnClick: Click directly, and Touch through OnTouch when a
                // release comes without a drag.
                btnOverlayedCall.Click += BtnOverlayedCall_Click;
                btnOverlayedCall.Touch += BtnOverlayedCall_Touch;

                SetDisplayMetrics();
            }
            catch (Exception exc)
            {
                LogSoftphone.Instance.Error(exc);
            }
        }


        /// <summary>
        /// Show the overlay by AddView
        /// </summary>
        private void ShowOverlay()
        {
            LogSoftphone.Instance.Info();

            try
            {
                // ApplicationOverlay draws above other apps and needs the draw-over-other-apps
                // permission.
                WindowManagerTypes type = WindowManagerTypes.ApplicationOverlay;

                // NotFocusable keeps key input with the app behind, and NotTouchModal lets touches
                // outside the button reach it. Left|Top gravity makes X and Y offsets from the
                // top-left corner.
                WindowManagerLayoutParams layoutParam = new WindowManagerLayoutParams(WindowManagerLayoutParams.WrapContent,
                                                                                      WindowManagerLayoutParams.WrapContent,
                                                                                      type,
                                                                                      WindowManagerFlags.NotFocusable | WindowManagerFlags.NotTouchModal,
                                                                                      Format.Translucent)
                {
                    Gravity = GravityFlags.Left | GravityFlags.Top,
                    X = originalXPos,
                    Y = originalYPos,
                };

                windowManager.AddView(layout, layoutParam);

                // The anchor shares the button's window type and gravity, so its screen location
                // shows where window (0,0) really lands on screen.
                topLeftView = new View(this);
                var layoutParams2 = new WindowManagerLayoutParams(WindowManagerLayoutParams.WrapContent,
                                                                  WindowManagerLayoutParams.WrapContent,
                                                                  type, 
                                                                  WindowManagerFlags.NotFocusable | WindowManagerFlags.NotTouchModal,
                                                                  Format.Translucent)
                {
                    Gravity = GravityFlags.Left | GravityFlags.Top,
                    X = 0,
                    Y = 0,
                    Width = 0,
                    Height = 0
                };
                windowManager.AddView(topLeftView, layoutParams2);
            }
            catch (Exception exc)
            {
                LogSoftphone.Instance.Error(exc);
            }
        }

        private void BtnOverlayedCall_Touch(object sender, View.TouchEventArgs e)
        {
            // OnTouch never reads its view argument, so null is passed.
            OnTouch(null, e.Event);
        }

        private void BtnOverlayedCall_Click(object sender, EventArgs e)
        {
            OnClick(layout);
        }

        /// <summary>
        /// Called when a touch event is dispatched to a view. This allows listeners to
        /// get a chance to respond before the target view.
        /// </summary>
        /// <param name="v">The view the touch event has been dispatched to.</param>
        /// <param name="e">The MotionEvent object containing full information about
        /// the event.</param>
        /// <returns>True if the listener has consumed the event, false otherwise.</returns>
        public bool OnTouch(View v, MotionEvent e)
        {
            LogSoftphone.Instance.Info();

            try
            {
                // After OnDestroy the layout is null, and events are consumed without further
                // work.
                if (layout == null)
                    return true;

                if (e.Action == MotionEventActions.Down)
                {
                    float x = e.RawX;
                    float y = e.RawY;
                    moving = false;

                    int[] location = new int[2];
                    // The real screen location is read again on each press, because earlier drags
                    // have moved the window away from the start position.
                    layout.GetLocationOnScreen(location);
                    originalXPos = location[0];
                    originalYPos = location[1];

                    // Example: window at (880,780) and finger at (900,800) gives an offset of
                    // (-20,-20).
                    offsetX = originalXPos - x;
                    offsetY = originalYPos - y;
                    return true;
                }
                else if (e.Action == MotionEventActions.Move)
                {
                    int[] viewLocation = new int[2];
                    topLeftView.GetLocationOnScreen(viewLocation);

                    WindowManagerLayoutParams param = layout.LayoutParameters as WindowManagerLayoutParams;
                    float x = e.RawX, y = e.RawY;
                    // Continuing the example, a finger at (950,800) gives newX 930. That is 50 px
                    // from 880, so it passes a 10 px threshold.
                    int newX = (int)(offsetX + x);
                    int newY = (int)(offsetY + y);

                    // Movement stays ignored until either axis passes the threshold. After the first
                    // move, moving bypasses the check so small steps follow the finger.
                    if ((Abs(newX - originalXPos) < pixelToIgnoreMovingAction &&
                         Abs(newY - originalYPos) < pixelToIgnoreMovingAction) &&
                        !moving)
                    {
                        return false;
                    }
                    // Converts screen coordinates to window coordinates. If the anchor reports
                    // (0,63), a screen Y of 780 becomes param.Y 717.
                    int relativeNewX = newX - viewLocation[0];
                    int relativeNewY = newY - viewLocation[1];

                    param.X = relativeNewX;
                    param.Y = relativeNewY;

                    windowManager.UpdateViewLayout(layout, param);
                    moving = true;
                }
                else if (e.Action == MotionEventActions.Up)
                {
                    // A release that ends a drag is consumed and does not open the call view.
                    if (moving)
                        return true;

                    OnClick(layout);
                }
            }
            catch (Exception exc)
            {
                LogSoftphone.Instance.Error(exc);
            }

            // Reached after a drag update, after a tap, on other actions, and after a logged
            // exception.
            return false;
        }

        /// <summary>
        /// Destroy the OverlayView by RemoveView
        /// </summary>
        public override void OnDestroy()
        {
            base.OnDestroy();

            try
            {
                LogSoftphone.Instance.Info();

                // The null check makes a second OnDestroy a no-op, because both views are removed
                // and cleared together.
                if (layout != null)
                {
                    windowManager.RemoveView(layout);
                    windowManager.RemoveView(topLeftView);

                    layout = null;
                    topLeftView = null;
                }
            }
            catch (Exception exc)
            {
                LogSoftphone.Instance.Error(exc);
            }
        }

        /// <summary>
        /// On overlay button click shows the active call
        /// </summary>
        /// <param name="v">
        /// overlay view.
        /// </param>
        public void OnClick(View v)
        {
            // v is not used, so any caller opens the same active call view.
            var callService = CallService.Instance;
            callService.ShowSoftPhoneView(ShowViewType.CallViewActive, true);
        }
    }
}
