/*
 * A device's mobile OS; Unknown is 0 and the default.
 */
namespace WebClientApi.Dto.Telephony
{
    public enum MobilePlatforms
    {
        Unknown = 0,
        Android,
        iOS,
    }
}
