/*
 * Collaboration settings reply: five on/off switches for meetings, guest access, video, screen
 * sharing and RDP screen sharing.
 */
namespace WebClientApi.Dto.Configuration.ReplyDtos
{
    public class CollaborationSectionReplyDto
    {
        public bool MeetingEnabled { get; set; }
        public bool MeetingGuestEnabled { get; set; }
        public bool MeetingVideoEnabled { get; set; }
        public bool MeetingScreenSharingEnabled { get; set; }
        public bool RdpScreenSharingEnabled { get; set; }
    }
}
