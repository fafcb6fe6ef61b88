#pragma warning disable 1591

[assembly: global::Android.Runtime.ResourceDesignerAttribute("App6.Resource", IsApplication=true)]

namespace App6 {
	
	
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
	public partial class Resource {
		
		static Resource() {
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
		
		public partial class Drawable {
			
			// aapt resource value: 0x7f070001
			public const int baseline_check_24 = 2131165185;
			
			// aapt resource value: 0x7f070002
			public const int baseline_error_24 = 2131165186;
			
			// aapt resource value: 0x7f070003
			public const int baseline_input_24 = 2131165187;
			
			// aapt resource value: 0x7f070004
			public const int baseline_mark_chat_read_24 = 2131165188;
			
			// aapt resource value: 0x7f070005
			public const int baseline_message_24 = 2131165189;
			
			// aapt resource value: 0x7f070006
			public const int baseline_settings_remote_24 = 2131165190;
			
			// aapt resource value: 0x7f070007
			public const int baseline_sync_24 = 2131165191;
			
			static Drawable() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Drawable() {
			}
		}
	}
}
#pragma warning restore 1591
