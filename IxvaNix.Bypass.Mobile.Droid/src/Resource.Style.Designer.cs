#pragma warning disable 1591

namespace IxvaNix.Bypass.Mobile.Droid {
	
	
	public partial class Resource {
		
		public partial class Style {
			
			// aapt resource value: 0x7F100000
			public const int MainTheme = 2131755008;
			
			static Style() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Style() {
			}
		}
	}
}
#pragma warning restore 1591
