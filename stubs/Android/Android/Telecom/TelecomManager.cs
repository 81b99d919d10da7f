// Stand-in for Android.Telecom's TelecomManager: the phone accounts the app registers.
using System.Collections.Generic;

namespace Android.Telecom
{
	public class TelecomManager : Java.Lang.Object
	{
		public const string ExtraIncomingCallExtras = "android.telecom.extra.INCOMING_CALL_EXTRAS";
		public const string ExtraOutgoingCallExtras = "android.telecom.extra.OUTGOING_CALL_EXTRAS";
		public const string ExtraPhoneAccountHandle = "android.telecom.extra.PHONE_ACCOUNT_HANDLE";
	}
}
