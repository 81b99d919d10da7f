/*
 * Telephony device kinds with explicit values 0 to 7; Unknown (0) is the default.
 */
namespace WebClientApi.Dto.Telephony
{
    public enum TelephonyDeviceType
    {
        Unknown = 0,
        Cti = 1,
        Mobile = 2,
        Office = 3,
        Homeoffice = 4,
        Softphone = 5,
        Custom1 = 6,
        Custom2 = 7
    }

}
