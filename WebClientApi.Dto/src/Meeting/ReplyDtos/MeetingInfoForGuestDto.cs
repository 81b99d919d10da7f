/*
 * Meeting summary for guests: identity, organizer, domain, state flags, actual and planned times,
 * activation timing, and whether guests, video and screen sharing are enabled.
 */
using System;

namespace WebClientApi.Dto.Meeting.ReplyDtos
{
    public class MeetingInfoForGuestDto
    {
        public Guid MeetingGuid { get; set; }

        public string MeetingId { get; set; }

        public string Title { get; set; }

        public OrganizerInfoForGuestDto Organizer { get; set; }

        public string DomainName { get; set; }

        public bool IsAdHocMeeting { get; set; }
        
        public bool IsActive { get; set; }

        public bool IsFinished { get; set; }

        public bool IsLocked { get; set; }

        public DateTime TimeStarted { get; set; }

        public DateTime TimeFinished { get; set; }

        public DateTime PlannedStartTime { get; set; }

        public DateTime PlannedEndTime { get; set; }

        /// <summary>
        /// Kept as a double in seconds, while the lead time below is whole minutes.
        /// </summary>
        public double NumberSecondsToActivateMeeting { get; set; }

        public int NumberMinutesBeforeStartTime { get; set; }

        public bool GuestEnabled { get; set; }

        public bool VideoEnabled { get; set; }

        public bool ScreensharingEnabled { get; set; }
    }
}
