// Stand-in of the company server: its data (users, contacts, journal, chats, meetings, reminders, devices) and runtime state (sessions, tokens, event queues).
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Xml.Linq;

namespace SoldeTor.StubServer
{
    #region Data file model

    public class ServerData
    {
        public string ServiceVersion { get; set; } = "9.1.0";
        public List<int> Features { get; set; } = new();
        public List<int> Licenses { get; set; } = new();
        public bool ImAttachmentsAllow { get; set; } = true;
        /// <summary>In MB, as the app reads it.</summary>
        public int ImAttachmentsMaxSize { get; set; } = 10;
        public bool CommandConversationMeetingNewIsVisible { get; set; } = true;
        public List<string> Patterns { get; set; } = new();
        public List<JsonObject> VDirAdapters { get; set; } = new();
        public List<JsonObject> StunTurnServers { get; set; } = new();
        public JsonObject CollaborationSection { get; set; } = new();
        public List<string> BusyNumbers { get; set; } = new();
        public int AnswerDelayMs { get; set; } = 1000;
        public int WaitForEventsSeconds { get; set; } = 25;
        public int TokenLifetimeMinutes { get; set; } = 120;
        public List<User> Users { get; set; } = new();
        public List<Contact> Contacts { get; set; } = new();
        public List<Chat> Chats { get; set; } = new();
        public List<Meeting> Meetings { get; set; } = new();
        public Dictionary<string, Attachment> Attachments { get; set; } = new();
    }

    public class Presence
    {
        public int State { get; set; } = 1;
        public string Info { get; set; } = "";
        public string Period { get; set; } = "";
        public string Notice { get; set; } = "";
    }

    public class Contact
    {
        public string Guid { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string DisplayName { get; set; }
        public string Company { get; set; }
        public string Department { get; set; }
        public string City { get; set; }
        public string CompanyNumber { get; set; }
        public string MobileNumber { get; set; }
        public string PrivateNumber { get; set; }
        public string OtherNumber { get; set; }
        public string OtherNumber2 { get; set; }
        public string Email { get; set; }
        /// <summary>Base64 of the picture bytes (PNG or JPEG), or null.</summary>
        public string Photo { get; set; }
        public Presence Presence { get; set; } = new();

        public IEnumerable<string> Numbers => new[] { CompanyNumber, MobileNumber, PrivateNumber, OtherNumber, OtherNumber2 }.Where(n => !string.IsNullOrEmpty(n));
        public string Name => !string.IsNullOrEmpty(DisplayName) ? DisplayName : $"{FirstName} {LastName}".Trim();
    }

    public class User : Contact
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Language { get; set; } = "de-DE";
        public bool ParallelRinging { get; set; }
        public string ActiveDevice { get; set; }
        /// <summary>The user's own licences (ModelFeatures values) where they differ from the server's, else null.</summary>
        public List<int> Licenses { get; set; }
        public List<Device> Devices { get; set; } = new();
        public List<JournalItem> Journal { get; set; } = new();
        public List<Reminder> Reminders { get; set; } = new();
        public Dictionary<string, JsonNode> PushSubscriptions { get; set; } = new();
    }

    public class Device
    {
        public string VirtualLineId { get; set; }
        public int Type { get; set; }
        /// <summary>TelephonyDeviceType: 1 Cti, 2 Softphone, 3 SoftphoneMobile, 4 Office, 5 Mobile, 6 Homeoffice.</summary>
        public int DeviceType { get; set; }
        public string DisplayName { get; set; }
        public string DisplayNumber { get; set; }
        public bool FollowMe { get; set; }
        public List<Forwarding> Forwardings { get; set; } = new();
    }

    public class Forwarding
    {
        /// <summary>CallForwardingType: 0 Off, 1 DoNotDisturb, 2 AllCalls, 3 InternalCalls, 4 ExternalCalls.</summary>
        public int Type { get; set; }
        public string CallNumber { get; set; }
        public int CallNumberType { get; set; }
        public bool IsActive { get; set; }
        public string SpecialDisplayName { get; set; }
    }

    public class JournalItem
    {
        public string Id { get; set; }
        /// <summary>ConversationTypes name: Call, Chat, Fax, Voicemail, Sms.</summary>
        public string Type { get; set; } = "Call";
        public string Subject { get; set; }
        public string Number { get; set; }
        public int State { get; set; }
        public bool New { get; set; }
        public bool Unread { get; set; }
        public DateTime Time { get; set; } = DateTime.UtcNow;
        /// <summary>A fax's pages, each the Base64 of its image bytes.</summary>
        public List<string> Pages { get; set; } = new();
    }

    public class Chat
    {
        public string Id { get; set; }
        public string SessionId { get; set; }
        public string Subject { get; set; }
        public bool IsMUC { get; set; }
        public bool IsMeeting { get; set; }
        public string ConferenceDbGuid { get; set; }
        public List<string> Members { get; set; } = new();
        public List<string> Moderators { get; set; } = new();
        public List<ChatMessage> Messages { get; set; } = new();
        public bool Locked { get; set; }
    }

    public class ChatMessage
    {
        public string Id { get; set; }
        /// <summary>Guid of the sending contact or user.</summary>
        public string From { get; set; }
        public string Text { get; set; }
        public string AttachmentId { get; set; }
        public bool IsSystemMessage { get; set; }
        public bool New { get; set; }
        public bool Unread { get; set; }
        public DateTime Time { get; set; } = DateTime.UtcNow;
    }

    public class Meeting
    {
        public string Id { get; set; }
        public string Subject { get; set; }
        public string ConferenceDbGuid { get; set; }
        public string Organizer { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public bool Active { get; set; }
        public string ChatId { get; set; }
        public List<string> Members { get; set; } = new();
        /// <summary>MeetingInfoDialInNumber objects: DialInNumber, Language.</summary>
        public List<JsonObject> DialInNumbers { get; set; } = new();
    }

    public class Reminder
    {
        public string Id { get; set; }
        public string Subject { get; set; }
        public DateTime Due { get; set; }
        public bool Done { get; set; }
        public string ContactGuid { get; set; }
        public JsonNode Contact { get; set; }
    }

    public class Attachment
    {
        public string MimeType { get; set; }
        public string Data { get; set; }
    }

    #endregion

    #region Runtime state

    /// <summary>A web-app session, keyed by the client identificator cookie; it also owns the event queue.</summary>
    public class Session
    {
        public string ClientId;
        public User User;
        /// <summary>The chat whose page the client loaded last and has not closed (ChatClose).</summary>
        public string OpenChat;
        public bool Subscribed;
        public bool Paused;
        public readonly List<(long Id, string Type, string Data)> Queue = new();
        public readonly List<(long Id, string Type, string Data)> Unacked = new();
        public int WaitGeneration;
        public TaskCompletionSource Waiter;
    }

    public class Token
    {
        public string Value;
        public string Refresh;
        public User User;
        public Guid Device;
        public DateTime Expires;
        public DateTime RefreshExpires;
    }

    #endregion

    /// <summary>The server's state. One lock (<see cref="Gate"/>) guards all of it.</summary>
    public class Store
    {
        public static readonly JsonSerializerOptions Pascal = new() { PropertyNamingPolicy = null, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        public static readonly JsonSerializerOptions FileOptions = new() { PropertyNameCaseInsensitive = true, PropertyNamingPolicy = JsonNamingPolicy.CamelCase, WriteIndented = true };

        public readonly object Gate = new();
        public readonly ServerData Data;
        public readonly Dictionary<string, Session> Sessions = new();
        public readonly Dictionary<string, Token> Tokens = new();
        public readonly Dictionary<ulong, (User Subscriber, string Observed)> PresenceSubscriptions = new();
        public Action<string> Log = Console.WriteLine;
        long lastEventId;
        long lastId = 1000;
        ulong lastSubscriptionId;

        public Store(ServerData data)
        {
            Data = data;
            foreach (var u in data.Users)
            {
                u.Guid ??= System.Guid.NewGuid().ToString();
                u.ActiveDevice ??= u.Devices.FirstOrDefault()?.VirtualLineId;
            }
            foreach (var m in data.Meetings.Where(m => m.ChatId == null))
            {
                AddMeetingChat(m);
            }
        }

        /// <summary>The meeting's chat (its members, the organizer moderating), which the app opens by the chat's id.</summary>
        public Chat AddMeetingChat(Meeting meeting)
        {
            var chat = new Chat
            {
                Id = NewId("C"), Subject = meeting.Subject, IsMUC = true, IsMeeting = true, ConferenceDbGuid = meeting.ConferenceDbGuid, Members = meeting.Members.ToList(),
                Moderators = meeting.Members.Where(g => ContactByGuid(g)?.Name == meeting.Organizer).ToList()
            };
            lock (Gate)
            {
                Data.Chats.Add(chat);
                meeting.ChatId = chat.Id;
            }
            return chat;
        }

        public static Store Load(string path) =>
            new Store(JsonSerializer.Deserialize<ServerData>(File.ReadAllText(path), FileOptions));

        public string NewId(string prefix) => prefix + Interlocked.Increment(ref lastId);
        public ulong NewSubscriptionId() => Interlocked.Increment(ref lastSubscriptionId);

        #region Lookups

        public List<Chat> ChatsOf(User user)
        {
            lock (Gate)
            {
                return Data.Chats.Where(c => c.Members.Contains(user.Guid, StringComparer.OrdinalIgnoreCase)).ToList();
            }
        }

        public List<Meeting> MeetingsOf(User user)
        {
            lock (Gate)
            {
                return Data.Meetings.Where(m => m.Members.Contains(user.Guid, StringComparer.OrdinalIgnoreCase)).ToList();
            }
        }

        public User UserByName(string name) =>
            Data.Users.FirstOrDefault(u => string.Equals(u.UserName, name, StringComparison.OrdinalIgnoreCase) || string.Equals(u.Guid, name, StringComparison.OrdinalIgnoreCase));

        /// <summary>Users and directory contacts, users first.</summary>
        public IEnumerable<Contact> AllContacts => Data.Users.Cast<Contact>().Concat(Data.Contacts);

        public Contact ContactByGuid(string guid) =>
            AllContacts.FirstOrDefault(c => string.Equals(c.Guid, guid, StringComparison.OrdinalIgnoreCase));

        /// <summary>Finds the contact that owns a phone number, compared on digits with the last 6 matching.</summary>
        public Contact ContactByNumber(string number)
        {
            string digits = Digits(number);
            if (digits.Length == 0)
            {
                return null;
            }
            return AllContacts.FirstOrDefault(c => c.Numbers.Any(n => Digits(n) == digits))
                ?? AllContacts.FirstOrDefault(c => c.Numbers.Any(n => Digits(n).Length >= 6 && digits.Length >= 6 && Digits(n)[^6..] == digits[^6..]));
        }

        public static string Digits(string s) => new string((s ?? "").Where(char.IsDigit).ToArray());

        public static string PhotoHash(string photoBase64) =>
            string.IsNullOrEmpty(photoBase64) ? null : Convert.ToBase64String(MD5.HashData(Convert.FromBase64String(photoBase64)));

        public static string DataUri(string photoBase64)
        {
            var bytes = Convert.FromBase64String(photoBase64);
            string mime = bytes.Length > 3 && bytes[0] == 0xFF && bytes[1] == 0xD8 ? "image/jpeg" : "image/png";
            return $"data:{mime};base64,{photoBase64}";
        }

        #endregion

        #region Web-app sessions and credentials

        /// <summary>Parses the raw Cookie header (the app sends Base64 values with '=', '+' and '/').</summary>
        public static Dictionary<string, string> Cookies(HttpRequest request)
        {
            var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var header in request.Headers.Cookie)
            {
                foreach (var part in (header ?? "").Split(';'))
                {
                    int eq = part.IndexOf('=');
                    if (eq > 0)
                    {
                        result[part[..eq].Trim()] = part[(eq + 1)..].Trim();
                    }
                }
            }
            return result;
        }

        public const string CookieClientId = "CALBEREL_SoldeTor_Auth_ClientIdentificator";
        public const string CookieCredentials = "CALBEREL_SoldeTor_Auth_ClientCredentials";

        /// <summary>Validates the credentials cookie: null when missing, the user when right, else throws UnauthorizedAccessException.</summary>
        public User CheckCredentials(string cookieValue)
        {
            if (string.IsNullOrEmpty(cookieValue))
            {
                return null;
            }
            string text;
            try
            {
                text = Encoding.UTF8.GetString(Convert.FromBase64String(cookieValue));
            }
            catch (FormatException)
            {
                throw new UnauthorizedAccessException("credentials are not Base64");
            }
            int nl = text.IndexOf('\n');
            string name = nl < 0 ? text : text[..nl], password = nl < 0 ? "" : text[(nl + 1)..];
            var user = Data.Users.FirstOrDefault(u => string.Equals(u.UserName, name, StringComparison.OrdinalIgnoreCase));
            if (user == null || user.Password != password)
            {
                throw new UnauthorizedAccessException("wrong user name or password");
            }
            return user;
        }

        public Session Login(string clientId, User user)
        {
            lock (Gate)
            {
                if (!Sessions.TryGetValue(clientId, out var s) || s.User != user)
                {
                    Sessions[clientId] = s = new Session { ClientId = clientId, User = user };
                }
                s.Paused = false;
                return s;
            }
        }

        /// <summary>The session of the request's client identificator cookie, or null.</summary>
        public Session SessionOf(HttpRequest request)
        {
            Cookies(request).TryGetValue(CookieClientId, out var id);
            lock (Gate)
            {
                return id != null && Sessions.TryGetValue(id, out var s) ? s : null;
            }
        }

        #endregion

        #region WebClientApi tokens

        public Token IssueToken(User user, Guid device)
        {
            var t = new Token
            {
                Value = RandomToken(), Refresh = RandomToken(), User = user, Device = device,
                Expires = DateTime.UtcNow.AddMinutes(Data.TokenLifetimeMinutes), RefreshExpires = DateTime.UtcNow.AddHours(72)
            };
            lock (Gate)
            {
                Tokens[t.Value] = t;
            }
            return t;
        }

        public Token Refresh(string refreshToken)
        {
            lock (Gate)
            {
                var old = Tokens.Values.FirstOrDefault(t => t.Refresh == refreshToken && t.RefreshExpires > DateTime.UtcNow);
                if (old == null)
                {
                    return null;
                }
                // The refresh token is spent; the old access token stays valid until it expires, as a signed token would,
                // so requests already under way with it still pass.
                old.RefreshExpires = DateTime.MinValue;
                return IssueToken(old.User, old.Device);
            }
        }

        /// <summary>The valid token of a request: "Authorization: Bearer x" or, for SignalR, "access_token".</summary>
        public Token TokenOf(HttpContext context)
        {
            string value = null;
            string header = context.Request.Headers.Authorization;
            if (header != null && header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
            {
                value = header[7..].Trim();
            }
            if (string.IsNullOrEmpty(value))
            {
                value = context.Request.Query["access_token"];
            }
            lock (Gate)
            {
                return value != null && Tokens.TryGetValue(value, out var t) && t.Expires > DateTime.UtcNow ? t : null;
            }
        }

        static string RandomToken() => Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)).Replace('+', '-').Replace('/', '_').TrimEnd('=');

        public static long EpochMs(DateTime utc) => new DateTimeOffset(utc).ToUnixTimeMilliseconds();

        #endregion

        #region Server events (long-poll)

        /// <summary>Queues an event for every web-app session of the user and wakes its waiting WaitForEvents.</summary>
        public void Raise(User user, string type, object data)
        {
            string json = data is string s ? s : JsonSerializer.Serialize(data, Pascal);
            lock (Gate)
            {
                long id = ++lastEventId;
                foreach (var session in Sessions.Values.Where(x => x.User == user))
                {
                    session.Queue.Add((id, type, json));
                    Wake(session);
                }
            }
            Log($"event {type} -> {user.UserName}: {json}");
        }

        public static void Wake(Session session)
        {
            session.Waiter?.TrySetResult();
            session.Waiter = null;
        }

        /// <summary>The XML the app parses: Event elements with Id, Type (also as lower-case "type") and Data.</summary>
        public static string EventsXml(IEnumerable<(long Id, string Type, string Data)> events) =>
            new XElement("Events", events.Select(e => new XElement("Event",
                new XAttribute("Id", e.Id.ToString()), new XAttribute("Type", e.Type), new XAttribute("type", e.Type), new XAttribute("Data", e.Data))))
            .ToString(SaveOptions.DisableFormatting);

        /// <summary>The initial state a newly subscribed client is told about.</summary>
        public void RaiseModelState(User user)
        {
            Raise(user, "ContactsLoaded", new { });
            Raise(user, "JournalItemsLoaded", new { });
            Raise(user, "PatternsLoaded", new { });
            RaiseJournalCounts(user);
            RaiseMeetingCount(user);
            RaiseReminderCount(user);
        }

        public void RaiseJournalCounts(User user)
        {
            int Count(params string[] types)
            {
                lock (Gate)
                {
                    return user.Journal.Count(j => j.New && j.Unread && types.Contains(j.Type, StringComparer.OrdinalIgnoreCase));
                }
            }
            Raise(user, "JournalNewEntriesChanged", new { NewChatEntriesCount = Count("Chat", "Sms"), NewFaxEntriesCount = Count("Fax"), NewVoiceEntriesCount = Count("Call", "Voicemail") });
        }

        public void RaiseMeetingCount(User user)
        {
            int n;
            lock (Gate)
            {
                n = MeetingsOf(user).Count(m => m.Active);
            }
            Raise(user, "ActiveMeetingsCountChanged", new { ActiveMeetingsCount = n });
        }

        public List<Reminder> ExpiredReminders(User user)
        {
            lock (Gate)
            {
                return user.Reminders.Where(r => !r.Done && r.Due <= DateTime.UtcNow).ToList();
            }
        }

        public void RaiseReminderCount(User user) =>
            Raise(user, "ExpiredRemindersCountChanged", new { ExpiredRemindersCount = ExpiredReminders(user).Count });

        public JournalItem AddJournal(User user, string type, string number, int state, bool isNew, string subject = null)
        {
            var item = new JournalItem
            {
                Id = NewId("J"), Type = type, Number = number, State = state, New = isNew, Unread = isNew,
                Subject = subject ?? ContactByNumber(number)?.Name ?? number
            };
            lock (Gate)
            {
                user.Journal.Insert(0, item);
            }
            Raise(user, "JournalItemsChanged", new { Action = "Add", Items = new[] { new { item.New, item.Unread, item.Type, item.Subject, item.Id } } });
            RaiseJournalCounts(user);
            return item;
        }

        #endregion

        #region Web-app DTO shapes (010 Mvc.Dto, read with Newtonsoft)

        public object ContactDto(string guid, User self, Chat chat = null)
        {
            var c = ContactByGuid(guid);
            bool isUser = c is User;
            return new
            {
                Id = guid, Source = isUser ? 1 : 0, DisplayName = c?.Name ?? guid, Firstname = c?.FirstName, Name = c?.LastName,
                c?.Company, c?.Department, c?.City, CnoCompany = c?.CompanyNumber, CnoMobile = c?.MobileNumber, CnoPrivate = c?.PrivateNumber,
                CnoOther = c?.OtherNumber, CnoOther2 = c?.OtherNumber2, EMail1 = c?.Email, IsInternal = isUser,
                IsSelf = string.Equals(guid, self.Guid, StringComparison.OrdinalIgnoreCase),
                IsModerator = chat?.Moderators.Contains(guid, StringComparer.OrdinalIgnoreCase) ?? false,
                Presence = new { PresenceInfo = c?.Presence.Info, PresenceStatusIconId = (byte)(c?.Presence.State ?? 0) }
            };
        }

        public object MessageDto(ChatMessage m, User self)
        {
            bool own = string.Equals(m.From, self.Guid, StringComparison.OrdinalIgnoreCase);
            var attachment = m.AttachmentId != null && Data.Attachments.TryGetValue(m.AttachmentId, out var a) ? a : null;
            return new
            {
                m.Id, ContactId = m.From, Direction = own ? 1 : 0, Type = attachment != null ? 9 : 4, TimeStamp = m.Time, m.IsSystemMessage,
                m.New, m.Unread, Data = m.Text, ShortData = m.Text?.Length > 40 ? m.Text[..40] : m.Text,
                ContactDisplayName = ContactByGuid(m.From)?.Name, m.AttachmentId, MimeType = attachment?.MimeType
            };
        }

        public object ConversationDto(Chat chat, Meeting meeting, User self)
        {
            lock (Gate)
            {
                return new
                {
                    chat.Id, ChatId = chat.Id, XPConversationId = long.TryParse(Digits(chat.Id), out var n) ? n : 0, ConferenceDbGuid = chat.ConferenceDbGuid ?? meeting?.ConferenceDbGuid,
                    Contacts = chat.Members.Select(g => ContactDto(g, self, chat)).ToList(), CountParticipants = chat.Members.Count,
                    Flags = (chat.IsMUC ? 1 : 0) | (chat.IsMeeting || meeting != null ? 2 : 0),
                    IsActiveModerator = chat.Moderators.Contains(self.Guid, StringComparer.OrdinalIgnoreCase),
                    IsMeeting = chat.IsMeeting || meeting != null, chat.IsMUC, JournalId = JournalIdOf(self, chat),
                    Meeting = meeting == null ? null : new { meeting.Id, meeting.Subject, meeting.Organizer, meeting.Start, meeting.End, meeting.Active, meeting.ConferenceDbGuid },
                    MeetingInfo = meeting == null ? null : new { meeting.Subject, MeetingDate = meeting.Start, MeetingOrganizer = meeting.Organizer },
                    Messages = chat.Messages.Select(m => MessageDto(m, self)).ToList(),
                    New = chat.Messages.Any(m => m.New), NumberOfActiveModerators = chat.Moderators.Count,
                    State = chat.IsMUC ? 301 : 300, chat.Subject, Type = 1, IsAudioConference = false
                };
            }
        }

        static string JournalIdOf(User self, Chat chat) => self.Journal.FirstOrDefault(j => j.Type == "Chat" && j.Number == chat.Id)?.Id;

        #endregion
    }
}
