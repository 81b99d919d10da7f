/*
 * Reply holding only the GUID of the consultation call.
 */
using System;

namespace SoldeTor.Utility.Server.Models
{
    public class StartConsultationReplyModel
    {
        public Guid ConsultationCallId { get; set; }
    }
}
