/*
 * Android renderer for the app's own ListView: after the base renderer handles an element change,
 * it fetches the base class's private pull-to-refresh layout by reflection and tints its spinner,
 * so the colour depends on that private field keeping its name.
 */
using System.Linq;
using AndroidX.SwipeRefreshLayout.Widget;
using CALBEREL.SoldeTor.UI.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(CALBEREL.SoldeTor.UI.Controls.ListView), typeof(CALBEREL.SoldeTor.Android.Classes.UI.Controls.CustomListViewRendererAndroid))]

namespace CALBEREL.SoldeTor.Android.Classes.UI.Controls
{
    class CustomListViewRendererAndroid : ListViewRenderer
    {
        public CustomListViewRendererAndroid(global::Android.Content.Context context) : base(context)
        {
        }

        /// <summary>
        /// Handles both attach and detach of the Xamarin.Forms ListView; the base call comes first
        /// so the inherited renderer state is set up before it is read.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<ListView> e)
        {
            base.OnElementChanged(e);
            // On detach NewElement is null, so the lookup and tint are skipped.
            if (e.NewElement != null)
            {
                // Reads the renderer's private "_refresh" field through reflection; First throws
                // if that field name is not found.
                var swipeRefreshLayout = (SwipeRefreshLayout)typeof(ListViewRenderer)
                    .GetFields(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                    .First(x => x.Name == "_refresh")
                    .GetValue(this);
                // The pull-to-refresh spinner takes the consultation contact background colour.
                swipeRefreshLayout.SetColorSchemeColors(Colors.ConsultationContactBackground.ToAndroid());
            }
        }
    }

}
