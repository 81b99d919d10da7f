/*
 * Home-screen widget receiver that builds the widget's RemoteViews from the widget layout and the
 * "Widget" shared preferences. Each button is wired to a broadcast that comes back to OnReceive
 * carrying the button's action string. The header and "more" buttons open the app, and the three
 * presence buttons post a pattern name to the server through OkHttp, using cookies and a base URI
 * read from SecureStorage. During a presence request the widget shows a spinner, then a tick or
 * cross for one second. A static counter lets only one presence request run at a time.
 */
using Android.Appwidget;
using Android.Content;
using Android.OS;
using Android.Widget;
using Java.Lang;
using Android.Net;
using Android.App;
using System.Net;
using System.Net.Http;
using System;
using System.Text;
using Newtonsoft.Json;
using CALBEREL.SoldeTor.UI.Navigation;
using Android.Views;
using System.Threading.Tasks;
using CALBEREL.Atlas.PushNotifications.Client;
using System.Reflection;
using Android.Graphics;
using Xamarin.Essentials;
using System.Threading;
using System.Net.Http.Headers;
using Android.Content.PM;
using System.Collections.Generic;
using System.Linq;
using Square.OkHttp3;

namespace CALBEREL.SoldeTor.Android
{
	[BroadcastReceiver(Name = "com.calberel.mxphoneconnect.WidgetProvider", Exported = true)]
	public class WidgetProvider : AppWidgetProvider
	{
		#region Class Constructor

		static WidgetProvider()
		{
			WidgetProvider.setPresenceByPatternCount = 0;
		}

		#endregion

		#region Methods

		/// <summary>
		/// View IDs are found by name through reflection on Resource.Id; for the action
		/// "presencepause" they are widgetpresencepauseactivity, widgetpresencepausetick and
		/// widgetpresencepausecross. With a null result only the spinner is hidden. Otherwise the
		/// tick or cross is shown for one second and then hidden again. Each Update call pushes the
		/// current state, so every step appears on the widget.
		/// </summary>
		private static async Task ActivityHide(Context context, string action, RemoteViews remoteViews, bool? succeeded = null)
		{
			int viewId = (int)typeof(Resource.Id).GetField("widget" + action + "activity").GetValue(null);
			remoteViews.SetViewVisibility(viewId, ViewStates.Gone);

			if (succeeded != null)
			{
				Update(context, remoteViews);

				viewId = ((bool)succeeded)
					? (int)typeof(Resource.Id).GetField("widget" + action + "tick").GetValue(null)
					: (int)typeof(Resource.Id).GetField("widget" + action + "cross").GetValue(null);
				remoteViews.SetViewVisibility(viewId, ViewStates.Visible);

				Update(context, remoteViews);

				await Task.Delay(1000);

				remoteViews.SetViewVisibility(viewId, ViewStates.Gone);
			}

			Update(context, remoteViews);
		}

		/// <summary>
		/// Shows the action's spinner and pushes it at once, before the network request starts.
		/// </summary>
		private static void ActivityShow(Context context, string action, RemoteViews remoteViews)
		{
			int viewId = (int)typeof(Resource.Id).GetField("widget" + action + "activity").GetValue(null);
			remoteViews.SetViewVisibility(viewId, ViewStates.Visible);
			Update(context, remoteViews);
		}

		/// <summary>
		/// Builds a fresh view tree on every call, so all visibility comes from the shared
		/// preferences and not from earlier state. Each action string is both the broadcast action
		/// and the middle of its button ID; for example, "header" maps to widgetheaderbutton. All
		/// PendingIntents use request code 0 and differ only by action.
		/// </summary>
		private static RemoteViews GetRemoteViews(Context context)
		{
			RemoteViews remoteViews = new RemoteViews(context.PackageName, Resource.Layout.widget);

			InitPresence(context, remoteViews);
			InitPresencePatterns(context, remoteViews);

			var actions = new string[] { "header", "presenceavailable", "presencepause", "presenceunavailable", "presencemore" };
			foreach (string action in actions)
			{
				int viewId = (int)typeof(Resource.Id).GetField("widget" + action + "button").GetValue(null);
				var pendingIntent = PendingIntent.GetBroadcast(context, 0, new Intent(action, null, context, typeof(WidgetProvider)), PendingIntentFlags.Immutable);

				remoteViews.SetOnClickPendingIntent(viewId, pendingIntent);
			}

			return remoteViews;
		}

		/// <summary>
		/// Without extras, App is left unchanged; a missing "Tab" falls back to Dashboard and a
		/// missing "View" gives null.
		/// </summary>
		public static void HandleIntent(Intent intent)
		{
			global::Android.OS.Bundle extras = intent.Extras;

			if (extras == null)
			{
				return;
			}

			App.InitialTab = (Tabs)extras.GetInt("Tab", (int)Tabs.Dashboard);
			App.InitialView = extras.GetString("View");
		}

		/// <summary>
		/// Rebuilds the views and pushes them to every widget instance of this provider.
		/// </summary>
		public static void Init(Context context)
		{
			using (RemoteViews remoteViews = WidgetProvider.GetRemoteViews(context))
			{
				WidgetProvider.Update(context, remoteViews);
			}
		}

		/// <summary>
		/// All three status panels are hidden first, and then at most one is shown. With no
		/// preferences or no SupportsWidgetsPresence key, controlfailed is shown. If that key is
		/// false, feature or license "11" is absent, or no pattern exists, servicefailed is shown;
		/// otherwise the buttons are shown. An exception inside the checks leaves all three hidden.
		/// </summary>
		private static void InitPresence(Context context, RemoteViews remoteViews)
		{
			ISharedPreferences sharedPreferences = context.GetSharedPreferences("Widget", FileCreationMode.Private);

			try
			{
				remoteViews.SetViewVisibility(Resource.Id.widgetpresencecontrolfailed, ViewStates.Gone);
				remoteViews.SetViewVisibility(Resource.Id.widgetpresenceservicefailed, ViewStates.Gone);
				remoteViews.SetViewVisibility(Resource.Id.widgetpresencebuttons, ViewStates.Gone);

				if (sharedPreferences != null)
				{
					if (sharedPreferences.Contains("ServiceVersions.SupportsWidgetsPresence"))
					{
						if (sharedPreferences.GetBoolean("ServiceVersions.SupportsWidgetsPresence", false))
						{
							// Missing sets default to empty lists, so an absent key leads to
							// servicefailed.
							var serviceFeatures = sharedPreferences.GetStringSet("Features", new List<string>());
							var serviceLicenses = sharedPreferences.GetStringSet("Licenses", new List<string>());

							// Check that the widget presence feature is activated and licensed:
							if (serviceFeatures.Contains("11") && serviceLicenses.Contains("11"))
							{
								if (sharedPreferences.GetBoolean("Patterns.PatternAvailableExists", false) ||
									sharedPreferences.GetBoolean("Patterns.PatternPauseExists", false) ||
									sharedPreferences.GetBoolean("Patterns.PatternUnavailableExists", false))
								{
									remoteViews.SetViewVisibility(Resource.Id.widgetpresencebuttons, ViewStates.Visible);
								}
								else
								{
									remoteViews.SetViewVisibility(Resource.Id.widgetpresenceservicefailed, ViewStates.Visible);
								}
							}
							else
							{
								remoteViews.SetViewVisibility(Resource.Id.widgetpresenceservicefailed, ViewStates.Visible);
							}
						}
						else
						{
							remoteViews.SetViewVisibility(Resource.Id.widgetpresenceservicefailed, ViewStates.Visible);
						}
					}
					else
					{
						remoteViews.SetViewVisibility(Resource.Id.widgetpresencecontrolfailed, ViewStates.Visible);
					}
				}
				else
				{
					remoteViews.SetViewVisibility(Resource.Id.widgetpresencecontrolfailed, ViewStates.Visible);
				}
			}
			catch
			{ }
			finally
			{
				try
				{
					if (sharedPreferences != null)
					{
						sharedPreferences.Dispose();
					}
				}
				catch
				{ }
			}
		}

		/// <summary>
		/// Each tick is shown only when its pattern's Exists flag is true; if reading the
		/// preferences throws, the ticks stay hidden.
		/// </summary>
		private static void InitPresencePatterns(Context context, RemoteViews remoteViews)
		{
			try
			{
				remoteViews.SetViewVisibility(Resource.Id.widgetpresenceavailabletick, ViewStates.Gone);
				remoteViews.SetViewVisibility(Resource.Id.widgetpresencepausetick, ViewStates.Gone);
				remoteViews.SetViewVisibility(Resource.Id.widgetpresenceunavailabletick, ViewStates.Gone);

				ISharedPreferences sharedPreferences = context.GetSharedPreferences("Widget", FileCreationMode.Private);

				if (sharedPreferences != null)
				{
					remoteViews.SetViewVisibility(Resource.Id.widgetpresenceavailabletick, sharedPreferences.GetBoolean("Patterns.PatternAvailableExists", false) ? ViewStates.Visible : ViewStates.Gone);
					remoteViews.SetViewVisibility(Resource.Id.widgetpresencepausetick, sharedPreferences.GetBoolean("Patterns.PatternPauseExists", false) ? ViewStates.Visible : ViewStates.Gone);
					remoteViews.SetViewVisibility(Resource.Id.widgetpresenceunavailabletick, sharedPreferences.GetBoolean("Patterns.PatternUnavailableExists", false) ? ViewStates.Visible : ViewStates.Gone);
				}
			}
			catch
			{ }
		}

		/// <summary>
		/// Replaces the views of every widget placed from this provider, which is found by its
		/// component name.
		/// </summary>
		private static void Update(Context context, RemoteViews remoteViews)
		{
			AppWidgetManager appWidgetManager = AppWidgetManager.GetInstance(context);

			appWidgetManager.UpdateAppWidget(new ComponentName(context, Class.FromType(typeof(WidgetProvider)).Name), remoteViews);
		}

		#endregion

		#region Event Handlers

		/// <summary>
		/// The base call sends standard widget broadcasts, such as updates, on to OnUpdate; only
		/// the custom button actions are handled here, and any other action is ignored. Presence
		/// requests run on the thread pool, so the receiver returns without waiting, and exceptions
		/// are swallowed.
		/// </summary>
		public override void OnReceive(Context context, Intent intent)
		{
			base.OnReceive(context, intent);

			try
			{
				switch (intent.Action)
				{
					case "header":
						OnReceiveHeader(context, intent.Action);
						break;
					case "presenceavailable":
					case "presencepause":
					case "presenceunavailable":
						Task.Run(async () => await OnReceivePresence(context, intent.Action));
						break;
					case "presencemore":
						OnReceivePresenceMore(context, intent.Action);
						break;
				}
			}
			catch
			{ }
		}

		private void OnReceiveHeader(Context context, string action)
		{
			// MainActivity is opened directly when the app is paused, and otherwise through
			// SplashActivity. NewTask is needed because a receiver context has no task.
			using (Intent intent = new Intent(context, App.Paused ? typeof(MainActivity) : typeof(SplashActivity)))
			{
				intent.AddFlags(ActivityFlags.NewTask);
				context.StartActivity(intent);
			}
		}

		private async Task OnReceivePresence(Context context, string action)
		{
			// Counts the calls in progress. Only the call that finds the count at 1 does the work,
			// so taps made while a request runs are dropped and simply decrement again in finally.
			Interlocked.Increment(ref setPresenceByPatternCount);

			try
			{
				if (setPresenceByPatternCount.Equals(1))
				{
					using (RemoteViews remoteViews = GetRemoteViews(context))
					{
						// Removes the 8-character "presence" prefix and capitalizes the rest:
						// "presencepause" gives "Pause" and "presenceavailable" gives "Available".
						string aupAppointmentPatternName = action.Substring(8, 1).ToUpper() + action.Substring(9);

						ActivityShow(context, action, remoteViews);

						DateTime setPresenceByPatternStart = DateTime.Now;
						bool setPresenceByPatternSucceeded = false;

						try
						{
							Response response = await SetPresenceByPattern(context, aupAppointmentPatternName);

							if (response != null)
							{
								// A 401 or 500 triggers one retry that also sends the client
								// credentials cookie.
								if (response.Code() == 401 || response.Code() == 500)
								{
									response = await SetPresenceByPattern(context, aupAppointmentPatternName, true);
								}

								if (response != null)
								{
									// Only 200 or 204 counts as success; a null response or an
									// exception leaves the flag false, so the cross is shown.
									if (response.Code() == 200 || response.Code() == 204)
									{
										setPresenceByPatternSucceeded = true;
									}
								}
							}
						}
						catch
						{ }

						var setPresenceByPatternDuration = DateTime.Now.Subtract(setPresenceByPatternStart);
						// Keeps the spinner up for at least one second; for example, a 300 ms
						// request waits another 700 ms.
						if (setPresenceByPatternDuration.TotalMilliseconds < 1000)
						{
							await Task.Delay(1000 - (int)setPresenceByPatternDuration.TotalMilliseconds);
						}

						await ActivityHide(context, action, remoteViews, succeeded: setPresenceByPatternSucceeded);
					}
				}
			}
			finally
			{
				Interlocked.Decrement(ref setPresenceByPatternCount);
			}
		}

		private void OnReceivePresenceMore(Context context, string action)
		{
			using (var bundle = new global::Android.OS.Bundle())
			using (var intent = new Intent(context, App.Paused ? typeof(MainActivity) : typeof(SplashActivity)))
			{
				bundle.PutInt("Tab", (int)Tabs.Dashboard);
				bundle.PutString("View", "Presence");

				intent.AddFlags(ActivityFlags.NewTask);
				intent.PutExtras(bundle);

				context.StartActivity(intent);
			}
		}

		public override void OnUpdate(global::Android.Content.Context context, global::Android.Appwidget.AppWidgetManager appWidgetManager, int[] appWidgetIds)
		{
			Init(context);
		}

		/// <summary>
		/// Reads the cookies and base URI from SecureStorage. The identificator cookie and the URI
		/// are always required, and the credentials cookie only when includeClientCredentials is
		/// true. A missing value or any exception returns null instead of a response.
		/// </summary>
		private async Task<Response> SetPresenceByPattern(Context context, string aupAppointmentPatternName, bool includeClientCredentials = false)
		{
			try
			{
				string uri = null;

				string clientCredentialsCookieName = await SecureStorage.GetAsync("RequestInfo.ClientCredentialsCookie.Name");
				string clientCredentialsCookieValue = await SecureStorage.GetAsync("RequestInfo.ClientCredentialsCookie.Value");
				string clientIdentificatorCookieName = await SecureStorage.GetAsync("RequestInfo.ClientIdentificatorCookie.Name");
				string clientIdentificatorCookieValue = await SecureStorage.GetAsync("RequestInfo.ClientIdentificatorCookie.Value");
				uri = await SecureStorage.GetAsync("RequestInfo.Uri.AbsoluteUri");

				if (includeClientCredentials == false || clientCredentialsCookieName != null)
				{
					if (includeClientCredentials == false || clientCredentialsCookieValue != null)
					{
						if (clientIdentificatorCookieName != null && clientIdentificatorCookieValue != null)
						{
							if (uri != null)
							{
								var baseAddress = new global::System.Uri(uri);

								RequestBody requestContent = RequestBody.Create(MediaType.Parse("application/json"), JsonConvert.SerializeObject(new
								{
									aupAppointmentPatternName = aupAppointmentPatternName
								}));

								// Accept-Language takes the part before any hyphen of the default
								// locale's language.
								var language = Java.Util.Locale.Default.Language;

								// The Cookie header is "credName=credValue; idName=idValue" with
								// credentials and just "idName=idValue" without them. The endpoint
								// path is appended straight to the stored AbsoluteUri, so that URI
								// must end with a slash.
								Request request = new Request.Builder()
									.Header("Accept-Language", language.Split('-')[0])
									.Header("Content-Type", "application/json")
									.Header("Cookie", (includeClientCredentials ? clientCredentialsCookieName + "=" + clientCredentialsCookieValue + "; " : string.Empty) + clientIdentificatorCookieName + "=" + clientIdentificatorCookieValue)
									.Url(baseAddress.AbsoluteUri + "api/presence/setbypattern")
									.Post(requestContent)
									.Build();

								using (OkHttpClient client = new OkHttpClient())
								{
									return await client.NewCall(request).ExecuteAsync();
								}
							}
						}
					}
				}
			}
			catch
			{ }

			return null;
		}

		#endregion

		#region Private Fields

		/// <summary>
		/// Number of OnReceivePresence calls in progress, changed only through Interlocked.
		/// </summary>
		private static int setPresenceByPatternCount;

		#endregion
	}
}
