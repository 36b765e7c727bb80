#pragma warning disable 1591

namespace FenreTor.Apps.PlatformHandler {
	
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.2.120")]
	public class Resource {
		static Resource() {
			Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
		
		public Resource() {
		}
		
		public class Drawable {
			// aapt resource value: 0x7F1E0000
			public static int info_blue_36 = 2132672512;
			
			// aapt resource value: 0x7F1E0001
			public static int warning_yellow_36 = 2132672513;
			
			static Drawable() {
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Drawable() {
			}
		}
		
		public class Style {
			// aapt resource value: 0x7F1F0000
			public static int ElevatedDialog = 2132738048;
			
			static Style() {
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Style() {
			}
		}
	}
}
#pragma warning restore 1591
