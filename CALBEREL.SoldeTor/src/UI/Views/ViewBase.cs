/*
 * Static helpers that drive two Xamarin.Forms animations: a network-status box that pulses or
 * stays steady, and a spinning activity indicator image. The activity helpers find the indicator
 * by its image file name. It is either the element itself or the first matching child of a
 * WebViewUI. Start and stop both change the same image's opacity, and the spin's repeat callback
 * reads that opacity. Exceptions in the animation helpers are caught and ignored.
 */
namespace CALBEREL.SoldeTor.UI.Views {

	using System;
	using Xamarin.Forms;
	using CALBEREL.SoldeTor.Base;
	using CALBEREL.SoldeTor.Net;
	using CALBEREL.SoldeTor.UI.Controls;
	using CALBEREL.SoldeTor.UI.Resources;

	public class ViewBase {

		/// <summary>
		/// Returns null when the element is neither the indicator image nor a WebViewUI that holds
		/// one.
		/// </summary>
		private static Image GetImageActivity( Element element ) {

			Image result = null;

			if( element is Image image && image.Source is FileImageSource fileImageSource && fileImageSource.File == CALBEREL.SoldeTor.Base.UI.ACTIVITY_INDICATOR_FILENAME ) {

				result = image;

			} else if( element is WebViewUI webViewUI ) {

				foreach( View child in webViewUI.Children ) {

					if( child is Image childImage && childImage.Source is FileImageSource childSource && childSource.File == CALBEREL.SoldeTor.Base.UI.ACTIVITY_INDICATOR_FILENAME ) {

						result = childImage;
						break;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Equal sides, for example 400 by 400, fail both tests and fall through to Square.
		/// </summary>
		internal static InterfaceOrientations GetInterfaceOrientation( Size size ) {
			if( size.Width > size.Height ) {
				return InterfaceOrientations.Landscape;
			} if( size.Height > size.Width ) {
				return InterfaceOrientations.Portrait;
			}
			return InterfaceOrientations.Square;
		}

		internal static void SetConnectionState( ConnectionStates connectionState, BoxView boxView ) {

			// Runs on the main thread because it changes view properties; the null check runs
			// there too, so a null box view does nothing.
			Device.BeginInvokeOnMainThread( () => {

				try {

					if( boxView == null) {

						return;
					}

					if( connectionState == ConnectionStates.Connecting ) {

						boxView.Opacity = 0;
						boxView.BackgroundColor = Colors.NetworkStatusConnecting;

						if( !boxView.AnimationIsRunning( "Pulse" ) ) {
							boxView.Animate( "Pulse", ( value ) => {

								// Sin(value·π) rises from 0 at value 0 to 1 at 0.5 and back to 0
								// at 1, giving one fade in and out per cycle; the repeat callback
								// always returns true, so the pulse loops until aborted.
								boxView.Opacity = Math.Sin( value * Math.PI );

							}, 16, Base.UI.ANIMATION_PULSE_LENGTH, Easing.Linear, null, () => { return true; } );
						}

					} else {

						boxView.Opacity = 1;

						Page page = null;
						Xamarin.Forms.Element parent = boxView;
						// Walks up the parents to the nearest enclosing Page so the colour suits
						// its background; with no page, the non-dark colour is used.
						while( ( parent = parent.Parent ) != null ) {
							if( parent is Page ) {
								page = (Page)parent;
								break;
							}
						}
						if( page != null ) {
							if( page.BackgroundColor.Equals( Colors.PageBackgroundDark ) ) {
								boxView.BackgroundColor = Colors.NetworkStatusConnectedDark;
							} else {
								boxView.BackgroundColor = Colors.NetworkStatusConnected;
							}

						} else {
							boxView.BackgroundColor = Colors.NetworkStatusConnected;
						}

						// ReSharper disable once InvertIf
						if( boxView.AnimationIsRunning( "Pulse" ) ) {

							boxView.AbortAnimation( "Pulse" );
						}
					}

				} catch {

					// unused
				}
			} );
		}

		internal static void StartActivityAnimation(Element element) {
			try
			{
				Image imageActivity = null;

				if( ( imageActivity = GetImageActivity( element ) ) != null) {
					imageActivity.Opacity = 1;
					imageActivity.IsVisible = true;

					if( !imageActivity.AnimationIsRunning( "Activity" ) ) {
						// Repeats only while opacity stays exactly 1, so setting opacity to 0 in
						// StopActivityAnimation also ends the loop.
						imageActivity.Animate( "Activity", ( value ) => {
							imageActivity.RotationX = imageActivity.RotationY = imageActivity.Rotation = value * 360;
						}, 16, Base.UI.ANIMATION_ACTIVITY_LENGTH, Easing.CubicInOut, null, () => { return imageActivity.Opacity.Equals( 1 );  } );
					}
				}

			} catch {
				// unused
			}
		}

		/// <summary>
		/// Returns true only when a running spin was aborted; the image is hidden whenever it is
		/// found.
		/// </summary>
		internal static bool StopActivityAnimation( Element element ) {

			bool result = false;

			try {

				Image imageActivity = null;

				if( ( imageActivity = GetImageActivity( element ) ) != null ) {
					imageActivity.Opacity = 0;
					imageActivity.IsVisible = false;

					// ReSharper disable once InvertIf
					if( imageActivity.AnimationIsRunning( "Activity" ) ) {
						result = true; 
						imageActivity.AbortAnimation( "Activity" );
					}
				}

			} catch {
				// unused
			}
			return result;
		}
	}
}
