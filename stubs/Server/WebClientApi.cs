// Stand-in of the company server: the WebClientApi /WebClientApi/api/v1.0/{configuration,user,softphone,contact,presence,health} that 013's Refit interfaces call.
using System.Text.Json.Nodes;

namespace SoldeTor.StubServer
{
    public static class Api
    {
        #region Request helpers (camelCase JSON bodies, enums as camelCase names or numbers)

        static JsonNode Get(JsonObject o, string name) =>
            o?.FirstOrDefault(p => string.Equals(p.Key, name, StringComparison.OrdinalIgnoreCase)).Value;

        public static string Str(JsonObject o, string name) => Get(o, name) is JsonValue v ? v.ToString() : null;

        public static bool Bool(JsonObject o, string name) => Get(o, name) is JsonValue v && v.TryGetValue(out bool b) && b;

        public static int Enum(JsonObject o, string name, string[] names)
        {
            var v = Get(o, name) as JsonValue;
            if (v == null)
            {
                return 0;
            }
            if (v.TryGetValue(out int n))
            {
                return n;
            }
            int i = Array.FindIndex(names, x => string.Equals(x, v.ToString(), StringComparison.OrdinalIgnoreCase));
            return i >= 0 ? i : int.TryParse(v.ToString(), out n) ? n : throw new ApiError("Failed");
        }

        static readonly string[] CallStates = { "unknown", "dialing", "signalling", "connected", "onHold", "idle", "new", "busy", "dialtone", "disconnected", "failed" };
        static readonly string[] ForwardingTypes = { "off", "doNotDisturb", "allCalls", "internalCalls", "externalCalls" };

        #endregion

        public static void Map(WebApplication app, Store store, Phone phone)
        {
            var api = app.MapGroup("/WebClientApi/api/v1.0");

            void Handle(string verb, string path, bool secured, Func<Token, JsonObject, HttpRequest, object> handler) =>
                api.MapMethods(path, new[] { verb }, async (HttpContext ctx) =>
                {
                    var token = store.TokenOf(ctx);
                    if (secured && token == null)
                    {
                        ctx.Response.Headers.WWWAuthenticate = "Bearer";
                        return Results.Problem(statusCode: 401, detail: "Unauthorized");
                    }
                    var body = verb == "POST" ? await WebAppApi.Body(ctx.Request) as JsonObject ?? new JsonObject() : new JsonObject();
                    try
                    {
                        var result = handler(token, body, ctx.Request);
                        return result as IResult ?? (result == null ? Results.Ok() : Results.Json(result));
                    }
                    catch (ApiError e)
                    {
                        store.Log($"{path}: {e.Status} {e.Message}");
                        return Results.Problem(statusCode: e.Status, detail: e.Message);
                    }
                });
            void Post(string path, Func<Token, JsonObject, object> handler) => Handle("POST", path, true, (t, b, _) => handler(t, b));
            void Get(string path, Func<Token, HttpRequest, object> handler) => Handle("GET", path, true, (t, _, r) => handler(t, r));

            #region configuration, user, health

            Handle("GET", "configuration/getversioninfo", false, (_, _, _) =>
                new { Result = 0, CurrentGarveNixServerVersion = store.Data.ServiceVersion, SupportedApiVersions = new[] { "1.0" } });
            Handle("GET", "configuration/getCollaborationSection", false, (_, _, _) => store.Data.CollaborationSection);

            Handle("POST", "user/authenticateMobileClient", false, (_, body, _) =>
            {
                var user = store.UserByName(Str(body, "accountName") ?? "");
                if (user == null || user.Guid == Str(body, "accountName") || user.Password != Str(body, "password"))
                {
                    throw new ApiError("Failed");
                }
                var token = store.IssueToken(user, Guid.TryParse(Str(body, "clientGuid"), out var device) ? device : Guid.Empty);
                store.Log($"WebClientApi token for {user.UserName} (device {token.Device})");
                return new
                {
                    Result = 0, TokenData = TokenData(token), SessionGuid = token.Device.ToString(),
                    UserData = new
                    {
                        user.Guid, Token = token.Value, IsGuest = false, user.Language, user.UserName, DisplayName = user.Name, user.FirstName, user.LastName,
                        CompanyName = user.Company, CompanyAddressCity = user.City, user.Department, PhoneNumberOffice = user.CompanyNumber,
                        PhoneNumberMobile = user.MobileNumber, PhoneNumberPrivate = user.PrivateNumber, EmailOffice = user.Email
                    }
                };
            });
            Handle("POST", "user/refreshToken", false, (_, body, _) =>
                TokenData(store.Refresh(Str(body, "refreshToken")) ?? throw new ApiError("Failed")));
            Handle("GET", "user/getSessionGuid", false, (_, _, _) => Guid.NewGuid());

            Get("health/ping", (t, r) =>
            {
                phone.Pong(t.User, Guid.TryParse(r.Query["sessionGuid"], out var device) ? device : t.Device);
                return null;
            });
            Get("health/check", (_, _) => null);

            #endregion

            #region softphone: line and calls

            Post("softphone/openSoftphoneForMobile", (t, _) =>
            {
                phone.OpenSoftphone(t, true);
                return new { Result = 0, SoftphoneState = 1 };
            });
            Post("softphone/closeSoftphone", (t, _) =>
            {
                phone.OpenSoftphone(t, false);
                return null;
            });
            Post("softphone/closeAllSoftphones", (t, _) =>
            {
                phone.Reset(t.User);
                return null;
            });
            Post("softphone/resetUser", (t, _) =>
            {
                phone.Reset(t.User);
                return new { Result = 0 };
            });
            Post("softphone/keepSoftphoneAlive", (t, _) =>
            {
                phone.KeepAlive(t);
                return null;
            });
            Get("softphone/getSoftphoneState", (t, _) => new { Result = 0, SoftphoneState = phone.IsOpen(t) ? 1 : 0 });
            Post("softphone/confirmPingReceived", (_, _) => null);

            Post("softphone/dial", (t, b) => new { Result = 0, CallGuid = phone.Dial(t, Str(b, "number"), Str(b, "clientRequestGuid")).ToString() });
            Post("softphone/drop", (t, b) =>
            {
                phone.Drop(t, Str(b, "callGuid"));
                return null;
            });
            Post("softphone/answer", (t, b) =>
            {
                phone.Answer(t, Str(b, "callGuid"));
                return null;
            });
            Post("softphone/sendWebRtcOffer", (t, b) =>
            {
                phone.ReceiveOffer(t, b);
                return null;
            });
            Post("softphone/sendWebRtcAnswer", (t, b) =>
            {
                phone.ReceiveAnswer(t, b);
                return null;
            });
            Post("softphone/confirmSdpReceived", (t, b) =>
            {
                phone.ConfirmSdp(t, b);
                return null;
            });
            Post("softphone/setCallState", (t, b) =>
            {
                phone.SetCallState(t, Str(b, "callGuid"), Enum(b, "state", CallStates));
                return null;
            });
            Post("softphone/startSdpRenegotiation", (t, b) =>
            {
                phone.Require(t, Str(b, "callGuid"));
                string offer = Str(b, "sdpData");
                return Sdp.IsValid(offer) ? new { Result = 0, SdpDataXcc = Sdp.Answer(offer) } : new { Result = 1, SdpDataXcc = (string)null };
            });
            Post("softphone/addCallLogEntry", (t, b) =>
            {
                phone.Require(t, Str(b, "callGuid")).Log.Add(Str(b, "logEntry"));
                return null;
            });
            Get("softphone/getCall", (t, r) =>
            {
                var c = phone.Require(t, r.Query["CallGuid"]);
                return new { Result = 0, Call = phone.CallDto(c), SdpDataXcc = c.Inbound ? c.Offer : null, StunTurnServers = store.Data.StunTurnServers };
            });
            Get("softphone/getCalls", (t, _) => phone.CallsOf(t.User).Where(c => c.Softphone).Select(phone.CallDto).ToList());
            Get("softphone/getCallState", (t, r) => phone.Find(t, r.Query["CallGuid"])?.State ?? Phone.Idle);

            Post("softphone/hold", (t, b) => new { Result = phone.Hold(t, Str(b, "callGuid"), true) });
            Post("softphone/unhold", (t, b) => new { Result = phone.Hold(t, Str(b, "callGuid"), false) });
            Post("softphone/swapHold", (t, b) => new { Result = phone.SwapHold(t, Str(b, "callGuidOnHold"), Str(b, "callGuidConnected")) });
            Post("softphone/blindTransfer", (t, b) => new { Result = phone.Transfer(t, Str(b, "callGuid"), Str(b, "destinationNumber"), false) });
            Post("softphone/redirect", (t, b) => new { Result = phone.Transfer(t, Str(b, "callGuid"), Str(b, "destinationNumber"), true) });
            Post("softphone/startConsultation", (t, b) =>
            {
                var (result, consultation) = phone.StartConsultation(t, Str(b, "callGuid"), Str(b, "destinationNumber"));
                return new { Result = result, CallGuidConsultation = consultation };
            });
            Post("softphone/consultationTransfer", (t, b) => new { Result = phone.ConsultationTransfer(t, Str(b, "callGuidOnHold"), Str(b, "callGuidConsultation")) });

            Post("softphone/registerPushSubscription", (t, b) => PushSubscription(store, t.User, b, true));
            Post("softphone/unregisterPushSubscription", (t, b) => PushSubscription(store, t.User, b, false));

            #endregion

            #region softphone: devices, forwardings, parallel ringing

            Get("softphone/getActiveTelephonyDevice", (t, _) =>
            {
                lock (store.Gate)
                {
                    var device = t.User.Devices.FirstOrDefault(d => d.VirtualLineId == t.User.ActiveDevice);
                    if (device == null)
                    {
                        return new { Result = 5, Device = (object)null, CallForwardingFirst = (object)null, CallForwardingSecond = (object)null, DeviceArrows = 0 };
                    }
                    var active = device.Forwardings.Where(f => f.IsActive).ToList();
                    return new
                    {
                        Result = 0, Device = DeviceDto(device), CallForwardingFirst = ForwardingDto(active.FirstOrDefault() ?? new Forwarding()),
                        CallForwardingSecond = active.Count > 1 ? ForwardingDto(active[1]) : null, DeviceArrows = t.User.Devices.Count > 1 ? 0 : 1
                    };
                }
            });
            Get("softphone/getTelephonyDevices", (t, _) =>
            {
                lock (store.Gate)
                {
                    var active = t.User.Devices.FirstOrDefault(d => d.VirtualLineId == t.User.ActiveDevice);
                    return new { Result = 0, Devices = t.User.Devices.Select(DeviceDto).ToList(), ActiveDeviceId = active == null ? null : DeviceId(active) };
                }
            });
            Get("softphone/getCallForwardings", (t, r) =>
            {
                lock (store.Gate)
                {
                    var device = FindDevice(t.User, r.Query["DeviceId.VirtualLineId"], r.Query["DeviceId.Type"]);
                    if (device == null)
                    {
                        return new { Result = 2 };
                    }
                    // Off and Do not disturb are always offered, then the active number; the other numbers once as recent ones.
                    var choices = new[] { new Forwarding { IsActive = !device.Forwardings.Any(f => f.IsActive) }, new Forwarding { Type = 1, IsActive = device.Forwardings.Any(f => f.IsActive && f.Type == 1) } };
                    return new
                    {
                        Result = 0, CallForwardings = choices.Concat(device.Forwardings.Where(f => f.IsActive && f.Type >= 2)).Select(ForwardingDto).ToList(),
                        RecentCallForwardings = device.Forwardings.Where(f => !f.IsActive && f.Type >= 2).Select(ForwardingDto).ToList(),
                        CallForwardingFollowMeOn = new { Device = DeviceDto(device), IsActive = device.FollowMe },
                        CallForwardingFollowMeOff = new { Device = DeviceDto(device), IsActive = !device.FollowMe }
                    };
                }
            });
            Post("softphone/setCallForwarding", (t, b) =>
            {
                int type = Enum(b, "type", ForwardingTypes);
                string number = Str(b, "callNumber");
                lock (store.Gate)
                {
                    var device = FindDevice(t.User, b["deviceId"] as JsonObject);
                    if (device == null)
                    {
                        return new { Result = 2 };
                    }
                    if (type >= 2 && Store.Digits(number).Length == 0)
                    {
                        return new { Result = 4 };
                    }
                    device.Forwardings.ForEach(f => f.IsActive = false);
                    if (type != 0)
                    {
                        var forwarding = device.Forwardings.FirstOrDefault(f => f.Type == type && (type == 1 || f.CallNumber == number));
                        if (forwarding == null)
                        {
                            device.Forwardings.Add(forwarding = new Forwarding { Type = type, CallNumber = type == 1 ? null : number });
                        }
                        forwarding.IsActive = true;
                    }
                }
                phone.ActiveDeviceChanged(t.User);
                return new { Result = 0 };
            });
            Post("softphone/setCallForwardingFollowMe", (t, b) =>
            {
                lock (store.Gate)
                {
                    var device = FindDevice(t.User, b["deviceId"] as JsonObject);
                    if (device == null)
                    {
                        return new { Result = 2 };
                    }
                    device.FollowMe = Bool(b, "followMe");
                }
                phone.ActiveDeviceChanged(t.User);
                return new { Result = 0 };
            });
            Post("softphone/setActiveTelephonyDevice", (t, b) =>
            {
                lock (store.Gate)
                {
                    var device = FindDevice(t.User, b["deviceId"] as JsonObject);
                    if (device == null)
                    {
                        return new { Result = 2 };
                    }
                    if (phone.CallsOf(t.User).Count > 0)
                    {
                        return new { Result = 4 };
                    }
                    t.User.ActiveDevice = device.VirtualLineId;
                }
                phone.ActiveDeviceChanged(t.User);
                return new { Result = 0 };
            });
            Get("softphone/getParallelRinging", (t, _) => new { Result = 0, ParallelRingingEnabled = t.User.ParallelRinging });
            Post("softphone/setParallelRinging", (t, b) =>
            {
                t.User.ParallelRinging = Bool(b, "parallelRingingEnabled");
                return new { Result = 0 };
            });

            #endregion

            #region contact and presence

            Get("contact/getContactListLite", (t, _) =>
                new { Result = 0, ContactList = store.AllContacts.Select(ContactLite).ToList(), Timestamp = DateTime.UtcNow.ToString("O") });
            Get("contact/getContactItemLite", (t, r) =>
            {
                var contact = store.ContactByGuid(r.Query["ContactGuid"]);
                bool photo = string.Equals(r.Query["IncludePhoto"], "true", StringComparison.OrdinalIgnoreCase);
                return contact == null ? new { Result = 3 } : new { Result = 0, ContactItem = ContactLite(contact), Photo = photo ? contact.Photo : null };
            });
            Get("contact/getContactPhoto", (t, r) =>
            {
                var contact = store.ContactByGuid(r.Query["ContactGuid"]);
                if (contact == null)
                {
                    return new { Result = 3 };
                }
                string hash = Store.PhotoHash(contact.Photo);
                bool upToDate = hash != null && hash == r.Query["HashValue"];
                return new { Result = 0, IsUpToDate = upToDate, HasPhoto = hash != null, Photo = upToDate ? null : contact.Photo };
            });

            Post("presence/subscribePresence", (t, b) =>
            {
                var contact = store.ContactByGuid(Str(b, "observedUserGuid"));
                if (contact == null)
                {
                    return new { Result = 1 };
                }
                ulong id = store.NewSubscriptionId();
                lock (store.Gate)
                {
                    store.PresenceSubscriptions[id] = (t.User, contact.Guid);
                }
                return new { Result = 0, SubscriptionId = id, PresenceItem = contact.Presence };
            });
            Get("presence/unsubscribePresence", (t, r) =>
            {
                lock (store.Gate)
                {
                    bool known = ulong.TryParse(r.Query["SubscriptionId"], out var id) && store.PresenceSubscriptions.TryGetValue(id, out var s) && s.Subscriber == t.User;
                    return new { Result = known && store.PresenceSubscriptions.Remove(id) ? 0 : 3 };
                }
            });
            Get("presence/getCurrentPresence", (t, r) =>
            {
                lock (store.Gate)
                {
                    if (!ulong.TryParse(r.Query["SubscriptionId"], out var id) || !store.PresenceSubscriptions.TryGetValue(id, out var s) || s.Subscriber != t.User)
                    {
                        return new { Result = 3 };
                    }
                    return (object)new { Result = 0, PresenceItem = store.ContactByGuid(s.Observed)?.Presence };
                }
            });

            #endregion
        }

        #region DTO shapes

        static object TokenData(Token t) => new
        {
            Token = t.Value, TokenExpiresAt = Store.EpochMs(t.Expires), RefreshToken = t.Refresh, RefreshTokenExpiresAt = Store.EpochMs(t.RefreshExpires)
        };

        static object DeviceId(Device d) => new { d.VirtualLineId, d.Type };

        static object DeviceDto(Device d) => new { DeviceId = DeviceId(d), d.DeviceType, d.DisplayName, d.DisplayNumber };

        static object ForwardingDto(Forwarding f) => new
        {
            f.Type, CallNumberToDisplay = f.CallNumber, f.CallNumber, f.CallNumberType, f.IsActive, f.SpecialDisplayName
        };

        static object ContactLite(Contact c) => new
        {
            ContactGuid = c.Guid, IsUserContact = c is User, c.FirstName, c.LastName, DisplayName = c.Name, c.Company, c.Department, c.City,
            c.CompanyNumber, c.MobileNumber, c.PrivateNumber, c.OtherNumber, c.OtherNumber2, HasPhoto = !string.IsNullOrEmpty(c.Photo)
        };

        static Device FindDevice(User user, string virtualLineId, string type) =>
            user.Devices.FirstOrDefault(d => d.VirtualLineId == virtualLineId && (string.IsNullOrEmpty(type) || d.Type.ToString() == type));

        static Device FindDevice(User user, JsonObject deviceId) => deviceId == null ? null : FindDevice(user, Str(deviceId, "virtualLineId"), Str(deviceId, "type"));

        static object PushSubscription(Store store, User user, JsonObject body, bool register)
        {
            string id = Str(body, "subscriptionId");
            if (string.IsNullOrEmpty(id))
            {
                throw new ApiError("Failed");
            }
            lock (store.Gate)
            {
                if (register)
                {
                    user.PushSubscriptions["api:" + id] = body.DeepClone();
                }
                else if (!user.PushSubscriptions.Remove("api:" + id))
                {
                    throw new ApiError("Failed");
                }
            }
            store.Log($"push {(register ? "register" : "unregister")} (WebClientApi) {id} by {user.UserName}");
            return null;
        }

        #endregion
    }
}
