// Stand-in of the company server: the event long-poll ServerPush.WebServices/EventObserver.asmx/* ({"d": Result} replies) and the commands the app sends through it.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace SoldeTor.StubServer
{
    public static class EventObserverApi
    {
        #region Result constants (004 ResultTypes / ResultCodes)

        const int TypeSuccess = 0, TypeCredentialsMissing = 1000, TypeError = 2000, TypeEventList = 3000, TypeInfo = 4000, TypeKeepAlive = 5000;
        const int CodeSuccess = 0, CodeCredentialsMissing = 10000000, CodeError = 20000000, CodeEventClassDoesNotExist = 20000005,
            CodeFunctionDoesNotExist = 20001000, CodeSendCommand = 20002500, CodeUnsubscribeNotSubscribed = 20005005,
            CodeNoEventsSubscribed = 20006005, CodeSuperseded = 40006005, CodeKeepAlive = 50000000;
        const string EventClass = "SoldeTorEvents";

        record Reply(int Type, int Code, string Data = null, string Message = null);

        static Reply Ok(string data = null) => new(TypeSuccess, CodeSuccess, data);
        static Reply Fail(string message) => new(TypeError, CodeSendCommand, null, message);

        static IResult D(Reply r) =>
            Results.Json(new { d = new { ResultCode = r.Code, ResultData = r.Data, ResultMessage = r.Message, ResultType = r.Type } }, Store.Pascal);

        #endregion

        public static void Map(WebApplication app, Store store, Phone phone)
        {
            app.MapPost(WebAppApi.Base + "ServerPush.WebServices/EventObserver.asmx/{method}", async (HttpContext ctx, string method) =>
            {
                var body = await WebAppApi.Body(ctx.Request) as JsonObject ?? new JsonObject();
                var session = store.SessionOf(ctx.Request);
                if (session == null)
                {
                    return D(new Reply(TypeCredentialsMissing, CodeCredentialsMissing, null, "No session for this client; log in first."));
                }
                switch (method)
                {
                    case "SubscribeEvent":
                        return D(Subscribe(store, session, body));
                    case "UnsubscribeEvent":
                        lock (store.Gate)
                        {
                            bool was = session.Subscribed;
                            session.Subscribed = false;
                            Store.Wake(session);
                            return D(was ? Ok() : new Reply(TypeError, CodeUnsubscribeNotSubscribed));
                        }
                    case "WaitForEvents":
                        return D(await WaitForEvents(store, session, ctx.RequestAborted));
                    case "AcknowledgeEvents":
                        var ids = (body["eventIDs"] as JsonArray ?? new JsonArray()).Select(n => n?.ToString()).ToHashSet();
                        lock (store.Gate)
                        {
                            session.Unacked.RemoveAll(e => ids.Contains(e.Id.ToString()));
                        }
                        return D(Ok());
                    case "KeepAlive":
                        return D(new Reply(TypeKeepAlive, CodeKeepAlive));
                    case "SendCommand":
                        string name = Str(body, "commandName") ?? Str(body, "command"), argument = Str(body, "commandArgument") ?? Str(body, "arg0");
                        if (Str(body, "eventClass") is string eventClass && eventClass != EventClass)
                        {
                            return D(new Reply(TypeError, CodeEventClassDoesNotExist));
                        }
                        var reply = Command(store, phone, session, name, argument);
                        store.Log($"command {name}({argument}) by {session.User.UserName}: {(reply.Type == TypeSuccess ? "ok" : reply.Message)}");
                        return D(reply);
                    default:
                        return D(new Reply(TypeError, CodeFunctionDoesNotExist, null, method));
                }
            });
        }

        static string Str(JsonObject o, string name) => o[name] is JsonValue v ? v.ToString() : null;

        #region Subscribe and wait

        static Reply Subscribe(Store store, Session session, JsonObject body)
        {
            if (Str(body, "eventClass") != EventClass)
            {
                return new Reply(TypeError, CodeEventClassDoesNotExist);
            }
            lock (store.Gate)
            {
                session.Subscribed = true;
                session.Paused = false;
                // Events delivered but never acknowledged are delivered again.
                session.Queue.InsertRange(0, session.Unacked);
                session.Unacked.Clear();
            }
            store.RaiseModelState(session.User);
            var d = store.Data;
            int queued;
            lock (store.Gate)
            {
                queued = session.Queue.Count;
            }
            string data = JsonSerializer.Serialize(new
            {
                NumberOfServerEventsInQueue = queued, d.CommandConversationMeetingNewIsVisible, IMAttachmentsAllow = d.ImAttachmentsAllow, IMAttachmentsMaxSize = d.ImAttachmentsMaxSize,
                d.Features, Licenses = session.User.Licenses ?? d.Licenses,
                PatternAvailableExists = d.Patterns.Contains("Available", StringComparer.OrdinalIgnoreCase),
                PatternPauseExists = d.Patterns.Contains("Pause", StringComparer.OrdinalIgnoreCase),
                PatternUnavailableExists = d.Patterns.Contains("Unavailable", StringComparer.OrdinalIgnoreCase)
            }, Store.Pascal);
            return Ok(data);
        }

        /// <summary>Answers at once with the queued events, else waits for one up to WaitForEventsSeconds; a newer wait of the same client supersedes this one.</summary>
        static async Task<Reply> WaitForEvents(Store store, Session session, CancellationToken aborted)
        {
            var deadline = DateTime.UtcNow.AddSeconds(store.Data.WaitForEventsSeconds);
            int generation;
            lock (store.Gate)
            {
                generation = ++session.WaitGeneration;
                Store.Wake(session);
            }
            while (true)
            {
                Task signal;
                lock (store.Gate)
                {
                    if (generation != session.WaitGeneration)
                    {
                        return new Reply(TypeInfo, CodeSuperseded);
                    }
                    if (!store.Sessions.TryGetValue(session.ClientId, out var current) || current != session)
                    {
                        return new Reply(TypeCredentialsMissing, CodeCredentialsMissing, null, "The session has ended.");
                    }
                    if (!session.Subscribed)
                    {
                        return new Reply(TypeError, CodeNoEventsSubscribed, null, "Subscribe first.");
                    }
                    if (session.Queue.Count > 0)
                    {
                        var events = session.Queue.ToList();
                        session.Queue.Clear();
                        session.Unacked.AddRange(events);
                        return new Reply(TypeEventList, CodeSuccess, Store.EventsXml(events));
                    }
                    signal = (session.Waiter ??= new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously)).Task;
                }
                var left = deadline - DateTime.UtcNow;
                if (left <= TimeSpan.Zero || aborted.IsCancellationRequested)
                {
                    return new Reply(TypeKeepAlive, CodeKeepAlive);
                }
                await Task.WhenAny(signal, Task.Delay(left, aborted));
            }
        }

        #endregion

        #region Commands

        static readonly string[] ViewCloseCommands = { "ChatDetailsClose", "ContactClose", "JournalItemClose", "MeetingClose", "MembersClose", "PresenceClose", "ReminderClose", "SearchContactsClose" };

        static Reply Command(Store store, Phone phone, Session session, string name, string arg)
        {
            var user = session.User;
            switch (name)
            {
                case "Dial":
                case "DialActiveDevice":
                    return phone.DeskDial(user, arg) ? Ok() : Fail("InvalidNumber");
                case "Hangup":
                    return phone.DeskHangup(user) ? Ok() : Fail("NoCall");
                case "RemoveMember":
                case "SetRoleModerator":
                    return Member(store, phone, user, name, Parse(arg));
                case "TrashJournalItem":
                    {
                        JournalItem item;
                        lock (store.Gate)
                        {
                            item = user.Journal.FirstOrDefault(j => j.Id == arg);
                            user.Journal.Remove(item);
                        }
                        if (item == null)
                        {
                            // The meetings page trashes a meeting by its id the same way: the user leaves it.
                            var meeting = WebAppApi.FindMeeting(store, user, arg);
                            if (meeting == null)
                            {
                                return Fail("NotFound");
                            }
                            lock (store.Gate)
                            {
                                meeting.Members.RemoveAll(g => string.Equals(g, user.Guid, StringComparison.OrdinalIgnoreCase));
                            }
                            store.RaiseMeetingCount(user);
                            return Ok();
                        }
                        store.Raise(user, "JournalItemsChanged", new { Action = "Remove", Items = new[] { new { item.Id } } });
                        store.RaiseJournalCounts(user);
                        return Ok();
                    }
                case "TrashReminderItem":
                case "SetReminderDone":
                case "SetReminderNotDone":
                    lock (store.Gate)
                    {
                        var reminder = user.Reminders.FirstOrDefault(r => r.Id == arg);
                        if (reminder == null)
                        {
                            return Fail("NotFound");
                        }
                        if (name == "TrashReminderItem")
                        {
                            user.Reminders.Remove(reminder);
                        }
                        reminder.Done = name == "SetReminderDone";
                    }
                    store.RaiseReminderCount(user);
                    return Ok();
                case "UpdateReminderContact":
                    {
                        var values = Parse(arg) as JsonObject;
                        string id = values?["ReminderId"]?.ToString() ?? values?["Id"]?.ToString();
                        lock (store.Gate)
                        {
                            var reminder = user.Reminders.FirstOrDefault(r => r.Id == id);
                            if (reminder == null)
                            {
                                return Fail("NotFound");
                            }
                            reminder.Contact = values;
                            reminder.ContactGuid = values["ContactId"]?.ToString() ?? reminder.ContactGuid;
                        }
                        return Ok();
                    }
                case "UpdateSettings":
                    return Ok(Settings(store, user));
                case "SetupMeeting":
                    return SetupMeeting(store, user, arg);
                case "ResolveAttachmentData":
                    lock (store.Gate)
                    {
                        return arg != null && store.Data.Attachments.TryGetValue(arg, out var a)
                            ? Ok(JsonSerializer.Serialize(new { Pages = new[] { a.Data }, a.MimeType }, Store.Pascal))
                            : Fail("NotFound");
                    }
                case "ResolveJournalItemData":
                    lock (store.Gate)
                    {
                        // The fax's pages as a JSON list of byte arrays (Base64 strings).
                        var pages = user.Journal.FirstOrDefault(j => j.Id == arg)?.Pages;
                        return pages?.Count > 0 ? Ok(JsonSerializer.Serialize(pages)) : Fail("NotFound");
                    }
                case "ChatClose":
                    lock (store.Gate)
                    {
                        if (session.OpenChat == arg)
                        {
                            session.OpenChat = null;
                        }
                    }
                    return Ok();
                case "ResolveContactPicture":
                    {
                        var pictures = new Dictionary<string, string>();
                        foreach (var id in (Parse(arg) as JsonArray ?? new JsonArray()).Select(n => n?.ToString()).Where(i => i != null))
                        {
                            var contact = store.AllContacts.FirstOrDefault(c => c.Guid != null && id.Contains(c.Guid, StringComparison.OrdinalIgnoreCase));
                            if (!string.IsNullOrEmpty(contact?.Photo))
                            {
                                pictures[id] = Store.DataUri(contact.Photo);
                            }
                        }
                        return Ok(JsonSerializer.Serialize(pictures));
                    }
                case "LockConversation":
                case "ReleaseConversation":
                    {
                        var chat = WebAppApi.FindChat(store, user, arg);
                        if (chat == null)
                        {
                            return Fail("NoConversation");
                        }
                        chat.Locked = name == "LockConversation";
                        return Ok();
                    }
                case "SetAllChatEntriesToNotNew":
                case "SetAllChatEntriesToRead":
                case "SetAllFaxAndVoiceEntriesToNotNew":
                case "SetAllFaxAndVoiceEntriesToRead":
                    {
                        var types = name.Contains("Chat") ? new[] { "Chat", "Sms" } : new[] { "Fax", "Call", "Voicemail" };
                        lock (store.Gate)
                        {
                            foreach (var j in user.Journal.Where(j => types.Contains(j.Type, StringComparer.OrdinalIgnoreCase)))
                            {
                                if (name.EndsWith("NotNew"))
                                {
                                    j.New = false;
                                }
                                else
                                {
                                    j.Unread = false;
                                }
                            }
                        }
                        store.RaiseJournalCounts(user);
                        return Ok();
                    }
                case "SendTextMessage":
                    {
                        var values = Parse(arg) as JsonObject;
                        var chat = WebAppApi.FindChat(store, user, values?["chatId"]?.ToString());
                        string text = values?["message"]?.ToString();
                        if (chat == null || string.IsNullOrWhiteSpace(text))
                        {
                            return Fail("NoConversation");
                        }
                        var message = new ChatMessage { Id = store.NewId("M"), From = user.Guid, Text = text };
                        lock (store.Gate)
                        {
                            chat.Messages.Add(message);
                        }
                        phone.ChatMessagePosted(chat, message, user);
                        return Ok(JsonSerializer.Serialize(new { message.Id }, Store.Pascal));
                    }
                case "SetClientStatePaused":
                    session.Paused = true;
                    return Ok();
                default:
                    return ViewCloseCommands.Contains(name) ? Ok() : new Reply(TypeError, CodeSendCommand, null, "UnknownCommand " + name);
            }
        }

        static JsonNode Parse(string json)
        {
            try
            {
                return string.IsNullOrEmpty(json) ? null : JsonNode.Parse(json);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        static Reply Member(Store store, Phone phone, User user, string name, JsonNode values)
        {
            string contactId = values?["contactId"]?.ToString() ?? "", conversationId = values?["conversationId"]?.ToString();
            var chat = WebAppApi.FindChat(store, user, conversationId);
            if (chat == null)
            {
                return Fail("NoConversation");
            }
            string member;
            lock (store.Gate)
            {
                member = chat.Members.FirstOrDefault(g => contactId.Contains(g, StringComparison.OrdinalIgnoreCase));
                if (member == null)
                {
                    return Fail("NoMember");
                }
                if (!chat.Moderators.Contains(user.Guid, StringComparer.OrdinalIgnoreCase))
                {
                    return Fail("NotModerator");
                }
                if (name == "RemoveMember")
                {
                    chat.Members.Remove(member);
                    chat.Moderators.Remove(member);
                }
                else if (!chat.Moderators.Contains(member))
                {
                    chat.Moderators.Add(member);
                }
            }
            string text = $"{store.ContactByGuid(member)?.Name ?? member} " + (name == "RemoveMember" ? "was removed" : "is moderator");
            var message = new ChatMessage { Id = store.NewId("M"), From = user.Guid, Text = text, IsSystemMessage = true };
            lock (store.Gate)
            {
                chat.Messages.Add(message);
            }
            phone.ChatMessagePosted(chat, message, user);
            return Ok();
        }

        /// <summary>The reply of UpdateSettings: what is loaded, the directories and the user's devices.</summary>
        static string Settings(Store store, User user)
        {
            lock (store.Gate)
            {
                var devices = user.Devices.Select(d => new
                {
                    d.VirtualLineId, d.Type, d.DeviceType, d.DisplayName, d.DisplayNumber, IsActive = d.VirtualLineId == user.ActiveDevice
                }).ToList();
                var mobile = user.Devices.FirstOrDefault(d => d.DeviceType == 5);
                return JsonSerializer.Serialize(new
                {
                    ContactsLoaded = true, JournalItemsLoaded = true, PatternsLoaded = true, store.Data.VDirAdapters, Devices = devices,
                    FMCAvailable = mobile != null, FMCDisplayNumber = mobile?.DisplayNumber, FMCFollowMe = mobile?.FollowMe ?? false,
                    FMCStandalone = false, FMCStandaloneDevices = Array.Empty<object>()
                }, Store.Pascal);
            }
        }

        static Reply SetupMeeting(Store store, User user, string id)
        {
            var chat = WebAppApi.FindChat(store, user, id);
            if (chat == null)
            {
                return new Reply(TypeError, CodeSendCommand, null, "NoMeeting");
            }
            if (store.Data.CollaborationSection["meetingEnabled"]?.GetValue<bool>() == false)
            {
                return new Reply(TypeError, CodeSendCommand, null, "NoConference");
            }
            Meeting meeting;
            lock (store.Gate)
            {
                meeting = store.Data.Meetings.FirstOrDefault(m => m.ChatId == chat.Id);
                if (meeting == null)
                {
                    meeting = new Meeting
                    {
                        Id = store.NewId("MT"), Subject = chat.Subject, ConferenceDbGuid = Guid.NewGuid().ToString(), Organizer = user.Name,
                        Start = DateTime.UtcNow, End = DateTime.UtcNow.AddHours(1), ChatId = chat.Id, Members = chat.Members.ToList()
                    };
                    store.Data.Meetings.Add(meeting);
                }
                meeting.Active = true;
                chat.IsMeeting = true;
                chat.ConferenceDbGuid = meeting.ConferenceDbGuid;
            }
            foreach (var member in store.MeetingsOf(user).Contains(meeting) ? meeting.Members.Select(store.UserByName).Where(u => u != null).ToList() : new List<User>())
            {
                store.Raise(member, "ActiveMeetingsChanged", new { meeting.Subject, MeetingId = meeting.ConferenceDbGuid, Id = chat.Id });
                store.RaiseMeetingCount(member);
            }
            return Ok();
        }

        #endregion
    }
}
