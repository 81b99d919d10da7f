/*
 * Drives a call through its disconnecting phase. On entry it either tries to take a held call off
 * hold first, or asks the server and the media layer to end the call at once. It then waits for a
 * CallStateChanged event: Disconnected moves to Idle, a call still on hold triggers another unhold
 * attempt, and any other state sends another disconnect request. A two-second
 * DisconnectingStateTimeout is handled with Idle as the fallback transition. Errors saying the
 * call or softphone is gone lead straight to Idle, while a capability error keeps waiting.
 */
namespace SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MonoStates.Handlers
{
    using System;
    using System.Threading.Tasks;

    using StateMachineEvents;

    using Utility.Server.EventHub.V2.Events;
    using Utility.Server.Exceptions;

    using SoldeTor.Softphone.Core.DependencyInjection;

    internal class DisconnectingMonoHandler : TimeOutMonoHandlerBase, IHandleCallPartnerChanged
    {
        /// <summary>
        /// The two-second limit and DisconnectingStateTimeout are handed to the timeout base.
        /// OnHandleAsync treats that event name as this state's timeout.
        /// </summary>
        public DisconnectingMonoHandler(
            IDependencyContainer dependencies,
            ICall call)
            : base(dependencies,
                  call,
                  MonoState.Disconnecting,
                  TimeSpan.FromSeconds(2),
                  StateMachineEvents.EventNames.DisconnectingStateTimeout)
        {
        }

        protected internal override Task<ITransition<MonoState>> OnEnterAsync(
            MonoState previous,
            object param)
        {
            // A held call is taken off hold first. If that fails, TryUnholdApiAsync falls through
            // to a normal disconnect.
            return previous == MonoState.OnHold ? TryUnholdApiAsync() : TryDisconnectAsync();
        }

        protected internal override async Task<ITransition<MonoState>> OnHandleAsync(
            StateMachineEvents.EventNames eventName,
            object param)
        {
            switch (eventName)
            {
                case StateMachineEvents.EventNames.CallStateChanged:
                    // param is cast with as, so a payload of the wrong type reaches TryToIdleAsync
                    // as null and raises ArgumentNullException.
                    return await this.TryToIdleAsync(param as CallStateChangedEvent);
                case StateMachineEvents.EventNames.DisconnectingCall:
                    return await this.TryDisconnectAsync();
                case StateMachineEvents.EventNames.DisconnectingStateTimeout:
                    return HandleTimeOut(param as StateMachineEvents.StateTimeoutEventArgs, MonoTransition.ToIdle());
                case StateMachineEvents.EventNames.MediaConnectionCancelled:
                    return await HandleMediaConnectionCancelled(true);
                case StateMachineEvents.EventNames.CallServiceStopped:
                case StateMachineEvents.EventNames.DisposeCall:
                    return MonoTransition.ToIdle();
                case StateMachineEvents.EventNames.CallConnectionStateChanged:
                    // Connection state changes are ignored while the call is being torn down.
                    return MonoTransition.Empty;
                default:
                    return HandleInvalidEvent(eventName);
            }
        }

        internal virtual Task<ITransition<MonoState>> TryToIdleAsync(
            CallStateChangedEvent dto)
        {
            if (dto == null)
            {
                throw new ArgumentNullException(nameof(dto));
            }

            // Capabilities from the event are stored on the call before its state is evaluated.
            this.Call.Capabilities = dto.Capabilities;

            return this.TryToIdleAsync(dto.State);
        }

        internal virtual async Task<ITransition<MonoState>> TryToIdleAsync(
            Utility.Server.Models.CallState state)
        {
            // For example, Disconnected ends in Idle and OnHold retries the unhold. Connected, or
            // any other state, sends another disconnect request.
            switch (state)
            {
                case Utility.Server.Models.CallState.OnHold:
                    return await this.TryUnholdApiAsync();

                case Utility.Server.Models.CallState.Disconnected:
                    return MonoTransition.ToIdle();

                default:
                    return await this.TryDisconnectAsync();
            }
        }

        /// <summary>
        /// Returns Empty on success, so the handler stays in Disconnecting until a state event or
        /// the timeout decides the next step.
        /// </summary>
        internal virtual async Task<ITransition<MonoState>> TryDisconnectAsync()
        {
            try
            {
               this.CallService.AddLogEntry("Call is ended", this.Call?.Id);

               this.CallService.SendLogsToServer(this.Call.Id);

               // The server and media disconnects start together, and Task.WhenAll waits for both.
               // If either fails, await rethrows the first exception into the catch blocks below.
               var dt = DisconnectCallInServerAsync();
               var mt = this.Call.DisconnectMediaAsync();

               await Task.WhenAll(dt, mt);

                return MonoTransition.Empty;
            }
            catch (ExceptionCallNotFound e)
            {
                // The server no longer knows the call, so nothing is left to end and the call goes
                // straight to Idle.
                this.LogWarn(e.Message);
                return MonoTransition.ToIdle();
            }
            catch (ExceptionSoftphoneNotFound e)
            {
                this.LogError(e);
                return MonoTransition.ToIdle();
            }
            catch (ExceptionSoftphoneNotInService e)
            {
                this.LogError(e);
                return MonoTransition.ToIdle();
            }
            catch (ExceptionInvalidCallStateCapability e)
            {
                // A capability error keeps the current state, and a later CallStateChanged or the
                // timeout decides what comes next.
                this.LogError(e);
                return MonoTransition.Empty; // wait to change
            }
            catch (Exception e)
            {
                this.LogError(e);
                return MonoTransition.ToIdle();
            }
        }

        private async Task DisconnectCallInServerAsync()
        {
            try
            {
                // The first attempt passes true. Any exception other than the four types listed is
                // logged and the request is repeated with false. Those four types propagate to the
                // handlers in TryDisconnectAsync.
                await this.ApiClient.DisconnectAsyncApi(Call.Id, true);
            }
            catch (Exception e) when (!(e is ExceptionCallNotFound
                                          || e is ExceptionSoftphoneNotFound
                                          || e is ExceptionSoftphoneNotInService
                                          || e is ExceptionInvalidCallStateCapability))
            {
                this.LogError(e);
                await
                    this.ApiClient.DisconnectAsyncApi(Call.Id, false);
            }
        }

        private async Task<ITransition<MonoState>> TryUnholdApiAsync()
        {
            bool unholdFailed = false;

            try
            {
                // A false result from UnHold is treated like a capability error or an unexpected
                // exception: all of them lead to the disconnect attempt below.
                if (!await this.ApiClient.UnHold(this.Call.Id))
                {
                    unholdFailed = true;
                }
            }
            catch (ExceptionCallNotFound e)
            {
                this.LogWarn(e.Message);
                // The call or softphone no longer exists, so the call goes to Idle without a
                // disconnect request.
                return MonoTransition.ToIdle();
            }
            catch (ExceptionSoftphoneNotFound e)
            {
                this.LogError(e);
                return MonoTransition.ToIdle();
            }
            catch (ExceptionSoftphoneNotInService e)
            {
                this.LogError(e);
                return MonoTransition.ToIdle();
            }
            catch (ExceptionInvalidCallStateCapability e)
            {
                this.LogError(e);
                unholdFailed = true;
            }
            catch (Exception e)
            {
                this.LogError(e);
                unholdFailed = true;
            }

            if (unholdFailed)
            {
                return await this.TryDisconnectAsync();
            }

            // On success the state stays Disconnecting and waits for the next CallStateChanged.
            // There, OnHold unholds again and Connected leads to a disconnect.
            return MonoTransition.Empty;
        }
    }
}
