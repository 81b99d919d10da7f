/*
 * Android renderer for every Xamarin.Forms Entry that sets hint, text and background colours from
 * the shared Colors resource. OnElementChanged loads the enabled and disabled backgrounds into
 * fields. OnElementPropertyChanged then repaints the background from them on every property
 * change. An Entry with ClassId "EntryClearBackground" gets zero padding and always a transparent
 * background.
 */
using Android.Content;
using CALBEREL.SoldeTor.UI.Resources;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Color = Android.Graphics.Color;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.Entry), typeof(CALBEREL.SoldeTor.Android.UI.Controls.EntryRenderer))]

namespace CALBEREL.SoldeTor.Android.UI.Controls
{
    public class EntryRenderer : Xamarin.Forms.Platform.Android.EntryRenderer
    {
        /// <summary>
        /// Transparent until an element is bound; they are then loaded from Colors in
        /// OnElementChanged.
        /// </summary>
        private global::Android.Graphics.Color inputBackground;
        private global::Android.Graphics.Color inputBackgroundDisabled;

        public EntryRenderer(Context context) : base(context)
        {
            this.inputBackground = global::Android.Graphics.Color.Transparent;
            this.inputBackgroundDisabled = global::Android.Graphics.Color.Transparent;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            // Only the new element's ClassId is checked, and the padding is set only when it is
            // "EntryClearBackground" and a native control exists.
            if (e.NewElement?.ClassId == "EntryClearBackground" && Control != null)
            {
                Control.SetPadding(0, 0, 0, 0);
            }

            if (e.NewElement != null)
            {
                inputBackground = Colors.InputBackground.ToAndroid();
                inputBackgroundDisabled = Colors.InputBackgroundDisabled.ToAndroid();

                Control.SetHintTextColor(Colors.InputHint.ToAndroid());
                Control.SetTextColor(Colors.Text.ToAndroid());
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // The ClassId check comes first, so a clear-background entry stays transparent whether
            // it is enabled or not.
            if (sender is Entry entry && entry.ClassId == "EntryClearBackground")
            {
                Control.SetBackgroundColor(Color.Transparent);
            }
            else if (Control.Enabled)
            {
                Control.SetBackgroundColor(inputBackground);
            }
            else
            {
                Control.SetBackgroundColor(inputBackgroundDisabled);
            }
        }
    }
}
