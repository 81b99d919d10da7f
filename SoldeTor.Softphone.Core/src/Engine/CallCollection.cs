using System;
using CALBEREL.SoldeTor.Logging;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SoldeTor.Softphone.Core.Logging;

namespace SoldeTor.Softphone.Core.Engine
{
    /// <summary>
    /// Active calls and early calls, whose partner is not yet known, are kept in two separate
    /// thread-safe maps keyed by call id. One id may briefly appear in both maps.
    /// </summary>
    public abstract class CallCollection : ICallCollection
    {
        private readonly ConcurrentDictionary<Guid, ICall> _calls;
        private readonly  ConcurrentDictionary<Guid, ICall> _earlyCalls;


        protected CallCollection()
        {
            _calls = new ConcurrentDictionary<Guid, ICall>();
            _earlyCalls = new ConcurrentDictionary<Guid, ICall>();
        }

        /// <summary>
        /// fires when the collection of active calls is changed
        /// </summary>
        public event EventHandler<IEnumerable<(ICall,CallChangeActionType)>> CallCollectionChanged = (a,b)=>{ };

        public void Clear()
        {
            // When there are no active calls, early calls are not cleared either and no event is
            // raised.
            if (!_calls.Any())
            {
                return;
            }

            _earlyCalls.Clear();
            _calls.Clear();

            // A null change list means that everything was removed. Handlers must accept null.
            OnCallCollectionChanged(null);
        }

        /// <summary>
        /// Поиск звонка по id
        /// </summary>
        /// <param name="callId">id</param>
        public ICall FindCall(Guid callId)
        {
            if (!_calls.TryGetValue(callId, out var call))
            {
                return null;
            }

            return call;
        }

        /// <summary>
        /// Add new call 
        /// </summary>
        /// <param name="newCallId">new Id</param>
        /// <param name="callFactory">factory method to create new call</param>
        /// <param name="updatePartner">factory method to update callee / caller fields</param>
        /// <returns>new call, the earlyCall or the previously existing call </returns>
        public virtual (ICall call, CallChangeActionType changeType) AddCall(Guid newCallId, Func<Guid, ICall> callFactory, Func<ICall, ICall> updatePartner = null)
        {
            try
            {
                // A null factory, or a factory that returns null, gives (null, None). A factory
                // exception is logged and also gives (null, None).
                var newCall = callFactory?.Invoke(newCallId);
                if (newCall == null)
                {
                    return (null, CallChangeActionType.None);
                }

                return AddCall(newCall, updatePartner);
            }
            catch (Exception e)
            {
                LogSoftphone.Instance.Error(e);
                return (null, CallChangeActionType.None);
            }
        }

        /// <summary>
        /// Try to add new call depending on its callee / caller info. If the info are missing/not complete - we wait for the next
        /// messages with the info for this call.
        /// </summary>
        /// <param name="newCallId">new Id</param>
        /// <param name="callFactory">factory method to create new call</param>
        /// <param name="updatePartner">factory method to update callee / caller fields</param>
        /// <returns>new call, the earlyCall or the previously existing call </returns>
        public virtual (ICall call, CallChangeActionType changeType) TryAddCall(Guid newCallId, Func<Guid, ICall> callFactory, Func<ICall, ICall> updatePartner = null)
        {
            try
            {
                var newCall = callFactory?.Invoke(newCallId);
                if (newCall == null)
                {
                    return (null, CallChangeActionType.None);
                }

                // Calls without partner info are parked as early calls and raise no collection
                // event. Once they are identified, they move to the active map through AddCall.
                return newCall.IsAnonimous 
                    ? AddEarlyCall(newCall) 
                    : AddCall(newCall, updatePartner);
            }
            catch (Exception e)
            {
                LogSoftphone.Instance.Error(e);
                return (null, CallChangeActionType.None);
            }
        }

        /// <summary>
        /// is early call
        /// </summary>
        public bool IsEarlyCall(ICall call)
        {
            return _earlyCalls.ContainsKey(call.Id);
        }

        /// <summary>
        /// Adds new call with empty information about caller/callee (anonimous call)
        /// and put it to the early calls collection. In case the callee
        /// already exists - to correct profile's work we shouldn't put this new empty call
        /// into the early calls collection, because this late call will try to initialize
        /// profile and will have top ebelete the existing call. That's why we just do nothing
        /// doe the case of already existed call
        /// </summary>
        protected virtual (ICall call, CallChangeActionType addResult) AddEarlyCall(ICall call)
        {
            var addResult = CallChangeActionType.EarlyCallAdded;
            // An id that is already active is not parked again. The existing call is returned as
            // Duplicate.
            if (_calls.TryGetValue(call.Id, out var existingCall))
            {
                return (existingCall,CallChangeActionType.Duplicate);
            }
            // A second early add for the same id keeps the first instance and reports
            // EarlyCallUpdated.
            call = _earlyCalls.AddOrUpdate(call.Id,
                                            _ => call,
                                            (_, existing) =>
                                            {
                                                addResult = CallChangeActionType.EarlyCallUpdated;
                                                return existing;
                                            });
            return (call, addResult);
        }

        /// <summary>
        /// Add new call to the collection.
        /// </summary>
        /// <param name="call">call</param>
        /// <param name="updatePartner">delegate to update partner information</param>
        /// <returns>new call, early call or already existed call</returns>
        private (ICall call, CallChangeActionType addResult) AddCall(ICall call, Func<ICall, ICall> updatePartner)
        {
            var addResult = CallChangeActionType.CallAdded;
            // now we have all needed information to put it into the call collection
            if (_earlyCalls.TryRemove(call.Id, out var earlyCall)
                && updatePartner != null)
            {
                // The early instance gets partner info before it is inserted, because the add
                // delegate below may pick it.
                updatePartner(earlyCall);
            }

            // If the id is already active, the existing call is kept and the result is
            // CallUpdated. The promoted early call is then dropped.
            var newNorExistingCall = _calls.AddOrUpdate(call.Id,
                                                        _ => earlyCall ?? call,
                                                        (callId, existingCall) =>
                                                        {
                                                            addResult = CallChangeActionType.CallUpdated;
                                                            return existingCall;
                                                        });

            if (updatePartner != null)
            {
                // Partner info is applied again to whichever instance ended up in the map. An
                // early call that was just promoted is therefore updated twice.
                updatePartner(newNorExistingCall);
            }

            // Raised for both added and updated outcomes, never for early calls.
            OnCallCollectionChanged(new[] { (newNorExistingCall, addResult) });
            return (newNorExistingCall, addResult);
        }


        /// <summary>
        /// removes existing call
        /// </summary>
        /// <param name="callId">call Id</param>
        public void RemoveCall(Guid callId)
        {
            // The early entry is dropped first, but only removal of an active call raises Removed.
            _earlyCalls.TryRemove(callId, out _);
            if (_calls.TryRemove(callId, out var call))
            {
                OnCallCollectionChanged(new[] { (call, CallChangeActionType.Removed) });
                return;
            }

            // Reached only if TryRemove failed even though the key is still present. An unknown id
            // just returns.
            if (_calls.ContainsKey(callId))
            {
                throw new Exception($"TryRemove failed for {callId}");
            }
        }

        /// <summary>
        /// returns all calls at once
        /// </summary>
        public List<ICall> GetAll()
        {
            // Returns a snapshot copy, so the caller can iterate while calls are added or removed.
            return _calls.Values
                         .ToList();
        }

        /// <summary>
        /// Returns first call
        /// </summary>
        public ICall FirstOrDefault()
        {
            return _calls.Values.FirstOrDefault();
        }

        /// <summary>
        /// ToString()-представление
        /// </summary>
        public override string ToString()
        {
            var builder = new StringBuilder();

            builder.AppendLine($"count:{_calls.Count}");
            foreach (var call in _calls.Values)
            {
                builder.AppendLine($"call:{call}");
            }

            return builder.ToString();
        }

        /// <summary>
        /// returns true if any call exists
        /// </summary>
        public bool Any()
        {
            return _calls.Any();
        }

        /// <summary>
        /// checks if at least one early call exists
        /// </summary>
        public bool HasEarlyCall()
        {
            return _earlyCalls?.Any() ?? false;
        }

        /// <summary>
        /// returns the call with the given id from the early calls or the calls collection
        /// </summary>
        /// <param name="callId">call Id</param>
        public ICall FindAnyCall(Guid callId)
        {
            // Early calls are checked first, so during a promotion the early instance is returned.
            if (!_earlyCalls.TryGetValue(callId, out var call))
            {
                if (!_calls.TryGetValue(callId, out call))
                {
                    return null;
                }
            }

            return call;
        }

        protected virtual void OnCallCollectionChanged(IEnumerable<(ICall,CallChangeActionType)> changes)
        {
            try
            {
                // Handler exceptions are logged and swallowed, so callers that change the
                // collection are not interrupted.
                CallCollectionChanged?.Invoke(this,changes);
            }
            catch (Exception e)
            {
                LogSoftphone.Instance.Error(e);
            }
        }
    }
}
