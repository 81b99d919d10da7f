// Stand-in for the MR.Gestures library (not served): the gesture event arguments the app reads.
using System;
using Xamarin.Forms;

namespace MR.Gestures
{
	/// <summary>Direction of a swipe, taken from the larger component of its movement.</summary>
	public enum Direction
	{
		None,
		Left,
		Right,
		Up,
		Down
	}

	public class BaseGestureEventArgs : EventArgs
	{
		public BaseGestureEventArgs(Rectangle viewPosition, Point[] touches)
		{
			ViewPosition = viewPosition;
			Touches = touches ?? new Point[0];
		}

		/// <summary>Position and size of the view that raised the gesture.</summary>
		public Rectangle ViewPosition { get; }

		public Point[] Touches { get; }
	}

	public class DownUpEventArgs : BaseGestureEventArgs
	{
		public DownUpEventArgs(Rectangle viewPosition, Point[] touches) : base(viewPosition, touches) { }
	}

	public class TapEventArgs : BaseGestureEventArgs
	{
		public TapEventArgs(Rectangle viewPosition, Point[] touches, int numberOfTaps) : base(viewPosition, touches)
		{
			NumberOfTaps = numberOfTaps;
		}

		public int NumberOfTaps { get; }
	}

	public class PanEventArgs : BaseGestureEventArgs
	{
		public PanEventArgs(Rectangle viewPosition, Point[] touches, Point deltaDistance, Point totalDistance) : base(viewPosition, touches)
		{
			DeltaDistance = deltaDistance;
			TotalDistance = totalDistance;
		}

		/// <summary>Movement since the previous pan event.</summary>
		public Point DeltaDistance { get; }

		/// <summary>Movement since the pan started.</summary>
		public Point TotalDistance { get; }
	}

	public class PinchEventArgs : BaseGestureEventArgs
	{
		public PinchEventArgs(Rectangle viewPosition, Point[] touches, double deltaScale, double totalScale) : base(viewPosition, touches)
		{
			DeltaScale = deltaScale;
			TotalScale = totalScale;
		}

		/// <summary>Scale factor since the previous pinch event (1 = unchanged).</summary>
		public double DeltaScale { get; }

		/// <summary>Scale factor since the pinch started.</summary>
		public double TotalScale { get; }
	}

	public class SwipeEventArgs : BaseGestureEventArgs
	{
		public SwipeEventArgs(Rectangle viewPosition, Point[] touches, Direction direction) : base(viewPosition, touches)
		{
			Direction = direction;
		}

		public Direction Direction { get; }
	}
}
