/*
 * Lists call states; the mixed-case members are aliases sharing the values of IDLE, INTERACTIVE
 * and IN_CALL.
 */
namespace SoldeTor.Environment.Android
{
    public enum PhoneState
    {
        IDLE, 
        PROCESSING, 
        INTERACTIVE, 
        IN_CALL,
        IN_HANDS_FREE_CALL,
        IN_VIDEO,
        Idle = IDLE,
        Ringing = INTERACTIVE,
        Active = IN_CALL
    }
}
