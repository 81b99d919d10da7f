// Stand-in for Xamarin.Android.Net.AndroidClientHandler: on the stand-in phone, HTTP goes through .NET's own handler.
namespace Xamarin.Android.Net
{
	public class AndroidClientHandler : System.Net.Http.HttpClientHandler
	{
	}
}
