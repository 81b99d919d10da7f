// Stand-in of the company server: the tester's commands (console or POST /admin/command from loopback) that make the server act as the other side.
namespace SoldeTor.StubServer
{
    public static class Admin
    {
        const string Help = @"commands:
  state                                   sessions, softphones, calls and push subscriptions
  ring <user> <number> [name]             incoming call to the user's softphone (missed call if none is open)
  hangup <callGuid|all>                   the far side hangs up
  chat <user> <chatId|number|guid> <text> the other side posts a chat message (a 1:1 chat is made when needed)
  journal <user> <Call|Voicemail|Fax|Sms> <number> [subject]   a new journal entry
  presence <user|contact> <state> [info]  presence change (None, Available, Busy, BeRightBack, DoNotDisturb, Unavailable, ... or a number)
  reminder <user> <subject>               a reminder falls due
  meeting <user> <subject>                a meeting with the user starts
  relogin <user>                          the server asks the app to log in again
  event <user> <Type> [json]              any server event
  quit";

        internal static readonly string[] PresenceStates = { "None", "Available", "Busy", "BeRightBack", "BeRightBackIdle", "DoNotDisturb", "Unavailable", "LoggedOff", "SpeakingExternal", "SpeakingInternal", "RingingExternal", "RingingInternal" };

        public static string Execute(StubServer server, string line)
        {
            var store = server.Store;
            var phone = server.Phone;
            var words = (line ?? "").Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return "";
            }
            string Rest(int from) => string.Join(' ', words.Skip(from));
            // A phone number may be typed with spaces ("+49 30 123"): its parts run up to the first word with letters.
            (string Number, string Tail) NumberAt(int from)
            {
                int end = from;
                while (end < words.Length && words[end].All(ch => char.IsDigit(ch) || "+*#-/()".Contains(ch)))
                {
                    end++;
                }
                return (string.Join(' ', words.Skip(from).Take(end - from)), end < words.Length ? Rest(end) : null);
            }
            User user = words.Length > 1 ? store.UserByName(words[1]) : null;
            try
            {
                switch (words[0].ToLowerInvariant())
                {
                    case "help":
                        return Help;
                    case "state":
                        lock (store.Gate)
                        {
                            return string.Join("\n",
                                store.Sessions.Values.Select(s => $"session {s.ClientId}: {s.User.UserName} subscribed={s.Subscribed} queued={s.Queue.Count} unacked={s.Unacked.Count}")
                                .Concat(phone.Softphones.Keys.Select(k => $"softphone {store.UserByName(k.Item1)?.UserName} device {k.Item2}"))
                                .Concat(phone.Calls.Values.Select(c => $"call {c.Id} {c.User.UserName} {(c.Inbound ? "from" : "to")} {c.Number} state {c.State}{(c.Softphone ? "" : " (desk phone)")}"))
                                .Concat(store.Data.Users.SelectMany(u => u.PushSubscriptions.Select(p => $"push subscription {u.UserName} {p.Key}: {p.Value.ToJsonString()}")))
                                .DefaultIfEmpty("idle"));
                        }
                    case "ring" when user != null && NumberAt(2).Number.Length > 0:
                        return phone.Ring(user, NumberAt(2).Number, NumberAt(2).Tail);
                    case "hangup" when words.Length > 1:
                        if (words[1] == "all")
                        {
                            List<Call> calls;
                            lock (store.Gate)
                            {
                                calls = phone.Calls.Values.ToList();
                            }
                            calls.ForEach(c => phone.RemoteHangup(c.Id.ToString()));
                            return $"{calls.Count} call(s) ended";
                        }
                        return phone.RemoteHangup(words[1]) ? "ended" : "no such call";
                    case "chat" when user != null && words.Length > 3:
                        return Chat(store, phone, user, words[2], Rest(3));
                    case "journal" when user != null && words.Length > 3:
                        {
                            string type = words[2];
                            int state = type.ToLowerInvariant() switch { "call" => 2, "voicemail" => 100, "fax" => 200, "sms" => 180, _ => throw new ArgumentException("type") };
                            var (number, subject) = NumberAt(3);
                            var item = store.AddJournal(user, char.ToUpperInvariant(type[0]) + type[1..].ToLowerInvariant(), number, state, true, subject);
                            return "journal item " + item.Id;
                        }
                    case "presence" when words.Length > 2:
                        {
                            var contact = (Contact)user ?? store.ContactByGuid(words[1]) ?? store.AllContacts.FirstOrDefault(c => c.Name.Replace(" ", "").Equals(words[1], StringComparison.OrdinalIgnoreCase));
                            if (contact == null)
                            {
                                return "no such user or contact";
                            }
                            int state = int.TryParse(words[2], out var n) ? n : Array.FindIndex(PresenceStates, s => s.Equals(words[2], StringComparison.OrdinalIgnoreCase));
                            if (state < 0)
                            {
                                return "unknown state";
                            }
                            phone.SetPresence(contact, state, words.Length > 3 ? Rest(3) : "");
                            return $"presence of {contact.Name} is {state}";
                        }
                    case "reminder" when user != null && words.Length > 2:
                        {
                            var reminder = new Reminder { Id = store.NewId("R"), Subject = Rest(2), Due = DateTime.UtcNow };
                            lock (store.Gate)
                            {
                                user.Reminders.Add(reminder);
                            }
                            store.Raise(user, "ExpiredRemindersChanged", new { ExpiredReminders = new[] { new { reminder.Subject, reminder.Id } } });
                            store.RaiseReminderCount(user);
                            return "reminder " + reminder.Id;
                        }
                    case "meeting" when user != null && words.Length > 2:
                        {
                            var meeting = new Meeting
                            {
                                Id = store.NewId("MT"), Subject = Rest(2), ConferenceDbGuid = Guid.NewGuid().ToString(), Organizer = user.Name, Active = true,
                                Start = DateTime.UtcNow, End = DateTime.UtcNow.AddHours(1), Members = new List<string> { user.Guid }
                            };
                            lock (store.Gate)
                            {
                                store.Data.Meetings.Add(meeting);
                            }
                            var chat = store.AddMeetingChat(meeting);
                            store.Raise(user, "ActiveMeetingsChanged", new { meeting.Subject, MeetingId = meeting.ConferenceDbGuid, Id = chat.Id });
                            store.RaiseMeetingCount(user);
                            return $"meeting {meeting.Id} with chat {chat.Id}";
                        }
                    case "relogin" when user != null:
                        store.Raise(user, "ReloginNeeded", new { });
                        return "sent";
                    case "event" when user != null && words.Length > 2:
                        store.Raise(user, words[2], words.Length > 3 ? Rest(3) : "{}");
                        return "sent";
                    default:
                        return user == null && words.Length > 1 && words[0] != "hangup" ? "unknown user " + words[1] : "?\n" + Help;
                }
            }
            catch (Exception e)
            {
                return "failed: " + e.Message;
            }
        }

        /// <summary>A message from the other side: into the chat with that id, else into the user's 1:1 chat with that contact (made when missing).</summary>
        static string Chat(Store store, Phone phone, User user, string target, string text)
        {
            var chat = WebAppApi.FindChat(store, user, target);
            Contact from;
            if (chat != null)
            {
                lock (store.Gate)
                {
                    from = store.ContactByGuid(chat.Members.FirstOrDefault(g => !g.Equals(user.Guid, StringComparison.OrdinalIgnoreCase)));
                }
            }
            else
            {
                from = store.UserByName(target) ?? store.ContactByGuid(target) ?? store.ContactByNumber(target);
                if (from == null)
                {
                    return "no such chat or contact";
                }
                lock (store.Gate)
                {
                    chat = store.ChatsOf(user).FirstOrDefault(c => !c.IsMUC && c.Members.Contains(from.Guid, StringComparer.OrdinalIgnoreCase));
                    if (chat == null)
                    {
                        chat = new Chat { Id = store.NewId("C"), Subject = from.Name, Members = new List<string> { user.Guid, from.Guid } };
                        store.Data.Chats.Add(chat);
                    }
                }
            }
            var message = new ChatMessage { Id = store.NewId("M"), From = from?.Guid, Text = text, New = true, Unread = true };
            lock (store.Gate)
            {
                chat.Messages.Add(message);
            }
            phone.ChatMessagePosted(chat, message, from as User);
            return $"message {message.Id} in chat {chat.Id}";
        }
    }
}
