/*
 * Request by a moderator to change a meeting's title.
 */
using System;

namespace WebClientApi.Dto.Meeting.RequestDtos
{
    public class SetTitleRequestDto
    {
        public Guid ModeratorGuid { get; set; }

        public Guid MeetingGuid { get; set; }

        public string Title { get; set; }
    }
}
