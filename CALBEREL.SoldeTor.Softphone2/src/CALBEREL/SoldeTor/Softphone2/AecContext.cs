namespace CALBEREL.SoldeTor.Softphone2
{
    /// <summary>
    /// The echo-cancellation context a platform shares between its local and remote media; the
    /// platform subclass supplies the processor and the output mixer sink.
    /// </summary>
    public abstract class AecContext : FM.IceLink.AecContext
    {
    }
}
