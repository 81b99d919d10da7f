#pragma warning disable 1591

namespace CALBEREL.SoldeTor.Android {
	
	
	public partial class Resource {
		
		private Resource() {
		}
		
		public partial class Color {
			
			// aapt resource value: 0x7f050000
			public const int notification_background = 2131034112;
			
			// aapt resource value: 0x7f050001
			public const int onBtn = 2131034113;
			
			// aapt resource value: 0x7f050002
			public const int textglare = 2131034114;
			
			// aapt resource value: 0x7f050003
			public const int textglaredisable = 2131034115;
			
			// aapt resource value: 0x7f050004
			public const int white = 2131034116;
			
			// aapt resource value: 0x7f050290
			public const int call_action_hangup = 2131034768;
			
			// aapt resource value: 0x7f0502a7
			public const int call_action_accept = 2131034791;
			
			// aapt resource value: 0x7f0502ad
			public const int call_action_decline = 2131034797;
			
			static Color() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Color() {
			}
		}
	}
}
#pragma warning restore 1591
