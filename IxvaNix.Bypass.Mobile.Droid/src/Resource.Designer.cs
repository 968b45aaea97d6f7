#pragma warning disable 1591

namespace IxvaNix.Bypass.Mobile.Droid {
	
	
	// Aapt.exe generated file
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.1.0.5")]
	public partial class Resource {
		
		static Resource() {
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
		
		public partial class Drawable {
			
			// aapt resource value: 0x7F070001
			public const int CursorStyleBlue = 2131165185;
			
			// aapt resource value: 0x7F070170
			public const int ic_stat_logo = 2131165552;
			
			private Drawable() {
			}
		}
		
		public partial class Layout {
			
			// aapt resource value: 0x7F0B0000
			public const int Tabbar = 2131427328;
			
			// aapt resource value: 0x7F0B0001
			public const int Toolbar = 2131427329;
			
			private Layout() {
			}
		}
		
		public partial class Mipmap {
			
			// aapt resource value: 0x7F0C0000
			public const int ic_launcher = 2131492864;
			
			// aapt resource value: 0x7F0C0003
			public const int notification = 2131492867;
			
			private Mipmap() {
			}
		}
	}
}
