/*
 * Android cell renderer for every ImageCell that enlarges the cell's text after the base renderer
 * has built or recycled the native view. It expects the base view's second child to be a
 * LinearLayout of TextViews. It sets the first TextView, and the second one if present, to the
 * VeryLarge size from FontSizeProvider. Any view of a different shape is returned unchanged, so
 * the method never fails on an unexpected layout.
 */
using Android.Views;
using Android.Widget;
using CALBEREL.SoldeTor.Base;
using CALBEREL.SoldeTor.Environment;
using Xamarin.Forms;
using AndroidContext = Android.Content.Context;
using View = Android.Views.View;

[assembly: Xamarin.Forms.ExportCell(typeof(Xamarin.Forms.ImageCell), typeof(CALBEREL.SoldeTor.Android.UI.Controls.ImageCellRenderer))]

namespace CALBEREL.SoldeTor.Android.UI.Controls
{
    public class ImageCellRenderer : Xamarin.Forms.Platform.Android.ImageCellRenderer
    {
        /// <summary>
        /// Returns null when the base result is not a BaseCellView; otherwise it always returns
        /// that same view, adjusted or not.
        /// </summary>
        protected override View GetCellCore(Cell item, View convertView, ViewGroup parent, AndroidContext context)
        {
            if (base.GetCellCore(item, convertView, parent, context) is Xamarin.Forms.Platform.Android.BaseCellView view)
            {
                // Every child is reached by index and type-checked before it is cast, so an
                // unexpected layout only skips the resizing.
                LinearLayout textLayout = null;

                // setup your cell's view, note that this method will be called each page load. Creating new views will have a performance penalty.
                if (view.ChildCount > 1 && view.GetChildAt(1) is LinearLayout)
                {
                    textLayout = (LinearLayout)view.GetChildAt(1);

                    TextView textView = null;
                    if (textLayout.ChildCount > 0 && textLayout.GetChildAt(0) is TextView)
                    {
                        textView = (TextView)textLayout.GetChildAt(0);
                        // TextView.TextSize is taken in scaled pixels (sp), so the provider's
                        // value is treated as sp here.
                        textView.TextSize = FontSizeProvider.Instance.GetFontSize(GarveNixFontSize.VeryLarge);
                    }

                    TextView detailTextView = null;
                    // The detail line is resized only when the main text line was found first;
                    // both lines end up the same VeryLarge size.
                    if (textView != null && textLayout.ChildCount > 1 && textLayout.GetChildAt(1) is TextView)
                    {
                        detailTextView = (TextView)textLayout.GetChildAt(1);
                        detailTextView.TextSize = FontSizeProvider.Instance.GetFontSize(GarveNixFontSize.VeryLarge);
                    }
                }

                return view;
            }

            return null;
        }
    }
}
