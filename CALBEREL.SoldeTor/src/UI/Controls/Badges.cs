using System;
using System.Linq;
using CALBEREL.SoldeTor.Base;
using CALBEREL.SoldeTor.UI.Navigation;
using CALBEREL.SoldeTor.UI.Views;
using Xamarin.Forms;

namespace CALBEREL.SoldeTor.UI.Controls
{
    /// <summary>Class used to provide the Badges functionalities in the GarveNix application</summary>
    public class Badges : IBadges
    {
        /// <summary>The one and only instance for <see cref="Badges"/> </summary>
        private static readonly IBadges instance;

        /// <summary>Initiates the static members of the Badges class</summary>
        static Badges()
        {
            // This is the single instance, because the constructor is private.
            instance = new Badges();
        }

        /// <summary>Intiates a new instance of the <see cref="Badges"/> class <see cref="object"/></summary>
        private Badges()
        {
            // IsBadgeVisible and HasVisibleBadges return false until a platform assigns this hook.
            IsBadgeVisiblePlatform = null;
        }

        /// <summary>Gets the instance for the <see cref="Badges"/> class</summary>
        public static IBadges Instance
        {
            get
            {
                return instance;
            }
        }

        /// <summary>Gets or sets the badge visibility</summary>
        public Func<int, bool> IsBadgeVisiblePlatform { get; set; }

        /// <summary>
        /// Gets or sets how many active meetings there are.
        /// The active Meetings badge and the Appointments Tab is highlighted.
        /// </summary>
        private int ActiveMeetingsCount { get; set; }

        /// <summary>
        /// Gets or sets how many expired Reminders there are.
        /// The expired Reminders badge and the Appointments Tab is highlighted.
        /// </summary>
        private int ExpiredRemindersCount { get; set; }

        /// <summary>
        /// Gets the <see cref="ViewMain" /> tab index.
        /// </summary>
        /// <param name="viewMain">The ViewMain.</param>
        /// <param name="tab">The tabs.</param>
        /// <returns>An integer representing the tab index.</returns>
        private int GetViewMainTabIndex(ViewMain viewMain, Tabs tab)
        {
            // The position is found by matching Model.Id, because the order of the tabs can
            // change. Cast throws if any tab is not a ViewMainTabPage.
            var indexes = viewMain.Tabs.Cast<ViewMainTabPage>()
                .Select((c, i) => new
                {
                    Child = c,
                    Index = i
                }).Where(i => i.Child.Model.Id == tab)
                .Select(i => i.Index)
                .ToList();

            // int.MinValue marks a tab that is absent from the current view, and every caller
            // checks for it.
            return indexes.Any() ? indexes.First() : int.MinValue;
        }

        /// <summary>Gets if an badge is visible given a tabpage</summary>
        /// <param name="tab">The tab</param>
        /// <returns>boolean verification</returns>
        public bool IsBadgeVisible(Tabs tab)
        {
            var vm = NavigationManager.Instance.CurrentViewMain as ViewMain;

            // check if can display Badge in the View
            if (vm is not null && IsBadgeVisiblePlatform is not null)
            {
                // get index - noting the sequence of Tabpages might be changed
                var index = this.GetViewMainTabIndex(vm, tab);
                if (index != int.MinValue)
                {
                    // is it visible?
                    return this.IsBadgeVisiblePlatform(index);
                }
            }

            return false;
        }

        /// <summary>Check if some badge is visible</summary>
        /// <returns>bool verification</returns>
        public bool HasVisibleBadges()
        {
            var vm = NavigationManager.Instance.CurrentViewMain as ViewMain;
            if (vm is not null && IsBadgeVisiblePlatform is not null)
            {
                // Every Tabs value is tried, and values with no tab in the view are skipped.
                var values = Enum.GetValues(typeof(Tabs)).Cast<Tabs>();
                foreach (var tab in values)
                {
                    var index = GetViewMainTabIndex(vm, tab);
                    if (index != int.MinValue && this.IsBadgeVisiblePlatform(index))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>Resets the application icon</summary>
        public void ResetApplicationIconBadge()
        {
            // Subscribers must listen for this exact message name with the IBadges sender type.
            MessagingCenter.Send<IBadges>(this, "ResetApplicationIconBadge");
        }

        /// <summary>Sets the application icon badge</summary>
        /// <param name="value">The value to include an a badge</param>
        public void SetApplicationIconBadge(int value)
        {
            MessagingCenter.Send<IBadges, int>(this, Messages.MESSAGE_SETAPPLICATIONICONBADGE, value);
        }

        /// <summary>Sets the badge</summary>
        /// <param name="tab">The tab to highlight</param>
        /// <param name="value">The value for the badge</param>
        /// <param name="notificationType">The notification type</param>
        /// <returns>Bool verification</returns>
        private bool SetBadge(Tabs tab, int value, BadgeNotificationTypes notificationType)
        {
            var viewMain = NavigationManager.Instance.CurrentViewMain as ViewMain;

            if (viewMain is null)
            {
                return false;
            }

            var index = this.GetViewMainTabIndex(viewMain, tab);
            if (index == int.MinValue)
            {
                return false;
            }

            // set Badge to invisible if <= 0
            if (value < 0 && !value.Equals(int.MinValue))
            {
                value = 0;
            }

            // Subscribers only receive this if they register with the same sender type, message
            // and (int, int, BadgeNotificationTypes) tuple type.
            MessagingCenter.Send<IBadges, (int, int, BadgeNotificationTypes)>(this, Messages.MESSAGE_SETBADGE, (index, value, notificationType));
            return true;
        }

        /// <summary>
        /// Set the value of the badging given a tab to act and the badge notification type
        /// </summary>
        /// <param name="tab">The tab to highlight</param>
        /// <param name="value">The value for a badge</param>
        /// <param name="notificationType">The notification type</param>
        /// <param name="badgeSet">The set</param>
        public void SetBadge(Tabs tab, int value, BadgeNotificationTypes notificationType = BadgeNotificationTypes.None, Action badgeSet = null)
        {
            // The view and its tabs are read on the main thread. badgeSet runs only when the view
            // and the tab were found and the message was sent.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (SetBadge(tab, value, notificationType) && badgeSet is not null)
                {
                    badgeSet();
                }
            });
        }

        /// <summary>
        /// Sets the value for the appointments tab badging
        /// </summary>
        /// <param name="tab">The tab to highlight</param>
        /// <param name="value">The value for the badging</param>
        /// <param name="notificationType">The notification type</param>
        public void SetAppointmentsTabBadge(Tabs tab, int value, BadgeNotificationTypes notificationType = BadgeNotificationTypes.None)
        {
            // The stored counts are only changed on the main thread, so the sum below sees one
            // update at a time.
            Device.BeginInvokeOnMainThread(() =>
            {
                this.SetAppointmentsTabBadgeInternal(tab, value, notificationType);
            });
        }

        /// <summary>
        /// Sets the value for the appointments tab badging.
        /// It also set the <see cref="ExpiredRemindersCount"/> AND <see cref="ActiveMeetingsCount"/>.
        /// </summary>
        /// <param name="tab">The tab to highlight</param>
        /// <param name="value">The value for the badging</param>
        /// <param name="notificationType">The notification type</param>
        private void SetAppointmentsTabBadgeInternal(Tabs tab, int value, BadgeNotificationTypes notificationType = BadgeNotificationTypes.None)
        {
            // Only Meetings and Reminders update the stored counts. Other tabs are still forwarded
            // to the page but do not change the total.
            switch (tab)
            {
                case Tabs.Meetings:
                    // The counts are stored even when no main view exists, so a later call still
                    // adds up the right total.
                    this.ActiveMeetingsCount = value;
                    break;
                case Tabs.Reminders:
                    this.ExpiredRemindersCount = value;
                    break;
            }

            var viewMain = NavigationManager.Instance.CurrentViewMain as ViewMain;
            if (viewMain is not null)
            {
                var viewMainTab = viewMain.Tabs.Cast<ViewMainTabPage>().
                                    FirstOrDefault(t => t.Model.Id == Tabs.Appointments);

                viewMainTab?.SetBadge(tab, value);
            }

            // The Appointments badge shows the sum, so 2 active meetings and 3 expired reminders
            // give 5.
            var numericValue = this.ExpiredRemindersCount + this.ActiveMeetingsCount;
            this.SetBadge(Tabs.Appointments, numericValue, notificationType);
        }
    }
}
