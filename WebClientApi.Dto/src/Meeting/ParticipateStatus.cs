/*
 * A participant's meeting presence; Absent is 0, so it is the default.
 */
namespace WebClientApi.Dto.Meeting
{
    public enum ParticipateStatus
    {
        Absent = 0,
        Present,
    }
}
