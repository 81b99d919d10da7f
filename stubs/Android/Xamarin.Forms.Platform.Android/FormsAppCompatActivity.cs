// Stand-in for Xamarin.Forms.Platform.Android.FormsAppCompatActivity: hosts the Forms application, renders its pages, shows its alerts and sheets as dialogs and passes the activity lifecycle on.
using System;
using System.ComponentModel;
using System.Linq;
using global::Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
	public class FormsAppCompatActivity : global::AndroidX.AppCompat.App.AppCompatActivity
	{
		global::Xamarin.Forms.Application application;
		Platform platform;

		/// <summary>
		/// These are stored but never read here, whereas Xamarin.Forms inflates them as the
		/// navigation toolbar and the tab layout.
		/// </summary>
		public static int ToolbarResource { get; set; }
		public static int TabLayoutResource { get; set; }

		/// <summary>The platform that renders the application's pages in this activity.</summary>
		public Platform Platform => platform;

		protected void LoadApplication(global::Xamarin.Forms.Application application)
		{
			if (!Forms.IsInitialized) throw new InvalidOperationException("Call Forms.Init (Activity, Bundle) before LoadApplication.");
			if (this.application != null) this.application.PropertyChanged -= OnApplicationPropertyChanged;
			this.application = application ?? throw new ArgumentNullException(nameof(application));
			global::Xamarin.Forms.Application.SetCurrentApplication(application);
			application.PropertyChanged += OnApplicationPropertyChanged;
			application.ModalPushed += OnModalPushed;
			application.ModalPopped += OnModalPopped;
			MessagingCenter.Subscribe<Page, AlertArguments>(this, "Xamarin.SendAlert", (sender, args) => ShowAlert(args));
			MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, "Xamarin.ShowActionSheet", (sender, args) => ShowActionSheet(args));
			SetMainPage();
			application.SendStart();
		}

		void OnApplicationPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(global::Xamarin.Forms.Application.MainPage)) SetMainPage();
		}

		void SetMainPage()
		{
			platform?.Dispose();
			platform = null;
			if (application.MainPage == null) return;
			// A new main page gets a new platform with an empty modal stack (the old modals go with the old page).
			while (application.MainPage.Navigation.ModalStack.Count > 0) application.MainPage.Navigation.PopModalAsync(false);
			platform = new Platform(this, application.MainPage);
			SetContentView(platform.RootView);
		}

		void OnModalPushed(object sender, ModalPushedEventArgs e) => platform?.PushModal(e.Modal);
		void OnModalPopped(object sender, ModalPoppedEventArgs e) => platform?.PopModal(e.Modal);

		void ShowAlert(AlertArguments args)
		{
			var builder = new global::Android.App.AlertDialog.Builder(this).SetTitle(args.Title).SetMessage(args.Message).SetCancelable(true);
			if (args.Accept != null) builder.SetPositiveButton(args.Accept, (s, e) => args.SetResult(true));
			builder.SetNegativeButton(args.Cancel, (s, e) => args.SetResult(false));
			var dialog = builder.Create();
			dialog.CancelEvent += (s, e) => args.SetResult(false);
			dialog.Show();
		}

		void ShowActionSheet(ActionSheetArguments args)
		{
			var dialog = new ActionSheetDialog(this, args);
			dialog.Show();
		}

		protected override void OnStart() { base.OnStart(); }
		protected override void OnResume() { base.OnResume(); }
		protected override void OnPause() { base.OnPause(); }
		// The application sleeps when the activity stops (pause then stop), not when a new intent only pauses it.
		protected override void OnStop() { base.OnStop(); application?.SendSleep(); }
		protected override void OnRestart() { base.OnRestart(); application?.SendResume(); }

		protected override void OnDestroy()
		{
			if (application != null)
			{
				application.PropertyChanged -= OnApplicationPropertyChanged;
				application.ModalPushed -= OnModalPushed;
				application.ModalPopped -= OnModalPopped;
				MessagingCenter.Unsubscribe<Page, AlertArguments>(this, "Xamarin.SendAlert");
				MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, "Xamarin.ShowActionSheet");
			}
			platform?.Dispose();
			base.OnDestroy();
		}

		public override void OnBackPressed()
		{
			var page = platform?.CurrentPage;
			if (page != null && page.SendBackButtonPressed()) return;
			base.OnBackPressed();
		}
	}

	/// <summary>An action sheet as a dialog: its buttons are the sheet's choices.</summary>
	public sealed class ActionSheetDialog : global::Android.App.AlertDialog
	{
		public ActionSheetDialog(global::Android.Content.Context context, ActionSheetArguments args) : base(context)
		{
			Arguments = args;
			Title = args.Title;
			// Every choice becomes a dialog button here. Xamarin.Forms lists the choices as the
			// dialog's items and uses buttons only for destruction and cancel. The codes follow
			// Android's dialog buttons: -1 is positive and -2 is negative.
			foreach (var b in args.Buttons ?? Enumerable.Empty<string>()) buttons.Add((0, b, (s, e) => args.SetResult(b)));
			if (args.Destruction != null) buttons.Add((-1, args.Destruction, (s, e) => args.SetResult(args.Destruction)));
			if (args.Cancel != null) buttons.Add((-2, args.Cancel, (s, e) => args.SetResult(args.Cancel)));
			CancelEvent += (s, e) => args.SetResult(args.Cancel);
		}
		public ActionSheetArguments Arguments { get; }
		public override string Describe() => $"ActionSheet '{Title}' [{string.Join("|", ButtonTexts)}]";
	}
}
