/*
 * Marks an event that belongs to one call, identified by CallId.
 */
using System;

namespace SoldeTor.Utility.Server.EventHub.V2.Events
{
    public interface ICallEvent
    {
        Guid CallId { get; }
    }
}
