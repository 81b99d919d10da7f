// Stand-in for the MR.Gestures library (not served): a Xamarin.Forms Label that raises Down and Up from the touches the platform reports.
using System;
using Xamarin.Forms;

namespace MR.Gestures
{
	public class Label : Xamarin.Forms.Label
	{
		private readonly GestureTracker tracker;

		public Label()
		{
			tracker = new GestureTracker(this);
		}

		public event EventHandler<DownUpEventArgs> Down;
		public event EventHandler<DownUpEventArgs> Up;

		public void OnTouchDown(Point point)
		{
			if (IsEnabled)
				Down?.Invoke(this, tracker.Down(point));
		}

		public void OnTouchUp(Point point)
		{
			if (IsEnabled)
				Up?.Invoke(this, new DownUpEventArgs(tracker.ViewPosition, new[] { point }));
		}
	}
}
