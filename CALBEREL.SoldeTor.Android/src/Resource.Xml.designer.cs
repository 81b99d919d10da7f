#pragma warning disable 1591

namespace CALBEREL.SoldeTor.Android {
	
	
	public partial class Resource {
		
		public partial class Styleable {
			
			private Styleable() {
			}
		}
		
		public class Xml {
			
			// aapt resource value: 0x7f120000
			public const int fileprovider_paths = 2131886080;
			
			// aapt resource value: 0x7f120001
			public const int image_share_filepaths = 2131886081;
			
			// aapt resource value: 0x7f120002
			public const int network_security_config = 2131886082;
			
			// aapt resource value: 0x7f120003
			public const int widget = 2131886083;
			
			// aapt resource value: 0x7f120004
			public const int xamarin_essentials_fileprovider_file_paths = 2131886084;
			
			static Xml() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Xml() {
			}
		}
	}
}
#pragma warning restore 1591
