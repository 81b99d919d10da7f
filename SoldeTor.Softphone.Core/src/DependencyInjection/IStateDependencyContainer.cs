namespace SoldeTor.Softphone.Core.DependencyInjection
{
    /// <summary>
    /// The container handed to the hub handler; it offers the same services as any container.
    /// </summary>
    public interface IStateDependencyContainer : IDependencyContainer
    {
    }
}
