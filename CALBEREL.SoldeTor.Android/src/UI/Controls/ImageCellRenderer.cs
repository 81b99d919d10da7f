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
        protected override View GetCellCore(Cell item, View convertView, ViewGroup parent, AndroidContext context)
        {
            if (base.GetCellCore(item, convertView, parent, context) is Xamarin.Forms.Platform.Android.BaseCellView view)
            {
                LinearLayout relativeLayout = null;

                // setup your cell's view, note that this method will be called each page load. Creating new views will have a performance penalty.
                if (view.ChildCount > 1 && view.GetChildAt(1) is LinearLayout)
                {
                    relativeLayout = (LinearLayout)view.GetChildAt(1);

                    TextView textView = null;
                    if (relativeLayout.ChildCount > 0 && relativeLayout.GetChildAt(0) is TextView)
                    {
                        textView = (TextView)relativeLayout.GetChildAt(0);
                        textView.TextSize = FontSizeProvider.Instance.GetFontSize(GarveNixFontSize.VeryLarge);
                    }

                    TextView textView1 = null;
                    if (textView != null && relativeLayout.ChildCount > 1 && relativeLayout.GetChildAt(1) is TextView)
                    {
                        textView1 = (TextView)relativeLayout.GetChildAt(1);
                        textView1.TextSize = FontSizeProvider.Instance.GetFontSize(GarveNixFontSize.VeryLarge);
                    }
                }

                return view;
            }

            return null;
        }
    }
}
