// Stand-in for the MR.Gestures library (not served): a Xamarin.Forms ContentView that raises gesture events from the touches the platform reports.
using System;
using Xamarin.Forms;

namespace MR.Gestures
{
	/// <summary>
	/// Turns the touch reports that platform code passes to OnTouchDown, OnTouchMove, OnTouchUp,
	/// OnPinch and OnPinchEnd into gesture events, with one shared tracker deciding pan, tap and
	/// swipe; pinchScale multiplies up across pinches until OnPinchEnd reports it and resets it to
	/// 1.
	/// </summary>
	public class ContentView : Xamarin.Forms.ContentView
	{
		private readonly GestureTracker tracker;
		private double pinchScale = 1;

		public ContentView()
		{
			tracker = new GestureTracker(this);
		}

		public event EventHandler<DownUpEventArgs> Down;
		public event EventHandler<DownUpEventArgs> Up;
		public event EventHandler<TapEventArgs> Tapped;
		public event EventHandler<TapEventArgs> DoubleTapped;
		public event EventHandler<PanEventArgs> Panning;
		public event EventHandler<PinchEventArgs> Pinching;
		public event EventHandler<PinchEventArgs> Pinched;
		public event EventHandler<SwipeEventArgs> Swiped;

		/// <summary>The platform reports a finger touching the view (view coordinates).</summary>
		public void OnTouchDown(Point point)
		{
			if (!IsEnabled)
				return;
			Down?.Invoke(this, tracker.Down(point));
		}

		public void OnTouchMove(Point point)
		{
			if (!IsEnabled)
				return;
			var pan = tracker.Move(point);
			if (pan != null)
				Panning?.Invoke(this, pan);
		}

		public void OnTouchUp(Point point)
		{
			if (!IsEnabled)
				return;
			var args = new DownUpEventArgs(tracker.ViewPosition, new[] { point });
			var direction = tracker.SwipeDirection();
			var taps = tracker.Tap(point);
			Up?.Invoke(this, args);
			if (direction != Direction.None)
				Swiped?.Invoke(this, new SwipeEventArgs(tracker.ViewPosition, new[] { point }, direction));
			if (taps == 1)
				Tapped?.Invoke(this, new TapEventArgs(tracker.ViewPosition, new[] { point }, 1));
			else if (taps == 2)
				DoubleTapped?.Invoke(this, new TapEventArgs(tracker.ViewPosition, new[] { point }, 2));
		}

		/// <summary>The platform reports two fingers changing their distance by the factor deltaScale.</summary>
		public void OnPinch(double deltaScale)
		{
			if (!IsEnabled)
				return;
			pinchScale *= deltaScale;
			Pinching?.Invoke(this, new PinchEventArgs(tracker.ViewPosition, new Point[0], deltaScale, pinchScale));
		}

		public void OnPinchEnd()
		{
			if (!IsEnabled)
				return;
			var total = pinchScale;
			pinchScale = 1;
			Pinched?.Invoke(this, new PinchEventArgs(tracker.ViewPosition, new Point[0], 1, total));
		}
	}
}
