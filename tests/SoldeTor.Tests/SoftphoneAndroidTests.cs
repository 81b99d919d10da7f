/*
 * Boots the Android host on a fresh data folder for each test, initialises Xamarin.Forms and the
 * softphone on the host's thread, then drives what that wiring produced. One test pairs two native
 * calls and trades an SDP offer and answer until the caller's media connects. Another finds the
 * telecom connection made for an incoming call and drives answer and disconnect from it. The last
 * starts the call screen and reads the partner's name from its layout. Work touching Android
 * objects goes through AndroidHost.Run, and outcomes that settle later are polled with WaitFor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Host;
using Android.Widget;
using CALBEREL.SoldeTor;
using CALBEREL.SoldeTor.Android;
using CALBEREL.SoldeTor.Android.Softphone2;
using SoldeTor.Softphone.Core.Engine;
using SoldeTor.Utility.Server.Models;
using Xunit;

namespace SoldeTor.Tests
{
	/// <summary>
	/// The Android softphone as InitializeHelper.InitSoftPhone wires it on the platform stand-in: the call
	/// service with its native calls, the telecom connection service and the native call screen.
	/// </summary>
	public class SoftphoneAndroidTests
	{
		/// <summary>
		/// Each boot uses a new Guid-named folder under the temp path, so tests share no stored
		/// state. Forms.Init runs before InitSoftPhone, after which CallService.Instance must be
		/// the Android call service or the IsType assert fails the test.
		/// </summary>
		static CallServiceDroid Start()
		{
			AndroidHost.Boot(typeof(App).Assembly, Path.Combine(Path.GetTempPath(), "soldetor-softphone-" + Guid.NewGuid().ToString("N")));
			AndroidHost.Run(() => Xamarin.Forms.Forms.Init(AndroidHost.Application, null));
			AndroidHost.Run(() => InitializeHelper.InitSoftPhone(AndroidHost.Application));
			// The person has allowed the microphone.
			AndroidHost.Grant(Android.Manifest.Permission.RecordAudio);
			return Assert.IsType<CallServiceDroid>(CallService.Instance);
		}

		/// <summary>
		/// Polls the probe every 50 ms up to 200 times, about ten seconds, and returns the first
		/// non-null value. Because of the class constraint, callers turn a true condition into an
		/// object and a false one into null; on timeout the message names what was awaited.
		/// </summary>
		static async Task<T> WaitFor<T>(Func<T> probe, string what) where T : class
		{
			for (var i = 0; i < 200; i++)
			{
				var value = probe();
				if (value != null) return value;
				await Task.Delay(50);
			}
			throw new TimeoutException(what);
		}

		[Fact]
		public async Task NativeCallBuildsAnOfferWithItsConnectionAndConnectsOnTheAnswer()
		{
			var service = Start();
			// The caller (false) produces the offer and the callee (true) answers it, both on the
			// same service, so the two peers connect to each other within the process.
			var caller = Assert.IsType<CallNativeDroid>(service.CreateCall(Guid.NewGuid(), false, "5550100", "Bob"));
			var callee = Assert.IsType<CallNativeDroid>(service.CreateCall(Guid.NewGuid(), true, "5550200", "Alice"));
			// Each call needs its connection before the offer or answer step; both are built with
			// an empty STUN/TURN list, and the offer must still carry a=candidate lines.
			await service.CreateCallConnectionAsync(caller, new List<StunTurnServerDto>());
			await service.CreateCallConnectionAsync(callee, new List<StunTurnServerDto>());

			var offer = await caller.OnInitOutboundAsync();
			Assert.Contains("m=audio", offer);
			Assert.Contains("a=candidate:", offer);

			// The SDP is handed across directly: the callee answers the caller's offer and the
			// caller applies that answer, which lets the caller's state reach Connected.
			var answer = await callee.OnInitInboundAsync(offer);
			await caller.OnReceiveSdpAsync(answer);

			await WaitFor(() => caller.WebRTCState == WebRTCState.Connected ? caller : null, "the caller's connection to connect");
			// The caller must read Closed as soon as its own DisconnectMediaAsync returns, with no
			// polling.
			await caller.DisconnectMediaAsync();
			await callee.DisconnectMediaAsync();
			Assert.Equal(WebRTCState.Closed, caller.WebRTCState);
		}

		[Fact]
		public async Task TelecomConnectionOfAnIncomingCallAnswersAndDisconnectsThroughTheCallService()
		{
			var service = Start();
			var telecom = (Android.Telecom.TelecomManager)AndroidHost.Application.GetSystemService(Context.TelecomService);
			var id = Guid.NewGuid();

			// The call is created on the host thread, but its telecom connection appears later, so
			// TelecomManager's connections are polled for the one carrying this call's id.
			var call = AndroidHost.Run(() => service.CreateSingleActiveCall(id, true, "5550300", "Carol", CallCapability.All));
			var connection = await WaitFor(() => telecom.Connections.OfType<TelecomConnection>().FirstOrDefault(c => c.GarveNixCallId == id), "the telecom connection of the call");
			Assert.Equal("Carol", connection.CallerDisplayName);

			// Answering through the telecom connection must reach the call service, as the call's
			// IncomingState reads Accepted straight after.
			AndroidHost.Run(() => connection.OnAnswer());
			Assert.Equal(CallIncomingState.Accepted, call.IncomingState);

			AndroidHost.Run(() => connection.OnDisconnect());
			// Disconnect settles later, so Disconnected is polled; the call is then removed from
			// the service.
			await WaitFor(() => connection.State == Android.Telecom.ConnectionState.Disconnected ? connection : null, "the telecom connection to disconnect");
			await service.RemoveCallAsync(call);
		}

		[Fact]
		public async Task CallActivityInflatesItsLayoutAndShowsThePartnersName()
		{
			var service = Start();
			var call = AndroidHost.Run(() => service.CreateSingleActiveCall(Guid.NewGuid(), false, "5550400", "Dave", CallCapability.All));
			// The screen shows the selected call, so the call is selected before the activity
			// starts; NewTask is required when an activity is started from the application
			// context.
			service.ChangeSelectedCall(call.Id);

			AndroidHost.Run(() => AndroidHost.Application.StartActivity(new Intent(AndroidHost.Application, typeof(CallActivity)).AddFlags(ActivityFlags.NewTask)));
			var activity = await WaitFor(() => AndroidHost.CurrentActivity as CallActivity, "the call screen");

			// The screen fills in its views shortly after it resumes.
			var name = await WaitFor(() => AndroidHost.Run(() => activity.FindViewById<TextView>(Resource.Id.txtPartnerDisplayName)?.Text) is { Length: > 0 } text ? text : null, "the partner's name");
			Assert.Equal("Dave", name);
			AndroidHost.Run(() => activity.Finish());
			await service.RemoveCallAsync(call);
		}
	}
}
