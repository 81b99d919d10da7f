// Stand-in for Xamarin.Essentials' permissions (its served net10.0 build throws for everything platform-bound).
namespace Xamarin.Essentials
{
	public enum PermissionStatus
	{
		Unknown,
		Denied,
		Disabled,
		Granted,
		Restricted
	}
}
