/*
 * Extension method that controls label visibility and per-item shifting on a material
 * BottomNavigationView. It expects the first child to be the BottomNavigationMenuView and does
 * nothing if it is not. It sets the visibility mode, then each item's shifting flag, and then
 * calls UpdateMenuView so the changes take effect. Any exception is logged rather than thrown.
 */
using System;
using Google.Android.Material.BottomNavigation;

namespace CALBEREL.SoldeTor.Android.UI.Extensions
{
    public static class BottomNavigationViewExtension
    {
        private const int LABEL_VISIBILITY_AUTO = -1;
        private const int LABEL_VISIBILITY_LABELED = 1;

        public static void SetShiftingMode(this BottomNavigationView bottomNavigationView, bool enableShiftMode, bool enableItemShiftMode)
        {
            try
            {
                if (bottomNavigationView?.GetChildAt(0) is BottomNavigationMenuView menuView)
                {
                    // Shift mode uses the auto label visibility; otherwise every item shows its
                    // label all the time.
                    menuView.LabelVisibilityMode = enableShiftMode ? LABEL_VISIBILITY_AUTO : LABEL_VISIBILITY_LABELED;

                    // Children that are not BottomNavigationItemView are skipped.
                    for (int i = 0; i < menuView.ChildCount; i++)
                    {
                        if (menuView.GetChildAt(i) is BottomNavigationItemView itemView)
                        {
                            itemView.SetShifting(enableItemShiftMode);
                        }
                    }

                    // Called after the mode and flags are set so that the menu is rebuilt with
                    // them.
                    menuView.UpdateMenuView();
                }
            }
            catch (Exception ex)
            {
                Logging.LogUncategorized.Instance.Write(() => "BottomNavigationViewExtension.SetShiftingMode failed", ex);
            }
        }
    }
}
