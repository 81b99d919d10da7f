// Stand-in of the company server: the web app's pages the app's web views load (the real web app is the server's own JavaScript and can't be had); each is a small HTML page computed from the user's data, its actions plain links (xpc:// bridge commands with a Base64 payload, as the page's script sends them).
using System.Net;
using System.Text;
using System.Text.Json;

namespace SoldeTor.StubServer
{
    public static class WebPages
    {
        /// <summary>The pages the app builds: the tabs (Home?, Contacts?, ...) and the detail views (Contacts/0?&lt;b64 id&gt;&amp;, Chats/&lt;b64 id&gt;?, Reminder/?Id=..&amp;, ...).</summary>
        static readonly string[] Pages = { "Home", "Contacts", "Chats", "ChatDetails", "JournalItems", "Agenda", "Reminders", "Reminder", "Meetings", "Members", "Presence", "SearchContacts" };

        public static void Map(WebApplication app, Store store, Phone phone)
        {
            app.MapGet(WebAppApi.Base + "{page}/{**id}", (HttpContext ctx, string page, string id) =>
            {
                page = Pages.FirstOrDefault(p => p.Equals(page, StringComparison.OrdinalIgnoreCase));
                var session = store.SessionOf(ctx.Request);
                if (page == null || session == null)
                {
                    return page == null ? Results.NotFound() : Results.Unauthorized();
                }
                // The query: the Base64 id first ("X/0?<b64>&<version>"), else the id is the path segment ("X/<b64>?<version>"); name=value parts and flags follow.
                var parts = (ctx.Request.QueryString.Value ?? "").TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries).ToList();
                var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (var pair in parts.Where(p => p.TrimEnd('=').IndexOf('=') > 0).Select(p => p.Split('=', 2)))
                {
                    values[pair[0]] = WebUtility.UrlDecode(pair[1]);
                }
                string itemId = !(page is "Contacts" or "Chats" or "JournalItems" or "Meetings") ? null
                    : !string.IsNullOrEmpty(id) && id != "0" ? WebAppApi.Decode(id)
                    : parts.Count > 1 && !parts[0].StartsWith("sv-") && !values.ContainsKey(parts[0].Split('=')[0]) ? WebAppApi.Decode(parts[0]) : null;
                var html = new StringBuilder();
                Render(store, phone, session, page, itemId, parts, values, html);
                return Results.Content($"<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\"><title>{page}</title></head><body>\n<p>{Link("loaded", "webviewinitialized", itemId == null ? page : "")}</p>\n{html}</body></html>\n", "text/html; charset=utf-8");
            });
        }

        #region Pages

        static void Render(Store store, Phone phone, Session session, string page, string id, List<string> parts, Dictionary<string, string> values, StringBuilder html)
        {
            var user = session.User;
            void Line(string text) => html.Append("<p>").Append(text).Append("</p>\n");
            // Choosing a pattern is the presence page's own call to the server (here its links Presence?pattern=...).
            if (page == "Presence" && values.TryGetValue("pattern", out var pattern) && store.Data.Patterns.Contains(pattern, StringComparer.OrdinalIgnoreCase))
            {
                phone.SetPresence(user, WebAppApi.PatternState(pattern), pattern);
            }
            lock (store.Gate)
            {
                switch (page)
                {
                    case "Home":
                        Line($"{E(user.Name)}: {E(State(user.Presence.State))} {E(user.Presence.Info)} {Link("presence", "viewpresence", "")}");
                        foreach (var device in user.Devices)
                        {
                            Line($"{(device.VirtualLineId == user.ActiveDevice ? "active device" : "device")} {E(device.DisplayName)} {E(device.DisplayNumber)} {Link("use", "setactivetelephonydevice", JsonSerializer.Serialize(new { device.VirtualLineId, device.Type }))}");
                        }
                        Line($"{Link("search contacts", "viewsearchcontacts", "")} {Link("call forwarding", "opencallforwardings", "")} {Link("settings", "opensettings", "")}");
                        break;
                    case "Contacts" when id == null:
                    case "SearchContacts":
                    case "Members":
                        // The directory, or (with q=) what it finds: each contact opens; on the members page each is chosen (members=) for a new chat, which create= makes.
                        values.TryGetValue("q", out var q);
                        var chosen = (values.GetValueOrDefault("members") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).ToList();
                        string Members(IEnumerable<string> guids, string more = "") =>
                            $"<a href=\"Members?{string.Join("&", parts.Where(x => !x.StartsWith("members=") && !x.StartsWith("create=")).Append("members=" + string.Join(",", guids)))}{more}\">";
                        if (page == "Members" && values.ContainsKey("create") && chosen.Count > 0)
                        {
                            var members = chosen.Prepend(user.Guid).Where(g => store.ContactByGuid(g) != null).Distinct().ToList();
                            var newChat = new Chat { Id = store.NewId("C"), Subject = string.Join(", ", members.Skip(1).Select(g => store.ContactByGuid(g).Name)), IsMUC = members.Count > 2, Members = members };
                            newChat.Moderators = newChat.IsMUC ? new List<string> { user.Guid } : new List<string>();
                            store.Data.Chats.Add(newChat);
                            Line($"new chat {E(newChat.Subject)} {Link("open", "viewnewchat", newChat.Id)}");
                            break;
                        }
                        foreach (var c in store.AllContacts.Where(c => c != user && (q == null || $"{c.Name} {c.Company} {string.Join(' ', c.Numbers)}".Contains(q, StringComparison.OrdinalIgnoreCase))))
                        {
                            bool isChosen = chosen.Contains(c.Guid);
                            Line($"{Link(c.Name, "viewcontact", c.Guid)} {E(c.Company)} {E(State(c.Presence.State))}{(page != "Members" ? "" : $" {Members(isChosen ? chosen.Where(g => g != c.Guid) : chosen.Append(c.Guid))}{(isChosen ? "chosen" : "choose")}</a>")}");
                        }
                        Line($"{Link("search the phone's contacts", "searchcontacts", q ?? "")} {(page == "Contacts" ? "" : Link("close", "closeview", ""))} {(page == "Members" && chosen.Count > 0 ? Members(chosen, "&create=1") + "start chat</a>" : "")}");
                        break;
                    case "Contacts":
                        {
                            var c = store.AllContacts.FirstOrDefault(x => x.Guid != null && id.Contains(x.Guid, StringComparison.OrdinalIgnoreCase));
                            if (c == null)
                            {
                                Line("no such contact");
                                break;
                            }
                            Line($"{E(c.Name)}, {E(c.Company)} {E(c.Department)} {E(c.City)}: {E(State(c.Presence.State))} {E(c.Presence.Info)}");
                            foreach (var number in c.Numbers)
                            {
                                Line($"{E(number)} {Dial(user, c.Name, number)}");
                            }
                            Line($"{E(c.Email)} {Link("reminder", "createreminder", JsonSerializer.Serialize(new { ContactId = c.Guid }))} {Link("close", "closeview", "")}");
                        }
                        break;
                    case "Chats" when id == null:
                        foreach (var chat in store.ChatsOf(user))
                        {
                            Line($"{Link(chat.Subject ?? chat.Id, "viewchat", chat.Id)} {E(chat.Messages.LastOrDefault()?.Text)} {(chat.Messages.Any(m => m.Unread) ? "(new)" : "")}");
                        }
                        break;
                    case "Chats":
                        {
                            var chat = WebAppApi.FindChat(store, user, id);
                            if (chat == null)
                            {
                                Line("no such chat");
                                break;
                            }
                            session.OpenChat = chat.Id;
                            // What the page tells the app on load: the chat takes messages, whether it is a meeting's, whether it is an audio conference.
                            Line($"{E(chat.Subject)} {Link("chat enabled", "updatechatenabled", ChatEnabled(store, chat))} {Link("details", "viewchatdetails", "")} {Link("members", "viewmembers", "")}");
                            foreach (var m in chat.Messages)
                            {
                                Line($"{E(store.ContactByGuid(m.From)?.Name ?? m.From)}: {E(m.Text)} {(m.AttachmentId == null ? "" : Link("attachment", "viewchatattachment", m.AttachmentId))}");
                            }
                        }
                        break;
                    case "ChatDetails":
                        {
                            // The chat the client has open (its chat page loaded last, not closed).
                            var chat = WebAppApi.FindChat(store, user, session.OpenChat);
                            if (chat == null)
                            {
                                Line("no chat is open");
                                break;
                            }
                            Line($"{E(chat.Subject)} {Link("chat enabled", "updatechatenableddetails", ChatEnabled(store, chat))} {Link("members", "viewmembers", "")} {Link("close", "closeview", "")}");
                            Line(string.Join(", ", chat.Members.Select(g => E(store.ContactByGuid(g)?.Name ?? g) + (chat.Moderators.Contains(g) ? " (moderator)" : ""))));
                        }
                        break;
                    case "JournalItems" when id == null:
                        foreach (var j in user.Journal)
                        {
                            // A fax opens as a message: its id with ConversationMessageTypes.Fax (5).
                            Line($"{Link($"{j.Type} {j.Subject}", j.Type == "Chat" ? "viewchat" : j.Type == "Fax" ? "viewjournalitemmessage" : "viewjournalitem", j.Type == "Chat" ? j.Number : j.Type == "Fax" ? JsonSerializer.Serialize(new { j.Id, MessageType = 5 }) : j.Id)} {E(j.Number)} {j.Time:u} {(j.New ? "(new)" : "")} {Link("trash", "trashjournalitem", j.Id)}");
                        }
                        break;
                    case "JournalItems":
                        {
                            var j = user.Journal.FirstOrDefault(x => x.Id == id);
                            if (j == null)
                            {
                                Line("no such journal item");
                                break;
                            }
                            Line($"{E(j.Type)} {E(j.Subject)} {E(j.Number)} {j.Time:u} {Dial(user, j.Subject, j.Number)}");
                            Line($"{Link("reminder", "createreminder", JsonSerializer.Serialize(new { JournalItemId = j.Id, PhoneNumber = j.Number }))} {Link("trash", "trashjournalitemfromdetail", j.Id)} {Link("close", "closeview", "")}");
                        }
                        break;
                    case "Agenda":
                    case "Meetings" when id == null:
                        foreach (var m in store.MeetingsOf(user))
                        {
                            // The meeting is opened and trashed by its chat's id.
                            Line($"{Link(m.Subject, "viewmeeting", JsonSerializer.Serialize(new { GroupId = "0100", Id = m.ChatId, IsActive = m.Active, m.ConferenceDbGuid }))} {m.Start:u} {(m.Active ? "(active)" : "")} {Link("trash", "trashmeeting", m.ChatId)}");
                        }
                        if (page == "Agenda")
                        {
                            goto case "Reminders";
                        }
                        break;
                    case "Meetings":
                        {
                            var m = WebAppApi.FindMeeting(store, user, id);
                            if (m == null)
                            {
                                Line("no such meeting");
                                break;
                            }
                            Line($"{E(m.Subject)} {m.Start:u} - {m.End:u} {E(m.Organizer)} {(m.Active ? "(active)" : "")}");
                            Line(string.Join(", ", m.Members.Select(g => E(store.ContactByGuid(g)?.Name ?? g))));
                            bool moderator = WebAppApi.FindChat(store, user, m.ChatId)?.Moderators.Contains(user.Guid) == true;
                            string share = JsonSerializer.Serialize(new
                            {
                                MeetingDate = $"{m.Start:u}", MeetingOrganizer = m.Organizer, MeetingSubject = m.Subject, MeetingInfoIsModerator = moderator,
                                MeetingInfoIsDialInEnabled = m.DialInNumbers.Count > 0, MeetingInfoIsWebMeetingEnabled = false, MeetingInfoDialInNumbers = m.DialInNumbers,
                                MeetingInfoMeetingId = m.Id,
                                Type = moderator ? "Moderator" : "Member"
                            });
                            Line($"{Link("chat", "viewchat", JsonSerializer.Serialize(new { m.ChatId, m.ConferenceDbGuid }))} {Link("share", "sharemeetinginfo", share)} {Link("trash", "trashmeeting", m.ChatId)} {Link("close", "closeview", "")}");
                        }
                        break;
                    case "Reminders":
                        foreach (var r in user.Reminders)
                        {
                            Line($"{Link(r.Subject, "viewreminder", JsonSerializer.Serialize(new { r.Id }))} {r.Due:u} {(r.Done ? "(done)" : r.Due <= DateTime.UtcNow ? "(due)" : "")} {Link(r.Done ? "not done" : "done", r.Done ? "setremindernotdone" : "setreminderdone", r.Id)} {Link("trash", "trashreminder", r.Id)}");
                        }
                        Line(Link("new reminder", "createreminder", "{}"));
                        break;
                    case "Reminder":
                        {
                            values.TryGetValue("Id", out var reminderId);
                            var r = user.Reminders.FirstOrDefault(x => x.Id == WebAppApi.Decode(reminderId ?? ""));
                            Line(r == null ? "new reminder" : $"{E(r.Subject)} {r.Due:u} {(r.Done ? "(done)" : "")} {E(store.ContactByGuid(r.ContactGuid)?.Name)}");
                            Line(Link("close", "closeview", ""));
                        }
                        break;
                    case "Presence":
                        Line($"{E(user.Name)}: {E(State(user.Presence.State))} {E(user.Presence.Info)}");
                        Line(string.Join(" ", store.Data.Patterns.Select(p => $"<a href=\"Presence?{string.Join("&", parts.Where(x => !x.StartsWith("pattern=")).Prepend("pattern=" + p))}\">{E(p)}</a>")) + " " + Link("close", "closeview", ""));
                        break;
                }
            }
        }

        #endregion

        #region Helpers

        static string E(string text) => WebUtility.HtmlEncode(text ?? "");

        /// <summary>What the chat page tells the app (updatechatenabled): enabled, is a meeting's chat, is an audio conference.</summary>
        static string ChatEnabled(Store store, Chat chat) => $"true,{(chat.IsMeeting || store.Data.Meetings.Any(m => m.ChatId == chat.Id)).ToString().ToLower()},false";

        static string State(int state) => state >= 0 && state < Admin.PresenceStates.Length ? Admin.PresenceStates[state] : state.ToString();

        /// <summary>A bridge command as the page's script sends it: xpc://&lt;command&gt;?&lt;Base64 of the UTF-8 payload&gt;.</summary>
        static string Link(string text, string command, string payload) =>
            $"<a href=\"xpc://{command}{(string.IsNullOrEmpty(payload) ? "" : "?" + Convert.ToBase64String(Encoding.UTF8.GetBytes(payload)))}\">{E(text)}</a>";

        /// <summary>The dial command with the user's active device (type "64" a softphone, "1" a desk phone; state "0" usable).</summary>
        static string Dial(User user, string name, string number)
        {
            var device = user.Devices.FirstOrDefault(d => d.VirtualLineId == user.ActiveDevice);
            return Link("call", "dial", JsonSerializer.Serialize(new { displayName = device?.DisplayName ?? "", state = "0", type = device?.DeviceType is 2 or 3 ? "64" : "1", phoneNumber = number ?? "" }));
        }

        #endregion
    }
}
