namespace SoldeTor.Utility.Server.Exceptions
{
    // Is defined here in order to keep method signatures un-specialized
    // E.g. SubscribeToCallEventsAsync() can return this exception without knowing the type
    public class ExceptionInvalidOnHoldCallStateCapability
        : ExceptionInvalidCallStateCapability
    {
        /// <summary>
        /// Catching ExceptionInvalidCallStateCapability also catches this held-call case.
        /// </summary>
        public ExceptionInvalidOnHoldCallStateCapability()
            : base("Invalid call state for held call", null)
        { }
    }

    // Is defined here in order to keep method signatures un-specialized
    // E.g. SubscribeToCallEventsAsync() can return this exception without knowing the type
    public class ExceptionInvalidConsultationCallStateCapability
        : ExceptionInvalidCallStateCapability
    {
        /// <summary>
        /// Catching ExceptionInvalidCallStateCapability also catches this consultation case.
        /// </summary>
        public ExceptionInvalidConsultationCallStateCapability()
            : base("Invalid call state for consulted call (not held call)", null)
        { }
    }
}
