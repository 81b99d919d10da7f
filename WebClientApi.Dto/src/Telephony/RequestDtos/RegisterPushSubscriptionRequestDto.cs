/*
 * Registers a push subscription id for a user on one mobile platform.
 */
using System;

namespace WebClientApi.Dto.Telephony.RequestDtos
{
    public class RegisterPushSubscriptionRequestDto
    {
        public Guid UserGuid { get; set; }

        public MobilePlatforms Platform { get; set; }

        public string SubscriptionId { get; set; }
    }
}
