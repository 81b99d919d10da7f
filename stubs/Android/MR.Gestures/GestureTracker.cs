// Stand-in for the MR.Gestures library (not served): turns the touches a platform reports into gesture events.
using System;
using Xamarin.Forms;

namespace MR.Gestures
{
	/// <summary>
	/// Follows one touch sequence of a view: down, moves, up. A quick down/up without movement is a
	/// tap, two taps within DoubleTapTime a double tap; movement pans; a fast final movement swipes.
	/// </summary>
	internal class GestureTracker
	{
		public static readonly TimeSpan DoubleTapTime = TimeSpan.FromMilliseconds(300);
		public const double TapSlop = 10;
		public const double SwipeVelocity = 1.0; // points per millisecond

		private readonly VisualElement view;
		private Point start;
		private Point last;
		private DateTime lastMoveTime;
		private DateTime lastTapTime = DateTime.MinValue;
		private bool panning;

		public GestureTracker(VisualElement view)
		{
			this.view = view;
		}

		public Rectangle ViewPosition => view.Bounds;

		public DownUpEventArgs Down(Point point)
		{
			start = last = point;
			lastMoveTime = DateTime.UtcNow;
			panning = false;
			return new DownUpEventArgs(ViewPosition, new[] { point });
		}

		/// <summary>Returns the pan event for a move, or null while the touch stays within the tap slop.</summary>
		public PanEventArgs Move(Point point)
		{
			var delta = new Point(point.X - last.X, point.Y - last.Y);
			var total = new Point(point.X - start.X, point.Y - start.Y);

			if (!panning && Math.Abs(total.X) < TapSlop && Math.Abs(total.Y) < TapSlop)
			{
				return null;
			}

			panning = true;
			var now = DateTime.UtcNow;
			velocity = new Point(delta.X / Math.Max(1, (now - lastMoveTime).TotalMilliseconds), delta.Y / Math.Max(1, (now - lastMoveTime).TotalMilliseconds));
			lastMoveTime = now;
			last = point;
			return new PanEventArgs(ViewPosition, new[] { point }, delta, total);
		}

		private Point velocity;

		public bool Panned => panning;

		/// <summary>The swipe of the ended touch sequence, or Direction.None when it ended slowly.</summary>
		public Direction SwipeDirection()
		{
			if (!panning || (Math.Abs(velocity.X) < SwipeVelocity && Math.Abs(velocity.Y) < SwipeVelocity))
			{
				return Direction.None;
			}

			if (Math.Abs(velocity.X) >= Math.Abs(velocity.Y))
			{
				return velocity.X < 0 ? Direction.Left : Direction.Right;
			}

			return velocity.Y < 0 ? Direction.Up : Direction.Down;
		}

		/// <summary>Counts a tap when the touch did not pan; returns 1 or 2 (double tap), or 0.</summary>
		public int Tap(Point point)
		{
			if (panning)
			{
				return 0;
			}

			var now = DateTime.UtcNow;
			var taps = now - lastTapTime <= DoubleTapTime ? 2 : 1;
			lastTapTime = taps == 2 ? DateTime.MinValue : now;
			return taps;
		}
	}
}
