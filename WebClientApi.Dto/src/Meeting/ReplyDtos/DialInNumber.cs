/*
 * Read-only dial-in entry per language, filled only by the constructor; MeetingDto lists these.
 */
namespace WebClientApi.Dto.Meeting.ReplyDtos
{
    public class DialInNumber
    {
        public string Language { get; }

        public string NumberToDial { get; }

        public string NumberToDisplay { get; }

        /// <summary>
        /// Parameter order is display number, then dialled number.
        /// </summary>
        public DialInNumber(string language, string numberToDisplay, string numberToDial)
        {
            Language = language;
            NumberToDisplay = numberToDisplay;
            NumberToDial = numberToDial;
        }
    }
}
