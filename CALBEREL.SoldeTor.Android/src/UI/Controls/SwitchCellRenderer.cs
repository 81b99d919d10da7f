/*
 * Android cell renderer for every SwitchCell that restyles the label once the base renderer has
 * produced the SwitchCellView. It looks for a LinearLayout as the second child and a TextView as
 * that layout's first child. It sets that TextView's colour from Colors.Text and its size from
 * FontSizeProvider's VeryLarge value. Any other layout is returned as it is.
 */
using Android.Views;
using Android.Widget;
using CALBEREL.SoldeTor.Base;
using CALBEREL.SoldeTor.Environment;
using CALBEREL.SoldeTor.UI.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AndroidContext = Android.Content.Context;
using View = Android.Views.View;

[assembly: Xamarin.Forms.ExportCell(typeof(Xamarin.Forms.SwitchCell), typeof(CALBEREL.SoldeTor.Android.UI.Controls.SwitchCellRenderer))]

namespace CALBEREL.SoldeTor.Android.UI.Controls
{
    public class SwitchCellRenderer : Xamarin.Forms.Platform.Android.SwitchCellRenderer
    {
        protected override View GetCellCore(Cell item, View convertView, ViewGroup parent, AndroidContext context)
        {
            // The result is null whenever the base view is not a SwitchCellView.
            if (base.GetCellCore(item, convertView, parent, context) is Xamarin.Forms.Platform.Android.SwitchCellView view)
            {
                LinearLayout textLayout = null;

                if (view.ChildCount > 1 && view.GetChildAt(1) is LinearLayout)
                {
                    textLayout = (LinearLayout)view.GetChildAt(1);

                    if (textLayout.ChildCount > 0 && textLayout.GetChildAt(0) is TextView textView)
                    {
                        textView.SetTextColor(Colors.Text.ToAndroid());
                        // The size is applied through the TextSize property, so it is read in sp.
                        textView.TextSize = FontSizeProvider.Instance.GetFontSize(GarveNixFontSize.VeryLarge);
                    }
                }

                return view;
            }

            return null;
        }
    }
}
