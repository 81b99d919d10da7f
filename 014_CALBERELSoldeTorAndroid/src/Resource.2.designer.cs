#pragma warning disable 1591

namespace CALBEREL.SoldeTor.Android {
	
	
	public partial class Resource {
		
		private Resource() {
		}
		
		public partial class Color {
			
			static Color() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Color() {
			}
		}
	}
}
#pragma warning restore 1591
