using System;
using CALBEREL.SoldeTor.Environment;
using Xamarin.Forms;

namespace CALBEREL.SoldeTor.UI.ViewModels
{
	/// <summary>
	/// Layout values shared by the connect and login screens. On iOS the matching ConfigureLayout
	/// method for the screen height in points adjusts the values (the login view asks only whether
	/// the screen is the 4" one); elsewhere the defaults stay.
	/// </summary>
	public class ViewModelConnectBase : ViewModelBase
	{
		public enum IPhoneScreenType
		{
			Unknown,
			IPhone5
		}

		#region Constructors
		public ViewModelConnectBase() : base()
		{
			FieldHeight = -1;
			InterFieldSpacing = 6;
			LogoPadding = new Thickness(0);
			WorkAreaPadding = new Thickness(0);
			WorkAreaPositioning = LayoutOptions.Start;
			ScreenType = IPhoneScreenType.Unknown;

			if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS && Screen.Instance != null)
			{
				double height = Math.Max(Screen.Instance.Size.Width, Screen.Instance.Size.Height);

				// 568, 667 and 736 points are the 4", 4.7" and 5.5" screens; 812 the X; 896 the
				// XS Max (scale 3) and the 11 (scale 2).
				switch ((int)height)
				{
					case 568: ScreenType = IPhoneScreenType.IPhone5; ConfigureLayoutIPhone5(); break;
					case 667: ConfigureLayoutIPhone6(); break;
					case 736: ConfigureLayoutIPhone6Plus(); break;
					case 812: ConfigureLayoutIPhoneX(); break;
					case 896:
						if (Screen.Instance.Scale >= 3)
						{
							ConfigureLayoutIPhoneXSMax();
						}
						else
						{
							ConfigureLayoutIPhone11();
						}
						break;
				}
			}
		}
		#endregion

		#region Properties
		/// <summary>
		/// Height of the entries; a negative value means not set.
		/// </summary>
		public int FieldHeight { get; protected set; }

		public double InterFieldSpacing { get; protected set; }

		public Thickness LogoPadding { get; protected set; }

		public IPhoneScreenType ScreenType { get; private set; }

		public Thickness WorkAreaPadding { get; protected set; }

		public LayoutOptions WorkAreaPositioning { get; protected set; }
		#endregion

		#region Methods
		protected virtual void ConfigureLayoutIPhone5()
		{
		}

		protected virtual void ConfigureLayoutIPhone6()
		{
		}

		protected virtual void ConfigureLayoutIPhone6Plus()
		{
		}

		protected virtual void ConfigureLayoutIPhoneX()
		{
		}

		protected virtual void ConfigureLayoutIPhoneXSMax()
		{
		}

		protected virtual void ConfigureLayoutIPhone11()
		{
		}
		#endregion
	}
}
