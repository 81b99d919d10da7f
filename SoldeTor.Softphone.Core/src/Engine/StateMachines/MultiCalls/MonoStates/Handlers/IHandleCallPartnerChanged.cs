namespace SoldeTor.Softphone.Core.Engine.StateMachines.MultiCalls.MonoStates.Handlers
{
    /// <summary>
    /// Marks the handlers whose state takes partner changes (MonoStateHandlerBase.HandleCallPartnerChanged).
    /// </summary>
    internal interface IHandleCallPartnerChanged
    {
    }
}
