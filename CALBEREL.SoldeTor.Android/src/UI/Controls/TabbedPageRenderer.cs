/*
 * Renders Xamarin.Forms tab pages with a bottom navigation bar, where each item carries a numeric
 * badge. When an element is attached, it sets one count to zero per child page, finds the bottom
 * bar in the view tree and adds a badge view to each item. It also publishes a visibility check to
 * Badges and subscribes to set-badge messages. Counts live in the badges dictionary keyed by tab
 * index, and UpdateBadge copies a count into its view. Detaching or disposing clears the check and
 * the subscription.
 */
using System;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using CALBEREL.SoldeTor.Android.UI.Extensions;
using CALBEREL.SoldeTor.Logging;
using CALBEREL.SoldeTor.UI.Controls;
using CALBEREL.SoldeTor.UI.Resources;
using System.Collections.Generic;
using Google.Android.Material.BottomNavigation;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Platform.Android.AppCompat;
using Base = CALBEREL.SoldeTor.Base;
using Color = Android.Graphics.Color;
using View = Android.Views.View;
using CALBEREL.SoldeTor.LocalNotifications;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.TabbedPage), typeof(CALBEREL.SoldeTor.Android.UI.Controls.TabbedPageRenderer))]

namespace CALBEREL.SoldeTor.Android.UI.Controls
{
    public class TabbedPageRenderer : Xamarin.Forms.Platform.Android.AppCompat.TabbedPageRenderer
    {
        /// <summary>
        /// Maps tab index to badge count. It is filled before the views exist, so UpdateBadge and
        /// the visibility check find an entry for each child page.
        /// </summary>
        private Dictionary<int, int> badges;
        private BottomNavigationMenuView bottomNavigationMenuView;

        public TabbedPageRenderer(Context context) : base(context)
        {
            this.badges = new Dictionary<int, int>();
        }

        /// <summary>
        /// Each step has its own try, so a failure in the first still lets the message subscription
        /// be removed.
        /// </summary>
        private void Cleanup()
        {
            try
            {
                Badges.Instance.IsBadgeVisiblePlatform = null;
            }
            catch
            {
                // Continue
            }

            try
            {
                MessagingCenter.Unsubscribe<IBadges, (int Index, int Badges, BadgeNotificationTypes NotificationType)>(this, Base.Messages.MESSAGE_SETBADGE);
            }
            catch
            {
                // Continue
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.Cleanup();
            }
            base.Dispose(disposing);
        }

        private void InitTabs()
        {
            // Runs once the menu view is known. Each item gets the very small label size and an
            // inflated badge whose background is the shape drawable tinted with the badge colour,
            // and then shows its current count.
            for (int index = 0; index < bottomNavigationMenuView.ChildCount; index++)
            {
                if (bottomNavigationMenuView.GetChildAt(index) is BottomNavigationItemView view)
                {
                    view.SetTextSize(Base.GarveNixFontSize.VerySmall);

                    // init badge
                    View badge = LayoutInflater.From(Context)?.Inflate(Resource.Layout.view_tab_badge, null);
                    GradientDrawable shape = (GradientDrawable)ContextCompat.GetDrawable(Context, Resource.Drawable.shape);
                    shape.SetColor(Colors.BadgeBackground.ToAndroid().ToArgb());
                    var badgeTextView = badge.FindViewById<TextView>(Resource.Id.badgeTextView);
                    badgeTextView.SetBackground(shape);
                    badgeTextView.SetTextColor(Colors.BadgeForeground.ToAndroid());
                    view.AddView(badge);
                    // All counts are zero at this point, so every badge starts invisible.
                    UpdateBadge(index);
                }
            }
        }

        /// <summary>
        /// Searches the tree depth first. On a bottom navigation view whose first child is the menu
        /// view, it turns shifting mode off, keeps the menu view and initialises its tabs;
        /// otherwise it descends into nested groups.
        /// </summary>
        private void InitTabs(ViewGroup viewGroup)
        {
            if (viewGroup == null)
            {
                return;
            }

            int childCount = viewGroup.ChildCount;

            for (int index = 0; index < childCount; index++)
            {
                View view = viewGroup.GetChildAt(index);

                if (view is BottomNavigationView bottomNavigationView
                    && bottomNavigationView.GetChildAt(0) is BottomNavigationMenuView view2)
                {
                    bottomNavigationView.SetShiftingMode(false, false);

                    bottomNavigationMenuView = view2;

                    this.InitTabs();
                }
                else if (view is ViewGroup)
                {
                    this.InitTabs((ViewGroup)view);
                }
            }
        }

        private void NotifyUser(int valueOld, int valueNew, BadgeNotificationTypes notificationType)
        {
            // Only a rising count alerts. Sound and vibration are separate flags, and both may be
            // set.
            if (valueNew <= valueOld)
            {
                return;
            }

            if ((notificationType & BadgeNotificationTypes.Sound) == BadgeNotificationTypes.Sound)
            {
                LocalNotifications.LocalNotifications.Instance.PlayDefaultSound();
            }

            if ((notificationType & BadgeNotificationTypes.Vibrate) == BadgeNotificationTypes.Vibrate)
            {
                LocalNotifications.LocalNotifications.Instance.Vibrate();
            }
        }

        protected override void OnElementChanged(ElementChangedEventArgs<TabbedPage> e)
        {
            base.OnElementChanged(e);

            if (e.OldElement != null)
            {
                this.Cleanup();
            }

            if (e.NewElement != null)
            {
                int childCount = e.NewElement.Children.Count;

                this.badges.Clear();

                for (int index = 0; index < childCount; index++)
                {
                    this.badges.Add(index, 0);
                }

                // The search starts from the root view, so the bar is found however deeply it is
                // nested.
                this.InitTabs((ViewGroup)RootView);

                Badges.Instance.IsBadgeVisiblePlatform = (index) =>
                {
                    // A badge counts as visible when the index is within the known tabs and its
                    // count is above zero.
                    return this.badges.Count > index && this.badges[index] > 0;
                };

                MessagingCenter.Subscribe<IBadges, (int Index, int Badges, BadgeNotificationTypes NotificationType)>(this, Base.Messages.MESSAGE_SETBADGE, (badge, tuple) =>
                {
                    // The work is posted to the main thread, where the badge views are changed.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            // A message for a tab index beyond the known tabs is ignored.
                            if (this.badges.Count <= tuple.Index)
                            {
                                return;
                            }

                            int valueNew = 0;
                            // Int32.MaxValue means add one, Int32.MinValue means take one away,
                            // and any other value is the new count. For example, count 3 with
                            // MaxValue becomes 4 and alerts. Count 0 with MinValue becomes -1,
                            // which is clamped to 0 below.
                            if (tuple.Badges.Equals(Int32.MaxValue))
                            {
                                valueNew = this.badges[tuple.Index] + 1;
                            }
                            else if (tuple.Badges.Equals(Int32.MinValue))
                            {
                                valueNew = this.badges[tuple.Index] - 1;
                            }
                            else
                            {
                                valueNew = tuple.Badges;
                            }

                            if (valueNew < 0)
                            {
                                valueNew = 0;
                            }

                            // The new value is compared with the old count before the old one is
                            // overwritten, so only an increase triggers sound or vibration.
                            NotifyUser(this.badges[tuple.Index], valueNew, tuple.NotificationType);

                            this.badges[tuple.Index] = valueNew;
                            this.UpdateBadge(tuple.Index);
                        }
                        catch
                        {
                            // Continue
                        }
                    });
                }, null);
            }
        }

        private void UpdateBadge(int index)
        {
            // Returns early while the menu view has not been found or has fewer items than the
            // index.
            if (bottomNavigationMenuView == null
                || bottomNavigationMenuView.ChildCount <= index)
            {
                return;
            }

            TextView badge = bottomNavigationMenuView.GetChildAt(index)?.FindViewById<TextView>(Resource.Id.badgeTextView);
            if (badge == null)
            {
                return;
            }

            badge.SetText(badges[index].ToString(), TextView.BufferType.Normal);
            // A zero count hides the badge as Invisible, so the badge keeps its space in the
            // layout.
            badge.Visibility = badges[index].Equals(0) ? ViewStates.Invisible : ViewStates.Visible;
        }
    }
}
