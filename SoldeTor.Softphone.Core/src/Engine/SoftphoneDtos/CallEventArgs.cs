/*
 * Plain carrier for the identifier of the call an event concerns.
 */
using System;

namespace SoldeTor.Softphone.Core.Engine.SoftphoneDtos
{
    public class CallEventArgs
    {
        public Guid CallId { get; set; }
    }
}
