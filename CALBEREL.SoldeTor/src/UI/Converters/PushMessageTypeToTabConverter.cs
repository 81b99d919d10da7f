/*
 * Maps a push notification message type to the navigation tab that should open for it, as a static
 * helper rather than a binding converter.
 */
using CALBEREL.Atlas.PushNotifications.Client;
using CALBEREL.SoldeTor.UI.Navigation;

namespace CALBEREL.SoldeTor.UI.Converters
{
    public class PushMessageTypeToTabConverter
    {
        public static Tabs ToTab(PNMessageTypes messageType)
        {
            switch (messageType)
            {
                // The activity, email and text message types all open the journal items tab.
                case PNMessageTypes.Activity:
                case PNMessageTypes.EmailReceived:
                case PNMessageTypes.TextMessageReceived:
                    return Tabs.JournalItems;
                case PNMessageTypes.NewChatReceived:
                    return Tabs.Chats;
                case PNMessageTypes.MeetingReminder:
                    return Tabs.Meetings;
                case PNMessageTypes.Reminder:
                    return Tabs.Reminders;
            }
            // Types with no tab, including any added later, map to Unknown.
            return Tabs.Unknown;
        }
    }
}
