/*
 * States of the dialpad call button: disabled, enabled, or with calls present.
 */
namespace CALBEREL.SoldeTor.Net.Contracts
{
    public enum DialpadCallButtonState
    {
        Disabled,
        Enabled,
        HasCalls
    }
}
