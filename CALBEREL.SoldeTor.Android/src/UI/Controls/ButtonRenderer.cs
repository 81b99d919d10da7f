/*
 * Android renderer for every Xamarin.Forms Button, applying looks chosen by the element's StyleId
 * and type. OnElementChanged applies them once when a native control is first bound to an element.
 * OnElementPropertyChanged then reapplies only the "ButtonLight" colours, each time IsEnabled
 * changes. The colours are read from the shared Colors resource, and the native Control must
 * already exist before any of these steps run.
 */
using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using CALBEREL.SoldeTor.UI.Resources;
using View = Android.Views.View;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.Button), typeof(CALBEREL.SoldeTor.Android.UI.Controls.ButtonRenderer))]

namespace CALBEREL.SoldeTor.Android.UI.Controls
{
    public class ButtonRenderer : Xamarin.Forms.Platform.Android.ButtonRenderer
    {
        public ButtonRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            // The base call creates the native Control, so it must run before anything below
            // touches Control.
            base.OnElementChanged(e);

            // Applies only on the first binding (OldElement null), so a renderer reused for
            // another element does not get the light colours at this point.
            if (e.OldElement == null && e.NewElement != null && e.NewElement.StyleId == "ButtonLight")
            {
                SetTextColor();
            }

            if (e.OldElement == null && e.NewElement != null && e.NewElement.StyleId == "RemovePadding")
            {
                // Zeroes the native padding that the button would otherwise keep on all four
                // sides.
                Control.SetPadding(0, 0, 0, 0);
            }

            // Unlike the StyleId checks, this runs on every element change, so the native default
            // of upper-case text is turned off again for each NonCapsButton the renderer is given.
            if (e.NewElement is SoldeTor.UI.Controls.NonCapsButton)
            {
                Control.SetAllCaps(false);
            }
        }

        /// <summary>
        /// Chooses between the enabled and disabled pair of background and text colours by reading
        /// the native Control.Enabled state.
        /// </summary>
        private void SetTextColor()
        {
            // logic only works if manually adjusted via enabled property
            // like this, other scenarios (for example: visible / invisible)
            // are not handled and which is why we use the marget control
            // in such scenarios...
            if (Control.Enabled)
            {
                Control.SetBackgroundColor(Colors.ButtonLightBackground.ToAndroid());
                Control.SetTextColor(Colors.ButtonLightForeground.ToAndroid());
            }
            else
            {
                Control.SetBackgroundColor(Colors.ButtonLightBackgroundDisabled.ToAndroid());
                Control.SetTextColor(Colors.ButtonLightForegroundDisabled.ToAndroid());
            }
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // Any property other than IsEnabled, or a button with another StyleId, leaves the
            // colours as they are.
            if (e.PropertyName == VisualElement.IsEnabledProperty.PropertyName
                && ((Button)sender).StyleId == "ButtonLight")
            {
                SetTextColor();
            }
        }
    }
}
