/*
 * Centred button whose Radius sets equal height and width requests and a corner radius of half
 * that, truncated; for example, the default 60 gives a circle with corners of 30.
 */
using Xamarin.Forms;

namespace SoldeTor.Softphone.Core.Engine
{
    public class RoundButton : Button
    {
        public RoundButton()
        {
            HorizontalOptions = LayoutOptions.Center;
            VerticalOptions = LayoutOptions.Center;
            Radius = 60.0;
        }
        public double Radius
        {
            get => HeightRequest;
            set { HeightRequest = WidthRequest = value; CornerRadius = (int)value / 2; }
        }
    }
}
