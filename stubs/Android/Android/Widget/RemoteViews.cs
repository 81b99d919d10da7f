// Stand-in for Android.Widget.RemoteViews and Android.Appwidget: home-screen widget views, kept by the stand-in launcher.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Views;

namespace Android.Widget
{
	/// <summary>A description of a view tree shown in another process: the layout, inflated here, with the changes applied to it.</summary>
	public class RemoteViews : Java.Lang.Object
	{
		readonly Dictionary<int, PendingIntent> clicks = new Dictionary<int, PendingIntent>();
		public RemoteViews(string packageName, int layoutId)
		{
			Package = packageName;
			LayoutId = layoutId;
			Root = Android.Host.LayoutInflation.Inflate(Android.App.Application.Context, layoutId);
		}
		public string Package { get; }
		public int LayoutId { get; }
		public View Root { get; }
		public IReadOnlyDictionary<int, PendingIntent> ClickIntents => clicks;

		View Find(int viewId) => Root.FindViewById(viewId) ?? throw new InvalidOperationException($"The widget layout has no view with id {viewId}.");
		public void SetViewVisibility(int viewId, ViewStates visibility) => Find(viewId).Visibility = visibility;
		public void SetTextViewText(int viewId, string text) => ((TextView)Find(viewId)).Text = text;
		public void SetTextViewText(int viewId, Java.Lang.ICharSequence text) => ((TextView)Find(viewId)).Text = text?.ToString();
		public void SetImageViewResource(int viewId, int srcId) => ((ImageView)Find(viewId)).SetImageResource(srcId);
		public void SetImageViewBitmap(int viewId, Android.Graphics.Bitmap bitmap) => ((ImageView)Find(viewId)).SetImageBitmap(bitmap);
		/// <summary>
		/// The method name and value are dropped in this stub, while Android's RemoteViews calls
		/// the named int setter on the view when the views are applied.
		/// </summary>
		public void SetInt(int viewId, string methodName, int value) { }
		public void SetOnClickPendingIntent(int viewId, PendingIntent pendingIntent) { Find(viewId); clicks[viewId] = pendingIntent; }

		/// <summary>A person taps a view of the widget.</summary>
		public void Tap(int viewId)
		{
			if (!clicks.TryGetValue(viewId, out var pending)) throw new InvalidOperationException($"View {viewId} of the widget has no click intent.");
			pending.Send();
		}
	}
}

namespace Android.Appwidget
{
	/// <summary>The launcher's widget host: the views last pushed for each provider.</summary>
	public class AppWidgetManager : Java.Lang.Object
	{
		public const string ActionAppwidgetUpdate = "android.appwidget.action.APPWIDGET_UPDATE";
		public const string ExtraAppwidgetIds = "appWidgetIds";
		static readonly AppWidgetManager instance = new AppWidgetManager();
		readonly Dictionary<string, RemoteViewsHolder> views = new Dictionary<string, RemoteViewsHolder>();
		sealed class RemoteViewsHolder { public Android.Widget.RemoteViews Views; }

		public static AppWidgetManager GetInstance(Context context) => instance;
		public void UpdateAppWidget(ComponentName provider, Android.Widget.RemoteViews views) { lock (this.views) this.views[provider.ClassName] = new RemoteViewsHolder { Views = views }; }
		/// <summary>
		/// The ids are ignored here: every provider that already has views gets these views, and no
		/// provider is added, whereas Android updates only the listed widget instances.
		/// </summary>
		public void UpdateAppWidget(int[] appWidgetIds, Android.Widget.RemoteViews views) { lock (this.views) foreach (var key in this.views.Keys.ToList()) this.views[key] = new RemoteViewsHolder { Views = views }; }
		public void UpdateAppWidget(int appWidgetId, Android.Widget.RemoteViews views) => UpdateAppWidget(new[] { appWidgetId }, views);
		/// <summary>
		/// Gives the fixed id 1 for a provider that has views, where Android lists the ids of that
		/// provider's placed widget instances.
		/// </summary>
		public int[] GetAppWidgetIds(ComponentName provider) { lock (views) return views.ContainsKey(provider.ClassName) ? new[] { 1 } : new int[0]; }

		/// <summary>The views now on the home screen for a provider class, null if none were pushed.</summary>
		public Android.Widget.RemoteViews ViewsOf(Type provider) { lock (views) return views.TryGetValue(provider.FullName, out var h) ? h.Views : null; }
	}

	public abstract class AppWidgetProvider : BroadcastReceiver
	{
		public override void OnReceive(Context context, Intent intent)
		{
			if (intent?.Action == AppWidgetManager.ActionAppwidgetUpdate)
				OnUpdate(context, AppWidgetManager.GetInstance(context), intent.GetIntArrayExtra(AppWidgetManager.ExtraAppwidgetIds) ?? new[] { 1 });
		}

		public virtual void OnUpdate(Context context, AppWidgetManager appWidgetManager, int[] appWidgetIds) { }
		public virtual void OnDeleted(Context context, int[] appWidgetIds) { }
		public virtual void OnEnabled(Context context) { }
		public virtual void OnDisabled(Context context) { }
	}
}
