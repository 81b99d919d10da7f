/*
 * Android renderer for every Xamarin.Forms TableView that replaces the model renderer to resize
 * text in TextCell rows. GetModelRenderer returns the nested renderer. For each row, its GetView
 * lets the base build the view and then walks a fixed path of child layouts to reach the first
 * label. That label is set to the Normal size from FontSizeProvider, in sp.
 */
using System;
using Android.Content;
using Android.Widget;
using View = Android.Views.View;
using ViewGroup = Android.Views.ViewGroup;
using ListView = Android.Widget.ListView;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;
using CALBEREL.SoldeTor.Environment;
using CALBEREL.SoldeTor.Base;
using Android.Util;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.TableView), typeof(CALBEREL.SoldeTor.Android.UI.Controls.TableViewRenderer))]

namespace CALBEREL.SoldeTor.Android.UI.Controls
{
    public class TableViewRenderer : Xamarin.Forms.Platform.Android.TableViewRenderer
    {
        public TableViewRenderer(Context context) : base(context)
        {
        }

        /// <summary>
        /// Called by the base TableViewRenderer to get the adapter that produces row views, so
        /// every row passes through the nested class below.
        /// </summary>
        protected override TableViewModelRenderer GetModelRenderer(ListView listView, TableView view) =>
            new CustomHeaderTableViewModelRenderer(Context, listView, view);

        // Renderer to customize section header
        class CustomHeaderTableViewModelRenderer : TableViewModelRenderer
        {
            public CustomHeaderTableViewModelRenderer(Context context, ListView listView, TableView view) : base(context, listView, view)
            {
            }

            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                var view = base.GetView(position, convertView, parent);

                // Compares the exact runtime type, so subclasses of TextCell and all other cells
                // keep the base view untouched.
                var cellType = GetCellForPosition(position).GetType();
                if (cellType != typeof(TextCell))
                {
                    return view;
                }

                // Any failure on the way is swallowed and the row view is returned unchanged; a
                // view of another shape simply yields null at one of the as-casts.
                try
                {
                    // get 1st child. two Forms controls as children: (1) image and (2) StackLayout
                    var cellLayout = (view as LinearLayout)?.GetChildAt(0) as LinearLayout;

                    // get 2. child -> StackLayout
                    var stackLayout = cellLayout?.GetChildAt(1) as LinearLayout;

                    // set the text size for the lables of the StackLayout
                    (stackLayout?.GetChildAt(0) as TextView)
                        ?.SetTextSize(ComplexUnitType.Sp, FontSizeProvider.Instance.GetFontSize(GarveNixFontSize.Normal));
                }
                catch (Exception)
                {
                }

                return view;
            }
        }
    }
}
