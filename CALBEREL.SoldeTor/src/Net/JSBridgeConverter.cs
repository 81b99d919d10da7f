/*
 * Maps the call engine's multi-call state onto the state of the dialpad call button shown in the
 * JavaScript UI, so the web layer receives only the button's three values.
 */
using CALBEREL.SoldeTor.Net.Contracts;
using SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MultiStates;

namespace CALBEREL.SoldeTor.Net
{
    #region Class

    /// <summary>
    /// JavaScript Bridge Converter Class
    /// </summary>
    public static class JSBridgeConverter
    {
        #region Internal methods

        /// <summary>
        /// Converts an object to a JS class object.
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        public static DialpadCallButtonState ToDialpadCallButtonState(MultiState state)
        {
            DialpadCallButtonState newState;

            // Idle and any state not listed below fall back to Disabled. Only CallDialing enables
            // the button, and states with an established call report HasCalls.
            switch (state)
            {
                case MultiState.Idle:
                    newState = DialpadCallButtonState.Disabled;
                    break;

                case MultiState.CallDialing:
                    newState = DialpadCallButtonState.Enabled;
                    break;

                // Connected, held and conference calls all collapse to the same HasCalls value.
                case MultiState.CallConnected:
                case MultiState.CallOnHold:
                case MultiState.ConferenceCall:
                    newState = DialpadCallButtonState.HasCalls;
                    break;

                default:
                    newState = DialpadCallButtonState.Disabled;
                    break;
            }

            return newState;
        }

        #endregion
    }

    #endregion
}
