/*
 * Badge contracts for tabs and the app icon, with flags saying whether setting a badge also sounds
 * or vibrates.
 */
using System;
using CALBEREL.SoldeTor.UI.Navigation;

namespace CALBEREL.SoldeTor.UI.Controls
{
    /// <summary>
    /// With [Flags], DefaultSound | Vibrate combines to 3, meaning both. None is 0, and Sound is
    /// only another name for 1.
    /// </summary>
    [Flags]
    public enum BadgeNotificationTypes
    {
        None = 0,
        DefaultSound = 1,
        Vibrate = 2,

        // Older name of the same value.
        Sound = DefaultSound
    }

    public interface IBadges
    {
        Func<int, bool> IsBadgeVisiblePlatform { get; set; }

        bool IsBadgeVisible(Tabs tab);
        bool HasVisibleBadges();
        void ResetApplicationIconBadge();
        void SetApplicationIconBadge(int value);
        void SetBadge(Tabs tab, int value, BadgeNotificationTypes notificationType = BadgeNotificationTypes.None, System.Action badgeSet = null);
        void SetAppointmentsTabBadge(Tabs tab, int value, BadgeNotificationTypes notificationType = BadgeNotificationTypes.None);
    }
}
