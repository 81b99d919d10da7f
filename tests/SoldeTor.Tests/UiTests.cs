using System;
using System.IO;
using System.Linq;
using System.Threading;
using Android.Host;
using CALBEREL.SoldeTor;
using CALBEREL.SoldeTor.Localization;
using CALBEREL.SoldeTor.UI.Navigation;
using CALBEREL.SoldeTor.UI.ViewModels;
using CALBEREL.SoldeTor.UI.Views;
using Xamarin.Forms;
using Xunit;
using Settings = CALBEREL.SoldeTor.Settings.Settings;

namespace SoldeTor.Tests
{
	/// <summary>
	/// Boots the phone stand-in with an empty data folder and taps the app's icon: the launcher
	/// activity starts MainActivity, which wires the platform and loads the App.
	/// </summary>
	public sealed class UiApp
	{
		public UiApp()
		{
			AndroidHost.Boot(typeof(App).Assembly, Path.Combine(Path.GetTempPath(), "soldetor-ui-" + Guid.NewGuid().ToString("N")));
			AndroidHost.StartLauncher();
			if (!WaitFor(() => Application.Current is App))
				throw new InvalidOperationException("The app did not start: " + string.Join("\n", AndroidHost.Crashes));
		}

		/// <summary>Waits (letting the main thread work) until the condition, read on the main thread, holds.</summary>
		public static bool WaitFor(Func<bool> condition, int timeoutMillis = 5000)
		{
			var end = DateTime.UtcNow.AddMilliseconds(timeoutMillis);
			while (DateTime.UtcNow < end)
			{
				AndroidHost.WaitIdle();
				if (AndroidHost.Run(condition))
					return true;
				Thread.Sleep(50);
			}
			return false;
		}
	}

	[CollectionDefinition("UI")]
	public class UiCollection : ICollectionFixture<UiApp> { }

	[Collection("UI")]
	public class UiTests
	{
		public UiTests(UiApp app) { }

		static Page TopModal() => Application.Current.MainPage.Navigation.ModalStack.LastOrDefault();

		/// <summary>The app goes to the background and comes back, as App.Activate does, with the stored credential flag given.</summary>
		internal static void Restart(bool credentialValid)
		{
			AndroidHost.Run(() =>
			{
				NavigationManager.Instance.Start(App.ApplicationStates.Background);
				Settings.WebAppCredentialValid = credentialValid;
				NavigationManager.Instance.Start(App.ApplicationStates.Active);
			});
		}

		[Fact]
		public void StartWithAValidCredentialShowsTheConnectViewThatAuthenticates()
		{
			Restart(credentialValid: true);

			AndroidHost.Run(() =>
			{
				var connect = Assert.IsType<ViewConnect>(((NavigationPage)Application.Current.MainPage).RootPage);
				Assert.Same(connect, NavigationManager.Instance.CurrentViewMain);
				Assert.True(connect.AuthenticateOnAppearing);
				Assert.Null(TopModal());
			});

			// No server answers the stored (empty) address, so the failed sign-in ends on the login view.
			Assert.True(UiApp.WaitFor(() => TopModal() is ViewLogin, 20000), "the failed sign-in did not lead to the login view");
		}

		[Fact]
		public void LoginWithAnEmptyUserKeepsTheButtonOffAndShowsTheDefaultMessage()
		{
			Restart(credentialValid: false);
			Assert.True(UiApp.WaitFor(() => TopModal() is ViewLogin), "the login view was not shown");

			AndroidHost.Run(() =>
			{
				var login = (ViewLogin)TopModal();
				var model = (ViewModelLogin)login.BindingContext;
				var button = login.FindByName<Button>("ButtonLogin");

				model.WebAppUrl = "https://127.0.0.1/xphoneconnect/";
				model.WebAppCredentialUserName = "";
				Assert.False(model.ButtonLoginEnabled);
				Assert.False(button.IsEnabled);

				model.WebAppCredentialUserName = "ann";
				Assert.True(button.IsEnabled);

				model.WebAppCredentialUserName = " ";
				Assert.False(button.IsEnabled);

				Assert.Equal(Texts.ViewLogin_InfoDefault, login.FindByName<Label>("LabelMessage").Text);
			});
		}
	}
}
