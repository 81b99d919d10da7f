namespace SoldeTor.Utility.Server.Exceptions
{
    // Is defined here in order to keep method signatures un-specialized
    // E.g. SubscribeToCallEventsAsync() can return this exception without knowing the type
    public class ExceptionOnHoldCallNotFound : ExceptionCallNotFound
    {
        /// <summary>
        /// Catching ExceptionCallNotFound also catches this held-call case.
        /// </summary>
        public ExceptionOnHoldCallNotFound() : base("OnHold call not found.", null) { }
    }

    // Is defined here in order to keep method signatures un-specialized
    // E.g. SubscribeToCallEventsAsync() can return this exception without knowing the type
    public class ExceptionConsultationCallNotFound : ExceptionCallNotFound
    {
        /// <summary>
        /// Catching ExceptionCallNotFound also catches this consultation case.
        /// </summary>
        public ExceptionConsultationCallNotFound() : base("Consultation call not found.", null) { }
    }
}
