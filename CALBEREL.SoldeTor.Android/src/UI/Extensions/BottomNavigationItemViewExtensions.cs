/*
 * Extension methods that set the label text size of a material BottomNavigationItemView. The
 * NamedSize overload converts through Device.GetNamedSize for a Label, and the GarveNixFontSize
 * overload converts through FontSizeProvider. Both then call the float overload, which applies the
 * size in dp to the large and small labels found under each child. Each overload returns at once
 * on a null view and logs any exception instead of throwing.
 */
using System;
using Android.Util;
using Android.Widget;
using Google.Android.Material.BottomNavigation;
using Xamarin.Forms;

namespace CALBEREL.SoldeTor.Android.UI.Extensions
{
    public static class BottomNavigationItemViewExtensions
    {
        public static void SetTextSize(this BottomNavigationItemView bottomNavigationItemView, NamedSize namedSize)
        {
            try
            {
                if (bottomNavigationItemView == null)
                {
                    return;
                }

                // Uses the size Forms would give a Label of that NamedSize, cast to float for the
                // overload below.
                float fontSize = (float)Device.GetNamedSize(namedSize, typeof(Label));
                bottomNavigationItemView.SetTextSize(fontSize);
            }
            catch (Exception ex)
            {
                Logging.LogUncategorized.Instance.Write(() => $"BottomNavigationItemViewExtensions.SetTextSize {namedSize}  failed", ex);
            }
        }

        public static void SetTextSize(this BottomNavigationItemView bottomNavigationItemView, Base.GarveNixFontSize fontSize)
        {
            try
            {
                if (bottomNavigationItemView == null)
                {
                    return;
                }

                // The provider's value is passed as it is, and the float overload then treats it
                // as dp.
                float floatSize = Environment.FontSizeProvider.Instance.GetFontSize(fontSize);
                bottomNavigationItemView.SetTextSize(floatSize);
            }
            catch (Exception ex)
            {
                Logging.LogUncategorized.Instance.Write(() => $"BottomNavigationItemViewExtensions.SetTextSize {fontSize} failed", ex);
            }
        }

        public static void SetTextSize(this BottomNavigationItemView bottomNavigationItemView, float fontSize)
        {
            try
            {
                if (bottomNavigationItemView == null)
                {
                    return;
                }

                // Searches each direct child and its descendants, so labels nested at any depth
                // below a child are found.
                for (int index = 0; index < bottomNavigationItemView.ChildCount; index++)
                {
                    TextView largeTextView = bottomNavigationItemView.GetChildAt(index)?.FindViewById<TextView>(Resource.Id.largeLabel);
                    if (largeTextView != null)
                    {
                        // Dip units make the size ignore the user's font scale, unlike the sp used
                        // by the cell renderers.
                        largeTextView.SetTextSize(ComplexUnitType.Dip, fontSize);
                    }

                    // Both the selected (large) and unselected (small) labels get the same size,
                    // so the label does not change size when an item is selected.
                    TextView smallTextView = bottomNavigationItemView.GetChildAt(index)?.FindViewById<TextView>(Resource.Id.smallLabel);
                    if (smallTextView != null)
                    {
                        smallTextView.SetTextSize(ComplexUnitType.Dip, fontSize);
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.LogUncategorized.Instance.Write(() => $"BottomNavigationItemViewExtensions.SetTextSize {fontSize} failed", ex);
            }
        }
    }
}
