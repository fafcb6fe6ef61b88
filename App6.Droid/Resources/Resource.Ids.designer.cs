#pragma warning disable 1591

namespace App6.Droid
{
	
	
	public partial class Resource
	{
		public partial class Drawable
		{
			
			// aapt resource value: 0x7f070000
			public const int perform10001 = 2131165184;
			
			// aapt resource value: 0x7f070001
			public const int perform10003 = 2131165185;
			
			// aapt resource value: 0x7f070002
			public const int Skyonline = 2131165186;
			
			static Drawable()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Drawable()
			{
			}
		}
		
		public partial class Id
		{
			
			// aapt resource value: 0x7f0a0000
			public const int PlayPaus = 2131361792;
			
			// aapt resource value: 0x7f0a0001
			public const int txtnotificationclock = 2131361793;
			
			static Id()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Id()
			{
			}
		}
		
		public partial class Layout
		{
			
			// aapt resource value: 0x7f0d0000
			public const int notification = 2131558400;
			
			static Layout()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Layout()
			{
			}
		}
		
		public partial class Mipmap
		{
			
			// aapt resource value: 0x7f0f0000
			public const int icon = 2131689472;
			
			static Mipmap()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Mipmap()
			{
			}
		}
		
		public partial class Styleable
		{
			
			private Styleable()
			{
			}
		}
		
		public partial class Xml
		{
			
			// aapt resource value: 0x7f140000
			public const int image_share_filepaths = 2131820544;
			
			// aapt resource value: 0x7f140001
			public const int standalone_badge = 2131820545;
			
			// aapt resource value: 0x7f140002
			public const int standalone_badge_gravity_bottom_end = 2131820546;
			
			// aapt resource value: 0x7f140003
			public const int standalone_badge_gravity_bottom_start = 2131820547;
			
			// aapt resource value: 0x7f140004
			public const int standalone_badge_gravity_top_start = 2131820548;
			
			// aapt resource value: 0x7f140005
			public const int standalone_badge_offset = 2131820549;
			
			// aapt resource value: 0x7f140006
			public const int xamarin_essentials_fileprovider_file_paths = 2131820550;
			
			static Xml()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Xml()
			{
			}
		}
	}
}
#pragma warning restore 1591
