/*
 * Groups the string constants for softphone commands, events and operations into nested static
 * classes.
 */
namespace CALBEREL.SoldeTor.Mvc.Dto.Softphone
{
    public static class SoftphoneDefines
    {
        #region Public Types and Interfaces

        /// <summary>
        /// These are const fields, so their values are compiled into every caller. Changing a value
        /// means recompiling all assemblies that use it.
        /// </summary>
        public static class Commands
        {
            #region Constants

            public const string Deinit = "Deinit";
            public const string Dial = "Dial";
            public const string Hangup = "Hangup";
            public const string Init = "Init";

            #endregion
        }

        public static class Events
        {
            #region Constants

            public const string CreateCall = "CreateCall";
            public const string RemoveCall = "RemoveCall";
            public const string RemoveAllCalls = "RemoveAllCalls";

            #endregion
        }

        public static class Operations
        {
            #region Constants

            public const string InitOutgoing = "InitOutgoing";
            public const string InitIncoming = "InitIncoming";
            public const string ReceiveSDP = "ReceiveSDP";

            #endregion
        }

        #endregion
    }
}
