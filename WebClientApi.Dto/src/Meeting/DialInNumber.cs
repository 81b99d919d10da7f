/*
 * Read-only dial-in entry for one language, set only through the constructor.
 */
namespace WebClientApi.Dto.Meeting
{
    public class DialInNumber
    {
        public string Language { get; }

        public string NumberToDial { get; }

        public string NumberToDisplay { get; }

        /// <summary>
        /// Takes the display number before the dialled number.
        /// </summary>
        public DialInNumber(string language, string numberToDisplay, string numberToDial)
        {
            Language = language;
            NumberToDisplay = numberToDisplay;
            NumberToDial = numberToDial;
        }
    }
}
