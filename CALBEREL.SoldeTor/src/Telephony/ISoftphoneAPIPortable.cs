/*
 * Exposes only the softphone's current number of active calls.
 */
namespace CALBEREL.SoldeTor.Telephony
{
    public interface ISoftphoneAPIPortable

    {
        int NumberOfActiveCalls { get; }

    }
}
