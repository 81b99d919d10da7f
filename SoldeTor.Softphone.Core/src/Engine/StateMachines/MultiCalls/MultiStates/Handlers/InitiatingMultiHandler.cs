/*
 * Decides when the initiating multi-call state may be left, based on two conditions: the event hub
 * must be connected and a softphone state must be known. The softphone state comes from a
 * SoftphoneStateChanged event or, once the hub connects without a cached InService value, from an
 * API query. GetNextTransition stores every state it sees in _softphoneState so that a value which
 * arrives before the hub connects is still used afterwards. InService leads to synchronizing and
 * OutOfService leads to line-out-of-service. A failed open goes to error, a stopped call service
 * goes to not-in-service, and any other event returns MultiTransition.Empty.
 */
using System;
using CALBEREL.SoldeTor.Logging;
using System.Threading.Tasks;
using WebClientApi.Dto.Telephony;
using WebClientApi.Dto.Telephony.Events;
using SoldeTor.Softphone.Core.DependencyInjection;

namespace SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MultiStates.Handlers
{
    internal class InitiatingMultiHandler : MultiStateHandlerBase
    {
        /// <summary>
        /// Last softphone state passed to GetNextTransition. It holds the enum's default value
        /// until the first one arrives, and it is read when EventHubConnected is handled.
        /// </summary>
        private SoftphoneState _softphoneState;

        public InitiatingMultiHandler(IDependencyContainer dependencies) : base(dependencies, MultiState.Initiating)
        {
        }

        protected internal override Task<ITransition<MultiState>> OnEnterAsync(MultiState previous, object param)
            => Task.FromResult(MultiTransition.Empty);

        public override Task<ITransition<MultiState>> HandleAsync(StateMachineEvents.EventNames eventName, object param)
        {
            return eventName switch
            {
                StateMachineEvents.EventNames.SoftphoneStateChanged
                    => HandleSoftphoneStateChangedAsync(param),
                StateMachineEvents.EventNames.EventHubConnected
                    => HandleEventHubConnectedAsync(),
                StateMachineEvents.EventNames.OpenSoftphoneFailed
                    => MultiTransition.ToErrorAsync(param as ErrorMultiStateParam),
                StateMachineEvents.EventNames.CallServiceStopped
                    => MultiTransition.ToNotInServiceAsync(),
                _ => Task.FromResult(MultiTransition.Empty)
            };
        }

        /// <summary>
        /// A param that is not a SoftphoneStateChangedEventDto becomes null here, so the dto
        /// overload throws ArgumentNullException.
        /// </summary>
        internal virtual Task<ITransition<MultiState>> HandleSoftphoneStateChangedAsync(object param)
            => HandleSoftphoneStateChangedAsync(param as SoftphoneStateChangedEventDto);

        internal virtual Task<ITransition<MultiState>> HandleSoftphoneStateChangedAsync(SoftphoneStateChangedEventDto dto)
        {
            if (dto == null)
            {
                throw new ArgumentNullException(nameof(dto));
            }

            return Task.FromResult(GetNextTransition(dto.SoftphoneState));
        }

        internal virtual Task<ITransition<MultiState>> HandleEventHubConnectedAsync()
        {
            // EventHubConnected can arrive while IsHubConnected is still false; in that case
            // nothing is done.
            if (!EventHub.IsHubConnected)
            {
                return Task.FromResult(MultiTransition.Empty);
            }

            return HandleEventHubConnectedAsync(_softphoneState);
        }

        /// <summary>
        /// Only a cached InService skips the API call. OutOfService or an unset value triggers a
        /// fresh query through TryGetSoftphoneState.
        /// </summary>
        internal virtual Task<ITransition<MultiState>> HandleEventHubConnectedAsync(SoftphoneState state)
        {
            if (state == SoftphoneState.InService)
            {
                return Task.FromResult(MultiTransition.ToSynchronizing());
            }

            return TryGetSoftphoneState();
        }

        /// <summary>
        /// API failures are logged and turned into the get-softphone-state error transition instead
        /// of being propagated to the caller.
        /// </summary>
        internal virtual async Task<ITransition<MultiState>> TryGetSoftphoneState()
        {
            try
            {
                var result = await ApiClient.GetSoftphoneState();
                return GetNextTransition(result);
            }
            catch (Exception e)
            {
                LogSoftphone.Error(e);
                return MultiTransition.ToGetSoftphoneStateError();
            }
        }

        internal virtual ITransition<MultiState> GetNextTransition(SoftphoneState state)
        {
            // The state is stored before the hub check. For example, InService arrives while the
            // hub is down, so Empty is returned and InService is cached; a later EventHubConnected
            // then goes straight to synchronizing without an API call.
            _softphoneState = state;

            if (!EventHub.IsHubConnected)
            {
                return MultiTransition.Empty;
            }

            // Any state other than InService or OutOfService keeps the machine in initiating.
            return state switch
            {
                SoftphoneState.InService => MultiTransition.ToSynchronizing(),
                SoftphoneState.OutOfService => MultiTransition.ToLineOutOfService(),
                _ => MultiTransition.Empty,
            };
        }
    }
}
