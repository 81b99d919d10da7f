/*
 * Holds UI values: the activity indicator image and size, animation lengths and a shake repeat
 * count, child tab indicator, badge and padding sizes, delays for views, alerts, authentication
 * and editor height, and a network status bar height.
 */
namespace CALBEREL.SoldeTor.Base
{
	public static class UI
	{
		public static readonly string ACTIVITY_INDICATOR_FILENAME = "GarveNixConnect.png";
		public static readonly double ACTIVITY_INDICATOR_SIZE = 24;
		public static readonly int ANIMATION_ACTIVITY_DELAY = 2000;
		/// <summary>
		/// Animation lengths are typed uint while delays are int, so moving a value between the
		/// groups needs a cast.
		/// </summary>
		public static readonly uint ANIMATION_ACTIVITY_LENGTH = 2000;
		public static readonly uint ANIMATION_AUTOPANNING_LENGTH = 500;
		public static readonly uint ANIMATION_CHILDTABS_INDICATOR = 250;
		public static readonly uint ANIMATION_GENERAL_LENGTH = 100;
		public static readonly uint ANIMATION_PULSE_LENGTH = 1000;
		public static readonly uint ANIMATION_SHAKE_LENGTH = 1000;
		public static readonly int ANIMATION_SHAKE_REPEAT = 5;
		public static readonly double CHILDTABS_INDICATOR_HEIGHT = 2;
		public static readonly double CHILDTABS_BADGE_WIDTH = 20;
		public static readonly double CHILDTABS_PADDING = 5;
		public static readonly int DELAY_ALERT_CALLANNOUNCEMENT = 1000;
		public static readonly int DELAY_AUTHENTICATE = 2000;
		public static readonly int DELAY_VIEW = 250;
		public static readonly int EDITOR_DELAY_ADJUST_HEIGHT = 100;
		public static readonly double NETWORKSTATUSBAR_HEIGHT = 2;
	}
}
