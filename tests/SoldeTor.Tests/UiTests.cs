using System;
using System.Collections.Generic;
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
using static SoldeTor.Tests.UiApp;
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

		/// <summary>The page shown over all others (the login view, a call view, …).</summary>
		public static Page TopModal() => Application.Current.MainPage.Navigation.ModalStack.LastOrDefault();

		/// <summary>The element and all its logical descendants.</summary>
		public static IEnumerable<Element> All(Element element) => new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(All));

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

	/// <summary>The main view's menu from the start: its entries open the settings (whose parallel-ringing switch reaches the server) and the developer settings, and Log out leads to the login view.</summary>
	[Collection("UI")]
	public class MenuTests : IClassFixture<StartServer>
	{
		private readonly StartServer server;

		public MenuTests(UiApp app, StartServer server) { this.server = server; }

		/// <summary>A person opens the menu and taps its entry with the text (as stubs/Device taps a list row).</summary>
		static void TapMenu(string text) => AndroidHost.Run(() =>
		{
			var main = (ViewMain)Application.Current.MainPage;
			main.IsPresented = true;
			var list = main.FindByName<ListView>("ListViewMenu");
			var rows = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
			var index = Enumerable.Range(0, rows.Count).First(i => ((Tuple<ViewMainMenuItemTypes, string>)rows[i].BindingContext).Item2 == text);
			list.NotifyRowTapped(index, rows[index]);
		});

		[Fact]
		public void TheMenuOpensTheSettingsAndTheDeveloperSettingsAndLogsOut()
		{
			// A phone whose person has already seen the call-announcement info (it would open over the main view).
			AndroidHost.Run(() => Settings.HideInfoCallAnnouoncement = true);
			StartTests.LogIn(server.Server.WebAppUrl, "alice-secret");
			Assert.True(UiApp.WaitFor(() => Application.Current.MainPage is ViewMain && App.Authenticated, 20000), "the login did not lead to the main view");

			TapMenu(Texts.ViewSettings_Title);
			Assert.True(UiApp.WaitFor(() => NavigationManager.Instance.CurrentView is ViewSettings && !((ViewMain)Application.Current.MainPage).IsPresented), "the menu did not open the settings");
			var parallel = AndroidHost.Run(() => (SwitchCell)NavigationManager.Instance.CurrentView.FindByName<TableSection>("SectionParallelCalls")[0]);
			Assert.True(UiApp.WaitFor(() => ((ViewModelSettings)parallel.BindingContext).IsVisibleParallelRinging, 10000), "the settings did not load the parallel ringing");
			// Loading writes the server's value back without waiting; the person's switch comes after that.
			Thread.Sleep(1500);
			AndroidHost.Run(() => parallel.On = true);
			Assert.True(UiApp.WaitFor(() => { lock (server.Server.Store.Gate) return server.Server.Store.UserByName("alice").ParallelRinging; }, 10000), "the parallel ringing did not reach the server");
			// Back, as the activity does it (the phone's Back would first close the app's notification question).
			AndroidHost.Run(() => NavigationManager.Instance.PopAsync());

			TapMenu("Dev Settings");
			Assert.True(UiApp.WaitFor(() => NavigationManager.Instance.CurrentView is ViewDeveloperSettings), "the menu did not open the developer settings");
			// A developer switch stored on at an earlier start turns off.
			AndroidHost.Run(() => { Application.Current.Properties["UseIpV6"] = true; Settings.UseIpV6 = false; });
			Assert.False(AndroidHost.Run(() => Settings.UseIpV6));
			AndroidHost.Run(() => NavigationManager.Instance.PopAsync());

			AndroidHost.Run(() => ((TapGestureRecognizer)((ViewMain)Application.Current.MainPage).FindByName<Label>("LabelLogout").GestureRecognizers[0]).SendTapped(null));
			Assert.True(UiApp.WaitFor(() => Application.Current.MainPage.Navigation.ModalStack.LastOrDefault() is ViewLogin, 20000), "Log out did not lead to the login view");
			var login = AndroidHost.Run(() => (ViewModelLogin)Application.Current.MainPage.Navigation.ModalStack.Last().BindingContext);
			Assert.Equal((server.Server.WebAppUrl, "alice"), AndroidHost.Run(() => (login.WebAppUrl, login.WebAppCredentialUserName)));
		}
	}
}
