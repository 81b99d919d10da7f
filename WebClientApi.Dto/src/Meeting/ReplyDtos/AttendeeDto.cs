/*
 * One meeting attendee as sent to clients: identity, display name, moderator and guest flags,
 * dial-in id, and participation, camera, microphone and mute states.
 */
using System;

namespace WebClientApi.Dto.Meeting.ReplyDtos
{
    public class AttendeeDto
    {
        /// <summary>
        /// Both Guids are nullable, so either may be absent.
        /// </summary>
        public Guid? AttendeeGuid { get; set; }

        public Guid? UserGuid { get; set; }

        public string DisplayName { get; set; }

        public bool IsModerator { get; set; }

        public string DialInId { get; set; }

        public bool IsGuest { get; set; }

        public ParticipateStatus ParticipateStatus { get; set; }

        public CameraStatus CameraStatus { get; set; }

        public MicrophoneStatus MicrophoneStatus { get; set; }

        public MuteState MuteState { get; set; }
    }
}
