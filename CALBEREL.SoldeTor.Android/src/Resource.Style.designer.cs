#pragma warning disable 1591

namespace CALBEREL.SoldeTor.Android {
	
	public partial class Resource {

		public partial class Style {
			
			// aapt resource value: 0x7f100000
			public const int Theme_Main = 2131755008;
			
			// aapt resource value: 0x7f100001
			public const int Theme_PushNotifications = 2131755009;
			
			// aapt resource value: 0x7f100002
			public const int Theme_Splash = 2131755010;
			
			// aapt resource value: 0x7f100242
			public const int Theme_CallIdentification = 2131755586;
			
			static Style() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Style() {
			}
		}
	}
}
#pragma warning restore 1591
