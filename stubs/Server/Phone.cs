// Stand-in of the company server: the telephony side (softphone calls driven by the REST calls, desk-phone calls, presence, chat delivery) and the SignalR hub /softphoneMobileHub that reports it.
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.SignalR;

namespace SoldeTor.StubServer
{
    /// <summary>An error the WebClientApi answers as HTTP status with {"detail": "&lt;EnumName&gt;"}.</summary>
    public class ApiError : Exception
    {
        public readonly int Status;

        public ApiError(string detail, int status = 400) : base(detail)
        {
            Status = status;
        }
    }

    public class Call
    {
        public Guid Id = Guid.NewGuid();
        public User User;
        public Guid Device;
        public bool Inbound;
        public bool Softphone = true;
        public string Number, PartnerName, PartnerContactId;
        public int State;
        public long Caps;
        public long TimeConnected;
        public bool WasConnected;
        public string Offer, RemoteSdp;
        public Guid PendingEvent;
        public readonly List<string> Log = new();
    }

    /// <summary>The hub the app's EventHub connects to. Connections join "user:&lt;guid&gt;" on connect and "dev:&lt;deviceGuid&gt;" on AddConnectionToSessionGuidGroup.</summary>
    public class SoftphoneMobileHub : Hub
    {
        readonly Store store;
        readonly Phone phone;

        public SoftphoneMobileHub(Store store, Phone phone)
        {
            this.store = store;
            this.phone = phone;
        }

        public override async Task OnConnectedAsync()
        {
            var token = store.TokenOf(Context.GetHttpContext());
            if (token == null)
            {
                Context.Abort();
                return;
            }
            await Groups.AddToGroupAsync(Context.ConnectionId, Phone.UserGroup(token.User));
            store.Log($"hub connection {Context.ConnectionId} of {token.User.UserName}");
        }

        public async Task AddConnectionToSessionGuidGroup(Guid deviceGuid)
        {
            await Groups.AddToGroupAsync(Context.ConnectionId, Phone.DeviceGroup(deviceGuid));
            lock (store.Gate)
            {
                phone.JoinedDevices.Add(deviceGuid);
            }
            store.Log($"hub connection {Context.ConnectionId} joins device {deviceGuid}");
        }
    }

    public class Phone
    {
        #region CallState / CallStateCapability values (013 ClientApiDtos)

        public const int Dialing = 1, Signalling = 2, Connected = 3, OnHold = 4, Idle = 5, Busy = 7, Disconnected = 9, Failed = 10;
        const long CanDrop = 2, CanAnswer = 4, CanRedirect = 8, CanBlindTransfer = 16, CanHold = 32, CanUnhold = 64, CanStartConsultation = 128, CanSwapHold = 256, CanConsultationTransfer = 512;
        const long ConnectedCaps = CanDrop | CanHold | CanBlindTransfer | CanStartConsultation;

        #endregion

        readonly Store store;
        public IHubContext<SoftphoneMobileHub> Hub;
        public readonly Dictionary<Guid, Call> Calls = new();
        /// <summary>Open softphones: (user guid, device guid) → last keep-alive.</summary>
        public readonly Dictionary<(string, Guid), DateTime> Softphones = new();
        Task sendChain = Task.CompletedTask;
        readonly object sendLock = new();

        public Phone(Store store)
        {
            this.store = store;
        }

        public static string UserGroup(User user) => "user:" + user.Guid.ToLowerInvariant();
        public static string DeviceGroup(Guid device) => "dev:" + device.ToString();

        #region Sending

        /// <summary>Sends hub messages in the order they were asked for, each batch after an optional delay.</summary>
        void Enqueue(int delayMs, params (string Group, string Method, object Payload)[] messages)
        {
            lock (sendLock)
            {
                sendChain = sendChain.ContinueWith(async _ =>
                {
                    if (delayMs > 0)
                    {
                        await Task.Delay(delayMs);
                    }
                    foreach (var (group, method, payload) in messages)
                    {
                        try
                        {
                            await Hub.Clients.Group(group).SendAsync(method, payload);
                            store.Log($"hub {method} -> {group}");
                        }
                        catch (Exception e)
                        {
                            store.Log($"hub {method} failed: {e.Message}");
                        }
                    }
                }).Unwrap();
            }
        }

        void Later(int delayMs, Action action) =>
            _ = Task.Delay(delayMs).ContinueWith(_ =>
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    store.Log("timer failed: " + e.Message);
                }
            });

        /// <summary>Device groups a hub connection has joined.</summary>
        public readonly HashSet<Guid> JoinedDevices = new();

        /// <summary>Answers a health ping; before the device's connection has joined its group the user's connections get it.</summary>
        public void Pong(User user, Guid device)
        {
            bool joined;
            lock (store.Gate)
            {
                joined = JoinedDevices.Contains(device);
            }
            Enqueue(0, (joined ? DeviceGroup(device) : UserGroup(user), "Pong", DateTime.UtcNow.ToString("O")));
        }

        JsonArray StunTurnServers => new(store.Data.StunTurnServers.Select(s => (JsonNode)s.DeepClone()).ToArray());

        object StateEvent(Call c) => new { UserGuid = c.User.Guid, CallGuid = c.Id.ToString(), c.State, CallStateCapabilities = c.Caps, c.TimeConnected };

        public object CallDto(Call c) => new
        {
            CallGuid = c.Id.ToString(), c.State, c.PartnerName, PartnerNumber = c.Number, c.TimeConnected, CallStateCapabilities = c.Caps, c.PartnerContactId
        };

        object PartnerEvent(Call c) => new { UserGuid = c.User.Guid, CallGuid = c.Id.ToString(), c.PartnerName, PartnerNumber = c.Number, c.PartnerContactId };

        #endregion

        #region Call state

        Call NewCall(User user, Guid device, bool inbound, string number, int state, long caps)
        {
            var contact = store.ContactByNumber(number);
            var call = new Call { User = user, Device = device, Inbound = inbound, Number = number, PartnerName = contact?.Name ?? number, PartnerContactId = contact?.Guid, State = state, Caps = caps };
            lock (store.Gate)
            {
                Calls[call.Id] = call;
            }
            store.Log($"call {call.Id} {(inbound ? "from" : "to")} {number} for {user.UserName}");
            return call;
        }

        void SetState(Call c, int state, long caps)
        {
            lock (store.Gate)
            {
                c.State = state;
                c.Caps = caps;
                if (state == Connected && !c.WasConnected)
                {
                    c.WasConnected = true;
                    c.TimeConnected = Store.EpochMs(DateTime.UtcNow);
                }
            }
            store.Log($"call {c.Id} state {state}");
            if (c.Softphone)
            {
                Enqueue(0, (UserGroup(c.User), "CallStateChanged", StateEvent(c)));
            }
        }

        /// <summary>Ends a call: the final state goes out, the call leaves the line and lands in the journal.</summary>
        void End(Call c, int finalState)
        {
            lock (store.Gate)
            {
                if (!Calls.Remove(c.Id))
                {
                    return;
                }
            }
            SetState(c, finalState, 0);
            int journalState = c.Inbound ? (c.WasConnected ? 1 : 2) : (c.WasConnected ? 81 : 82);
            store.AddJournal(c.User, "Call", c.Number, journalState, c.Inbound && !c.WasConnected, c.PartnerName);
        }

        public Call Find(Token t, string callGuid)
        {
            lock (store.Gate)
            {
                return Guid.TryParse(callGuid, out var id) && Calls.TryGetValue(id, out var c) && c.User == t.User ? c : null;
            }
        }

        public Call Require(Token t, string callGuid) => Find(t, callGuid) ?? throw new ApiError("CallNotFound");

        static bool IsNumber(string number) => !string.IsNullOrWhiteSpace(number) && Store.Digits(number).Length > 0 && number.All(ch => char.IsDigit(ch) || "+*# -/()".Contains(ch));

        public List<Call> CallsOf(User user)
        {
            lock (store.Gate)
            {
                return Calls.Values.Where(c => c.User == user).ToList();
            }
        }

        #endregion

        #region Softphone

        public bool IsOpen(Token t)
        {
            lock (store.Gate)
            {
                return Softphones.ContainsKey((t.User.Guid, t.Device));
            }
        }

        public void OpenSoftphone(Token t, bool open)
        {
            lock (store.Gate)
            {
                if (open)
                {
                    Softphones[(t.User.Guid, t.Device)] = DateTime.UtcNow;
                }
                else
                {
                    Softphones.Remove((t.User.Guid, t.Device));
                }
            }
            Enqueue(0, (DeviceGroup(t.Device), "SoftphoneStateChanged", new { UserGuid = t.User.Guid, SessionGuid = t.Device.ToString(), SoftphoneState = open ? 1 : 0 }));
        }

        public void KeepAlive(Token t)
        {
            lock (store.Gate)
            {
                if (!Softphones.ContainsKey((t.User.Guid, t.Device)))
                {
                    throw new ApiError("SoftphoneNotFound");
                }
                Softphones[(t.User.Guid, t.Device)] = DateTime.UtcNow;
            }
        }

        public void Reset(User user)
        {
            foreach (var c in CallsOf(user))
            {
                End(c, Disconnected);
            }
            lock (store.Gate)
            {
                foreach (var key in Softphones.Keys.Where(k => k.Item1 == user.Guid).ToList())
                {
                    Softphones.Remove(key);
                }
            }
        }

        #endregion

        #region Outgoing call (dial → NewCallCreated, OutgoingCallInitialized; offer → SdpReceived; confirm → Connected)

        public Guid Dial(Token t, string number, string clientRequestGuid)
        {
            if (!IsOpen(t))
            {
                throw new ApiError("SoftphoneNotInService");
            }
            if (!IsNumber(number))
            {
                throw new ApiError("InvalidCallNumber");
            }
            var c = NewCall(t.User, t.Device, false, number, Dialing, CanDrop);
            c.PendingEvent = Guid.NewGuid();
            string user = c.User.Guid, call = c.Id.ToString(), device = t.Device.ToString();
            Enqueue(20,
                (UserGroup(c.User), "NewCallCreated", new { UserGuid = user, CallGuid = call, SessionGuid = device, ClientRequestGuid = clientRequestGuid, PartnerNumber = number, State = Dialing, CallStateCapabilities = CanDrop }),
                (UserGroup(c.User), "OutgoingCallInitialized", new { UserGuid = user, EventGuid = c.PendingEvent.ToString(), CallGuid = call, SessionGuid = device, StunTurnServers }));
            return c.Id;
        }

        public void ReceiveOffer(Token t, JsonObject request)
        {
            var c = Require(t, Api.Str(request, "callGuid"));
            if (Api.Bool(request, "isError") || !Sdp.IsValid(Api.Str(request, "sdpData")))
            {
                c.Log.Add("offer failed: " + Api.Str(request, "error"));
                End(c, Failed);
                if (!Api.Bool(request, "isError"))
                {
                    throw new ApiError("Failed");
                }
                return;
            }
            c.RemoteSdp = Api.Str(request, "sdpData");
            Enqueue(0,
                (UserGroup(c.User), "CallPartnerChanged", PartnerEvent(c)),
                (UserGroup(c.User), "SdpReceived", new { UserGuid = c.User.Guid, EventGuid = Guid.NewGuid().ToString(), CallGuid = c.Id.ToString(), SessionGuid = c.Device.ToString(), SdpDataXcc = Sdp.Answer(c.RemoteSdp), EarlyMediaEnabled = false }));
        }

        /// <summary>The client took the answer: the called party rings and then takes the call (or is busy).</summary>
        public void ConfirmSdp(Token t, JsonObject request)
        {
            var c = Require(t, Api.Str(request, "callGuid"));
            if (Api.Bool(request, "isError"))
            {
                c.Log.Add("sdp failed: " + Api.Str(request, "error"));
                End(c, Failed);
                return;
            }
            if (c.Inbound)
            {
                return;
            }
            bool busy = store.Data.BusyNumbers.Any(n => Store.Digits(n) == Store.Digits(c.Number));
            Later(store.Data.AnswerDelayMs, () =>
            {
                if (c.State != Dialing || Find(t, c.Id.ToString()) == null)
                {
                    return;
                }
                if (busy)
                {
                    End(c, Busy);
                }
                else
                {
                    SetState(c, Connected, ConnectedCaps);
                }
            });
        }

        #endregion

        #region Incoming call (ring → CallStateChanged Signalling, CallPartnerChanged, EarlySdpReceived; answer → IncomingCallInitialized; answer SDP → Connected)

        /// <summary>Rings the user's open softphones with a call from a number; with none open the call is missed.</summary>
        public string Ring(User user, string number, string name)
        {
            bool open;
            lock (store.Gate)
            {
                open = Softphones.Keys.Any(k => k.Item1 == user.Guid);
            }
            if (!open)
            {
                store.AddJournal(user, "Call", number, 2, true, name ?? store.ContactByNumber(number)?.Name);
                return "no softphone open: missed call logged";
            }
            var c = NewCall(user, Guid.Empty, true, number, Signalling, CanAnswer | CanDrop | CanRedirect);
            if (!string.IsNullOrEmpty(name) && c.PartnerContactId == null)
            {
                c.PartnerName = name;
            }
            c.Offer = Sdp.Offer();
            Enqueue(0,
                (UserGroup(user), "CallStateChanged", StateEvent(c)),
                (UserGroup(user), "CallPartnerChanged", PartnerEvent(c)),
                (UserGroup(user), "EarlySdpReceived", new { UserGuid = user.Guid, CallGuid = c.Id.ToString(), SdpDataXcc = c.Offer, StunTurnServers }));
            Later(60000, () =>
            {
                if (c.State == Signalling && c.Device == Guid.Empty)
                {
                    End(c, Disconnected);
                }
            });
            return "ringing, call " + c.Id;
        }

        public void Answer(Token t, string callGuid)
        {
            var c = Require(t, callGuid);
            if (!IsOpen(t))
            {
                throw new ApiError("SoftphoneNotInService");
            }
            lock (store.Gate)
            {
                if (!c.Inbound)
                {
                    throw new ApiError("InvalidCallStateCapability");
                }
                if (c.State != Signalling || c.Device != Guid.Empty)
                {
                    throw new ApiError("CallAlreadyAccepted");
                }
                c.Device = t.Device;
                c.Caps = CanDrop;
                c.PendingEvent = Guid.NewGuid();
            }
            Enqueue(0, (UserGroup(c.User), "IncomingCallInitialized", new
            {
                UserGuid = c.User.Guid, EventGuid = c.PendingEvent.ToString(), CallGuid = c.Id.ToString(), SessionGuid = t.Device.ToString(), SdpDataXcc = c.Offer, StunTurnServers
            }));
        }

        public void ReceiveAnswer(Token t, JsonObject request)
        {
            var c = Require(t, Api.Str(request, "callGuid"));
            if (Api.Str(request, "eventGuid") != c.PendingEvent.ToString())
            {
                throw new ApiError("Failed");
            }
            if (Api.Bool(request, "isError") || !Sdp.IsValid(Api.Str(request, "sdpData")))
            {
                c.Log.Add("answer failed: " + Api.Str(request, "error"));
                End(c, Failed);
                return;
            }
            c.RemoteSdp = Api.Str(request, "sdpData");
            SetState(c, Connected, ConnectedCaps);
        }

        #endregion

        #region Call control

        public void Drop(Token t, string callGuid) => End(Require(t, callGuid), Disconnected);

        public int Hold(Token t, string callGuid, bool hold)
        {
            var c = Find(t, callGuid);
            if (c == null)
            {
                return 4;
            }
            if (c.State != (hold ? Connected : OnHold))
            {
                return 5;
            }
            if (hold)
            {
                SetState(c, OnHold, CanDrop | CanUnhold | (CallsOf(t.User).Count > 1 ? CanSwapHold | CanConsultationTransfer : 0));
            }
            else
            {
                SetState(c, Connected, ConnectedCaps);
            }
            return 0;
        }

        public int SwapHold(Token t, string onHoldGuid, string connectedGuid)
        {
            Call onHold = Find(t, onHoldGuid), connected = Find(t, connectedGuid);
            int result = onHold == null ? 4 : connected == null ? 5 : onHold.State != OnHold ? 6 : connected.State != Connected ? 7 : 0;
            if (result == 0)
            {
                SetState(connected, OnHold, CanDrop | CanUnhold | CanSwapHold | CanConsultationTransfer);
                SetState(onHold, Connected, ConnectedCaps | CanSwapHold);
            }
            return result;
        }

        /// <summary>Blind transfer (a connected or held call) or redirect (a ringing incoming call) to another number.</summary>
        public int Transfer(Token t, string callGuid, string destination, bool redirect)
        {
            var c = Find(t, callGuid);
            if (c == null)
            {
                return 4;
            }
            bool allowed = redirect ? c.Inbound && c.State == Signalling : c.State is Connected or OnHold;
            if (!allowed)
            {
                return 5;
            }
            if (!IsNumber(destination))
            {
                return 6;
            }
            c.Log.Add((redirect ? "redirected to " : "transferred to ") + destination);
            End(c, Disconnected);
            return 0;
        }

        public (int Result, string Consultation) StartConsultation(Token t, string callGuid, string destination)
        {
            var c = Find(t, callGuid);
            if (c == null)
            {
                return (4, null);
            }
            if (c.State is not (Connected or OnHold))
            {
                return (5, null);
            }
            if (!IsNumber(destination))
            {
                return (6, null);
            }
            if (c.State == Connected)
            {
                SetState(c, OnHold, CanDrop | CanUnhold | CanSwapHold | CanConsultationTransfer);
            }
            return (0, Dial(t, destination, Guid.Empty.ToString()).ToString());
        }

        public int ConsultationTransfer(Token t, string onHoldGuid, string consultationGuid)
        {
            Call onHold = Find(t, onHoldGuid), consultation = Find(t, consultationGuid);
            int result = onHold == null ? 4 : consultation == null ? 5 : onHold.State != OnHold ? 6 : consultation.State is not (Connected or Dialing) ? 7 : 0;
            if (result == 0)
            {
                onHold.Log.Add("transferred to " + consultation.Number);
                End(onHold, Disconnected);
                End(consultation, Disconnected);
            }
            return result;
        }

        public void SetCallState(Token t, string callGuid, int state)
        {
            var c = Require(t, callGuid);
            if (state is Disconnected or Idle or Failed)
            {
                End(c, state);
            }
            else
            {
                SetState(c, state, state switch { Connected => ConnectedCaps, OnHold => CanDrop | CanUnhold, _ => c.Caps });
            }
        }

        /// <summary>The tester hangs up on the far side.</summary>
        public bool RemoteHangup(string callGuid)
        {
            Call c;
            lock (store.Gate)
            {
                c = Guid.TryParse(callGuid, out var id) && Calls.TryGetValue(id, out var x) ? x : null;
            }
            if (c == null)
            {
                return false;
            }
            End(c, Disconnected);
            return true;
        }

        #endregion

        #region Desk-phone calls (SendCommand Dial / Hangup through the active device)

        public bool DeskDial(User user, string number)
        {
            if (!IsNumber(number))
            {
                return false;
            }
            var c = NewCall(user, Guid.Empty, false, number, Dialing, CanDrop);
            c.Softphone = false;
            bool busy = store.Data.BusyNumbers.Any(n => Store.Digits(n) == Store.Digits(number));
            Later(store.Data.AnswerDelayMs, () =>
            {
                if (busy)
                {
                    End(c, Busy);
                }
                else if (c.State == Dialing)
                {
                    SetState(c, Connected, ConnectedCaps);
                }
            });
            return true;
        }

        public bool DeskHangup(User user)
        {
            var c = CallsOf(user).LastOrDefault(x => !x.Softphone);
            if (c == null)
            {
                return false;
            }
            End(c, Disconnected);
            return true;
        }

        #endregion

        #region Presence, devices and chats

        public void SetPresence(Contact contact, int state, string info)
        {
            List<(User, ulong)> subscribers;
            lock (store.Gate)
            {
                contact.Presence.State = state;
                contact.Presence.Info = info ?? "";
                subscribers = store.PresenceSubscriptions.Where(s => string.Equals(s.Value.Observed, contact.Guid, StringComparison.OrdinalIgnoreCase)).Select(s => (s.Value.Subscriber, s.Key)).ToList();
            }
            store.Log($"presence of {contact.Name}: {state} {info}");
            foreach (var (subscriber, id) in subscribers)
            {
                Enqueue(0, (UserGroup(subscriber), "PresenceChanged", new { UserGuid = contact.Guid, SubscriptionId = id, PresenceItem = contact.Presence }));
            }
        }

        public void ActiveDeviceChanged(User user) =>
            Enqueue(0, (UserGroup(user), "ActiveDeviceChanged", new { AffectedUsers = new[] { user.Guid } }));

        /// <summary>Tells every member of the chat about a new message; for the receivers it is also a new journal entry.</summary>
        public void ChatMessagePosted(Chat chat, ChatMessage message, User sender)
        {
            List<User> members;
            lock (store.Gate)
            {
                members = store.Data.Users.Where(u => chat.Members.Contains(u.Guid, StringComparer.OrdinalIgnoreCase)).ToList();
            }
            foreach (var member in members)
            {
                store.Raise(member, "ChatMessagesChanged", new { ChatId = chat.Id, Messages = new[] { store.MessageDto(message, member) } });
                if (member == sender || message.IsSystemMessage)
                {
                    continue;
                }
                JournalItem entry;
                lock (store.Gate)
                {
                    entry = member.Journal.FirstOrDefault(j => j.Type == "Chat" && j.Number == chat.Id);
                    if (entry != null)
                    {
                        entry.New = entry.Unread = true;
                        entry.Time = DateTime.UtcNow;
                    }
                }
                if (entry == null)
                {
                    store.AddJournal(member, "Chat", chat.Id, chat.IsMUC ? 301 : 300, true, chat.Subject ?? store.ContactByGuid(message.From)?.Name);
                }
                else
                {
                    store.RaiseJournalCounts(member);
                }
            }
        }

        #endregion
    }
}
