/*
 * Replaces the Android renderer for every Xamarin.Forms SearchBar in the app, not only contact
 * search bars. After the base renderer creates the platform SearchView, it tints the magnifier
 * icon light grey, makes the plate behind the text transparent and gives the text field a
 * background color from the app's Colors resources.
 */
using AndroidX.Core.Content;
using CALBEREL.SoldeTor.UI.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.SearchBar), typeof(CALBEREL.SoldeTor.Android.Classes.UI.Controls.ContactSearchBarRenderer))]

namespace CALBEREL.SoldeTor.Android.Classes.UI.Controls
{
    public class ContactSearchBarRenderer : SearchBarRenderer
    {
        public ContactSearchBarRenderer(global::Android.Content.Context context) : base(context)
        {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<SearchBar> e)
        {
            base.OnElementChanged(e);

            // Control is created by the base call, so the base must run first; when Control is
            // null there is nothing to style.
            if (Control != null)
            {
                // The inner views are found by framework ids resolved by name at runtime; if the
                // icon lookup finds no ImageView, the ?. call skips the tint.
                var searchIcon = Control.FindViewById(Context.Resources.GetIdentifier("android:id/search_mag_icon", null, null));
                // Equal red, green and blue components of about 0.769 (196 of 255) at full alpha
                // give an opaque light grey.
                Color iconColor = new Color(0.7686274647712708, 0.7686274647712708, 0.7686274647712708, 1d);
                (searchIcon as global::Android.Widget.ImageView)?.SetColorFilter(iconColor.ToAndroid());

                int plateId = Resources.GetIdentifier("android:id/search_plate", null, null);
                Control.FindViewById(plateId).SetBackgroundColor(Color.Transparent.ToAndroid());

                int textId = Control.Context.Resources.GetIdentifier("android:id/search_src_text", null, null);
                var searchText = Control.FindViewById(textId) as global::Android.Widget.EditText;
                searchText?.SetBackgroundColor(Colors.ConsultationContactBackground.ToAndroid());
            }
        }
    }
}
