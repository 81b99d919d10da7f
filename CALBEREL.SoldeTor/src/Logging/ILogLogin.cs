namespace CALBEREL.SoldeTor.Logging
{
	/// <summary>
	/// Log writer for the login area.
	/// </summary>
	public interface ILogLogin : ILog
	{
	}
}
