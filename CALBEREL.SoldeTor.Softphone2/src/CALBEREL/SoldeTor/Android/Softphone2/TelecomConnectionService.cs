using System;
using System.Collections.Concurrent;
using Android.App;
using Android.OS;
using Android.Telecom;
using CALBEREL.SoldeTor.Environment.Android;
using CALBEREL.SoldeTor.Environment.Core;
using CALBEREL.SoldeTor.Logging;
using SoldeTor.Softphone.Core.Engine;
using SoldeTor.Softphone.Core.Logging;
using Audio = CALBEREL.SoldeTor.Environment.Core.Audio;

namespace CALBEREL.SoldeTor.Android.Softphone2
{
    /// <summary>
    /// Android creates this service through the Telecom framework; the registered name must match
    /// the component name built for the phone account handle in TelecomSynchronizer.
    /// </summary>
    [Service(
			Name = "com.calberel.mxphoneconnect.TelecomConnectionService",
			Label = "GarveNixConnect Telecom")]

    public class TelecomConnectionService : ConnectionService
    {
        /// <summary>
        /// Key of the bundle entry that carries the softphone call Guid as a string, in both
        /// inbound and outbound connection requests.
        /// </summary>
        public const string ExtraCallId = "GARVENIX_CALL_ID";
        /// <summary>
        /// Static so that TelecomSynchronizer can remove or clear connections without holding a
        /// service instance. Only inbound connections are stored here.
        /// </summary>
        private static readonly ConcurrentDictionary<Guid, TelecomConnection> _telecomConnections = new ConcurrentDictionary<Guid, TelecomConnection>();
        private ICallService CallService { get; }
        private ILogWithLevel Log { get; }
        private IAudioDeviceSwitchManager AudioDeviceSwitchManager { get; }

		/// <summary>
		/// Parameterless constructor used when Android instantiates the service; it wires in the
		/// process-wide singletons.
		/// </summary>
		public TelecomConnectionService()
            : this(global::SoldeTor.Softphone.Core.Engine.CallService.Instance, (IAudioDeviceSwitchManager)Audio.Instance, LogSoftphone.Instance)
        {
        }

        /// <summary>
        /// Creates a new TelecomConnectionService.
        /// </summary>
        /// <param name="callService">Corresponding <see cref="CallService"/> that handles the VoIP calls.</param>
        /// <param name="log">Corresponding <see cref="Logger"/> that write application log messages.</param>
        public TelecomConnectionService(ICallService callService, IAudioDeviceSwitchManager adsm, ILogWithLevel log)
        {
            Log = log ?? throw new ArgumentNullException(nameof(log));
            CallService = callService ?? throw new ArgumentNullException(nameof(callService));
            AudioDeviceSwitchManager = adsm ?? throw new ArgumentNullException(nameof(adsm));

            Log.Info("TelecomConnectionService instance created.");
		}

        /// <summary>
		/// Called when an incoming connection is received. This event is generates by system when an incomming call arrives.
        /// This method associated with a <see cref="CallService"/> VoIP call and return a
        /// <see cref="TelecomConnection"/> object.
		/// </summary>
		/// <param name="account">The PhoneAccount used for the call, which is provided by the CS apps.</param>
		/// <param name="request">The ConnectionRequest given, which contains all relevant info for making the new connection.</param>
		/// <returns>TelecomConnection</returns>
		public override Connection OnCreateIncomingConnection(PhoneAccountHandle account, ConnectionRequest request)
        {
            try
            {
                // Extras may be null, and a missing or empty id makes the connection fail rather
                // than proceed without a matching call.
                var callIdText = request.Extras?.GetString(ExtraCallId);
                if (string.IsNullOrEmpty(callIdText))
                {
                    throw new Exception("No GARVENIX_CALL_ID found in ConnectionRequest");
                }

                // Guid.Parse throws on a malformed id; the catch below turns that into a failed
                // connection.
                Guid callId = Guid.Parse(callIdText);
                var call = CallService.Calls.Find(c => c.Id == callId);
                if (call == null)
                {
                    throw new Exception($"Call '{callId}' not found");
                }

                var connection = new TelecomConnection(request.Address, CallService, call, AudioDeviceSwitchManager, Log);

                Log.Info($"{nameof(TelecomConnection)} created for inbound call '{callId}'");

				// An indexer assignment, so a repeated request for the same call id replaces the
				// earlier entry without destroying it.
				_telecomConnections[callId] = connection;

                return connection;
			}
            catch (Exception exc)
            {
                Log.Error(exc);
                // Returning a failed connection instead of throwing lets Telecom reject the call
                // with the exception message as the disconnect reason.
                return Connection.CreateFailedConnection(new DisconnectCause(Causes.Error, exc.Message));
            }
		}

        /// <summary>
		/// Called when an incoming connection could not be created. Clean up anything we allocated
        /// for the incoming connection.
		/// </summary>
		/// <param name="connectionManagerPhoneAccount">The PhoneAccountHandle representing the Connection Manager.</param>
		/// <param name="request">The ConnectionRequest requested (with extras).</param>
		public override void OnCreateIncomingConnectionFailed(PhoneAccountHandle connectionManagerPhoneAccount, ConnectionRequest request)
        {
            Log.Info();

			// TryParse also covers null extras or a missing id, and in that case nothing is
			// removed.
			if (Guid.TryParse(request.Extras?.GetString(ExtraCallId), out var callId))
            {
                RemoveCall(callId);
            }
            base.OnCreateIncomingConnectionFailed(connectionManagerPhoneAccount, request);
        }

        /// <summary>
        /// Does nothing when the id was never stored, for example for outbound calls. Exceptions
        /// are logged, not rethrown.
        /// </summary>
        public static void RemoveCall(Guid callId)
        {
            try
            {
                LogSoftphone.Instance.Info($"{callId}");

                // TryRemove makes sure that only one caller gets the connection, so it is
                // destroyed at most once.
                if (!_telecomConnections.TryRemove(callId, out var connection))
                {
                    return;
                }

                DestroyConnection(connection);
            }
            catch (Exception exc)
            {
                LogSoftphone.Instance.Error(exc);
            }
        }

        /// <summary>
        /// Connections are destroyed first and the map is cleared afterwards. An entry added during
        /// the loop may be cleared without being destroyed.
        /// </summary>
        public static void Clear()
        {
            try
            {
                LogSoftphone.Instance.Info();
                foreach (var pair in _telecomConnections)
                {
                    DestroyConnection(pair.Value);
                }
                _telecomConnections.Clear();
            }
            catch (Exception exc)
            {
                LogSoftphone.Instance.Error(exc);
            }
        }

        /// <summary>
        /// Each destroy is guarded on its own, so one failing connection does not stop Clear from
        /// destroying the rest.
        /// </summary>
        private static void DestroyConnection(TelecomConnection connection)
        {
            try
            {
                if (connection == null)
                {
                    return;
                }

                LogSoftphone.Instance.Info($"{nameof(connection.GarveNixCallId)} = '{connection.GarveNixCallId}'");

                connection.DoDestroy();
            }
            catch (Exception exc)
            {
                LogSoftphone.Instance.Error(exc);
            }
        }

        /// <summary>
		/// Callen un outging connection creation neccesarry. This method associated with a <see cref="CallService"/>
        /// VoIP call and return a <see cref="TelecomConnection"/> object.
		/// </summary>
		/// <param name="account">The PhoneAccount used for the call, which is provided by the CS apps.</param>
		/// <param name="request">The ConnectionRequest given, which contains all relevant info for making the new connection.</param>
		/// <returns>TelecomConnection.</returns>
		public override Connection OnCreateOutgoingConnection(PhoneAccountHandle account, ConnectionRequest request)
        {

            try
            {
                var callIdText = request.Extras?.GetString(ExtraCallId);
                if (string.IsNullOrEmpty(callIdText))
                {
                    throw new Exception("No GARVENIX_CALL_ID found in ConnectionRequest");
                }

                Log.Info($"request.Address='{request.Address}', callId='{callIdText}'");

                Guid callId = Guid.Parse(callIdText);
                var call = CallService.Calls.Find(c => c.Id == callId);
                if (call == null)
                {
                    throw new Exception($"Call {callId} not found");
                }

                // Unlike inbound connections, outbound ones are not stored in the map, so
                // RemoveCall and Clear never destroy them.
                var connection = new TelecomConnection(request.Address, CallService, call, AudioDeviceSwitchManager, Log);

                Log.Info($"{nameof(TelecomConnection)} created for outbound call '{callId}'");

                return connection;
            }
            catch (Exception exc)
            {
                Log.Error(exc);
                return Connection.CreateFailedConnection(new DisconnectCause(Causes.Error, exc.Message));
            }
        }


        /// <summary>
		/// Called when an outgoing connection could not be created.
		/// </summary>
		/// <param name="connectionManagerPhoneAccount">The PhoneAccountHandle representing the Connection Manager.</param>
		/// <param name="request">The ConnectionRequest requested (with extras).</param>
		public override void OnCreateOutgoingConnectionFailed(PhoneAccountHandle connectionManagerPhoneAccount, ConnectionRequest request)
        {
            Log.Info();
            base.OnCreateOutgoingConnectionFailed(connectionManagerPhoneAccount, request);
        }

        public override void OnDestroy()
        {
            Log.Info("TelecomConnectionService instance is destroyed.");

            base.OnDestroy();
        }
    }
}
