// Stand-in of the company server: the web-app API under /xphoneconnect/mobile/api/ (login, config, chats, meetings, push registration, attachment upload, presence by pattern).
using System.Net;
using System.Text;
using System.Text.Json.Nodes;

namespace SoldeTor.StubServer
{
    public static class WebAppApi
    {
        public const string Base = "/xphoneconnect/mobile/";

        public static void Map(WebApplication app, Store store, Phone phone)
        {
            var api = app.MapGroup(Base + "api");

            #region Auth and config

            api.MapPost("auth/credentials", (HttpContext ctx) =>
            {
                var cookies = Store.Cookies(ctx.Request);
                cookies.TryGetValue(Store.CookieClientId, out var clientId);
                cookies.TryGetValue(Store.CookieCredentials, out var credentials);
                string validation;
                try
                {
                    var user = store.CheckCredentials(credentials);
                    if (user == null || string.IsNullOrEmpty(clientId))
                    {
                        validation = "CredentialsEmpty";
                    }
                    else
                    {
                        store.Login(clientId, user);
                        validation = "Authorized";
                        store.Log($"web-app login {user.UserName} (client {clientId})");
                    }
                }
                catch (UnauthorizedAccessException e)
                {
                    validation = "AuthFailed";
                    store.Log($"web-app login refused: {e.Message}");
                }
                return Results.Json(new { ServiceVersion = "sv-" + store.Data.ServiceVersion, WebClientApiUrl = WebClientApiUrl(ctx), ValidationResult = validation }, Store.Pascal);
            });

            api.MapDelete("auth/credentials/DisposeSession", (HttpContext ctx) =>
            {
                // The app disposes the session before every login from its login view, also when it has none: that is no error.
                var session = store.SessionOf(ctx.Request);
                if (session == null)
                {
                    return Results.NoContent();
                }
                lock (store.Gate)
                {
                    store.Sessions.Remove(session.ClientId);
                    Store.Wake(session);
                }
                return Results.NoContent();
            });

            api.MapGet("config/webclientapiurl", (HttpContext ctx) => Results.Json(WebClientApiUrl(ctx)));

            #endregion

            #region Chats and meetings

            api.MapGet("chats/exists/{**id}", (HttpContext ctx, string id) =>
                WithSession(store, ctx, s => Results.Json(new { ChatExists = FindChat(store, s.User, Decode(id)) != null }, Store.Pascal)));

            api.MapGet("chats/sessionid/{**id}", (HttpContext ctx, string id) => WithSession(store, ctx, s =>
            {
                var chat = FindChat(store, s.User, Decode(id));
                return chat == null ? Results.NotFound() : Results.Json(new { ChatSessionId = chat.SessionId ??= Guid.NewGuid().ToString("N") }, Store.Pascal);
            }));

            api.MapGet("chats/getstate/{**id}", (HttpContext ctx, string id) => WithSession(store, ctx, s =>
            {
                var chat = FindChat(store, s.User, Decode(id));
                var meeting = chat == null ? null : store.MeetingsOf(s.User).FirstOrDefault(m => m.ChatId == chat.Id);
                return chat == null ? Results.NotFound() : Results.Json(store.ConversationDto(chat, meeting, s.User), Store.Pascal);
            }));

            api.MapGet("chats/quitgroupchat/{**id}", (HttpContext ctx, string id) => WithSession(store, ctx, s =>
            {
                var chat = FindChat(store, s.User, Decode(id));
                if (chat == null || !chat.IsMUC)
                {
                    return Results.NotFound();
                }
                lock (store.Gate)
                {
                    chat.Members.RemoveAll(g => string.Equals(g, s.User.Guid, StringComparison.OrdinalIgnoreCase));
                    chat.Moderators.RemoveAll(g => string.Equals(g, s.User.Guid, StringComparison.OrdinalIgnoreCase));
                }
                store.Raise(s.User, "ConversationsChangedChatRemoved", new { ChatId = chat.Id });
                return Results.NoContent();
            }));

            api.MapGet("meetings/{action}/{**id}", (HttpContext ctx, string action, string id) => WithSession(store, ctx, s =>
            {
                var meeting = FindMeeting(store, s.User, Decode(id));
                if (meeting == null)
                {
                    return Results.NotFound();
                }
                switch (action.ToLowerInvariant())
                {
                    case "get":
                    case "getstate":
                        var chat = FindChat(store, s.User, meeting.ChatId)
                            ?? new Chat { Id = meeting.Id, Subject = meeting.Subject, IsMeeting = true, IsMUC = true, ConferenceDbGuid = meeting.ConferenceDbGuid, Members = meeting.Members };
                        return Results.Json(store.ConversationDto(chat, meeting, s.User), Store.Pascal);
                    case "leave":
                        lock (store.Gate)
                        {
                            meeting.Active = false;
                        }
                        break;
                    case "quit":
                        lock (store.Gate)
                        {
                            meeting.Members.RemoveAll(g => string.Equals(g, s.User.Guid, StringComparison.OrdinalIgnoreCase));
                        }
                        break;
                    default:
                        return Results.NotFound();
                }
                store.RaiseMeetingCount(s.User);
                return Results.NoContent();
            }));

            api.MapPost("chats/uploadattachment/{**id}", async (HttpContext ctx, string id) =>
            {
                var session = store.SessionOf(ctx.Request);
                if (session == null)
                {
                    return Results.Unauthorized();
                }
                string chatId = ctx.Request.Headers["ChatId"], mimeType = ctx.Request.Headers["MimeType"];
                var chat = FindChat(store, session.User, chatId);
                if (chat == null)
                {
                    return Results.NotFound();
                }
                if (string.IsNullOrEmpty(mimeType) || !mimeType.Contains('/'))
                {
                    return Results.StatusCode((int)HttpStatusCode.NotAcceptable);
                }
                if (!store.Data.ImAttachmentsAllow)
                {
                    return Results.StatusCode((int)HttpStatusCode.ServiceUnavailable);
                }
                using var buffer = new MemoryStream();
                await ctx.Request.Body.CopyToAsync(buffer);
                if (buffer.Length > store.Data.ImAttachmentsMaxSize * 1024L * 1024)
                {
                    return Results.StatusCode((int)HttpStatusCode.InternalServerError);
                }
                string message = FromBase64(ctx.Request.Headers["Message"]);
                string attachmentId = store.NewId("A");
                var chatMessage = new ChatMessage { Id = store.NewId("M"), From = session.User.Guid, Text = message, AttachmentId = attachmentId };
                lock (store.Gate)
                {
                    store.Data.Attachments[attachmentId] = new Attachment { MimeType = mimeType, Data = Convert.ToBase64String(buffer.ToArray()) };
                    chat.Messages.Add(chatMessage);
                }
                store.Log($"attachment {attachmentId} ({mimeType}, {buffer.Length} bytes, upload id {id}) into chat {chat.Id}");
                phone.ChatMessagePosted(chat, chatMessage, session.User);
                ctx.Response.Headers["AttachmentId"] = attachmentId;
                return Results.Ok();
            });

            #endregion

            #region Push notifications and presence

            api.MapMethods("pushnotifications/{action}/{platform}", new[] { "PUT", "DELETE" }, async (HttpContext ctx, string action, string platform) =>
            {
                var session = store.SessionOf(ctx.Request);
                if (session == null)
                {
                    return Results.Unauthorized();
                }
                var body = await Body(ctx.Request) as JsonObject;
                string id = body?["subscriptionId"]?.ToString() ?? body?["SubscriptionId"]?.ToString();
                if (body == null || string.IsNullOrEmpty(id))
                {
                    return Results.BadRequest();
                }
                lock (store.Gate)
                {
                    switch (action.ToLowerInvariant())
                    {
                        case "register":
                        case "setmessagetypes":
                            body["platform"] = platform;
                            session.User.PushSubscriptions[id] = body;
                            break;
                        case "unregister":
                            if (!session.User.PushSubscriptions.Remove(id))
                            {
                                return Results.NotFound();
                            }
                            break;
                        default:
                            return Results.NotFound();
                    }
                }
                store.Log($"push {action} {platform} {id} by {session.User.UserName}");
                return Results.NoContent();
            });

            api.MapPost("presence/setbypattern", async (HttpContext ctx) =>
            {
                var session = store.SessionOf(ctx.Request);
                var cookies = Store.Cookies(ctx.Request);
                if (session == null && cookies.TryGetValue(Store.CookieCredentials, out var credentials) && cookies.TryGetValue(Store.CookieClientId, out var clientId))
                {
                    try
                    {
                        var user = store.CheckCredentials(credentials);
                        session = user == null ? null : store.Login(clientId, user);
                    }
                    catch (UnauthorizedAccessException)
                    {
                    }
                }
                if (session == null)
                {
                    return Results.Unauthorized();
                }
                string pattern = (await Body(ctx.Request))?["aupAppointmentPatternName"]?.ToString();
                if (pattern == null || !store.Data.Patterns.Contains(pattern, StringComparer.OrdinalIgnoreCase))
                {
                    return Results.BadRequest();
                }
                phone.SetPresence(session.User, PatternState(pattern), pattern);
                return Results.NoContent();
            });

            #endregion
        }

        #region Helpers

        /// <summary>PresenceState for a presence pattern: Available 1, Pause → BeRightBack 3, Unavailable 6, other → DoNotDisturb 5.</summary>
        public static int PatternState(string pattern) => pattern.ToLowerInvariant() switch
        {
            "available" => 1,
            "pause" => 3,
            "unavailable" => 6,
            _ => 5
        };

        public static string WebClientApiUrl(HttpContext ctx) => $"{ctx.Request.Scheme}://{ctx.Request.Host}/WebClientApi";

        static IResult WithSession(Store store, HttpContext ctx, Func<Session, IResult> action)
        {
            var session = store.SessionOf(ctx.Request);
            return session == null ? Results.Unauthorized() : action(session);
        }

        /// <summary>Ids in paths are standard Base64 of UTF-8 (a '/' may be part of it).</summary>
        public static string Decode(string id)
        {
            string decoded = FromBase64(id);
            return decoded ?? id;
        }

        static string FromBase64(string value)
        {
            try
            {
                return string.IsNullOrEmpty(value) ? value : Encoding.UTF8.GetString(Convert.FromBase64String(value));
            }
            catch (FormatException)
            {
                return null;
            }
        }

        public static Chat FindChat(Store store, User user, string id)
        {
            return id == null ? null : store.ChatsOf(user).FirstOrDefault(c => c.Id == id || c.SessionId == id || (c.ConferenceDbGuid != null && c.ConferenceDbGuid == id));
        }

        public static Meeting FindMeeting(Store store, User user, string id)
        {
            return id == null ? null : store.MeetingsOf(user).FirstOrDefault(m => m.Id == id || m.ConferenceDbGuid == id || m.ChatId == id);
        }

        /// <summary>Reads a body sent as "=&lt;urlencoded JSON&gt;" form data (the app's Web-API idiom) or as plain JSON.</summary>
        public static async Task<JsonNode> Body(HttpRequest request)
        {
            using var reader = new StreamReader(request.Body, Encoding.UTF8);
            string text = await reader.ReadToEndAsync();
            if (request.ContentType?.StartsWith("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase) == true)
            {
                var pair = text.Split('&').FirstOrDefault(p => p.StartsWith("=")) ?? text;
                text = WebUtility.UrlDecode(pair.StartsWith("=") ? pair[1..] : pair);
            }
            try
            {
                return string.IsNullOrWhiteSpace(text) ? null : JsonNode.Parse(text);
            }
            catch (System.Text.Json.JsonException)
            {
                return null;
            }
        }

        #endregion
    }
}
