// Stand-in for Plugin.CurrentActivity and Plugin.Permissions: the activity on top, and the permission plugin's result hook.
using Android.App;
using Android.OS;

namespace Plugin.CurrentActivity
{
	public interface ICurrentActivity
	{
		Activity Activity { get; set; }
		Android.Content.Context AppContext { get; }
		void Init(Activity activity, Bundle bundle);
		void Init(Application application);
	}

	public static class CrossCurrentActivity
	{
		public static ICurrentActivity Current { get; } = new CurrentActivityImplementation();

		sealed class CurrentActivityImplementation : ICurrentActivity
		{
			Activity activity;
			public Activity Activity { get => Android.Host.AndroidHost.CurrentActivity ?? activity; set => activity = value; }
			public Android.Content.Context AppContext => Application.Context;
			public void Init(Activity activity, Bundle bundle) => this.activity = activity;
			/// <summary>
			/// Does nothing in this stub, whereas the real plugin registers activity lifecycle
			/// callbacks here.
			/// </summary>
			public void Init(Application application) { }
		}
	}
}

namespace Plugin.Permissions
{
	public class PermissionsImplementation
	{
		public static PermissionsImplementation Current { get; } = new PermissionsImplementation();
		public void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) { }
	}
}
