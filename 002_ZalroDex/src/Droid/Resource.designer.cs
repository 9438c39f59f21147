#pragma warning disable 1591

namespace ZalroDex.Droid
{
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.2.120")]
	public partial class Resource
	{
		static Resource()
		{
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}

		public partial class Id
		{
			// aapt resource value: 0x7f010000
			public const int castMediaButton = 2130771968;

			// aapt resource value: 0x7f010001
			public const int cast_control_view = 2130771969;

			// aapt resource value: 0x7f010002
			public const int cast_title = 2130771970;

			// aapt resource value: 0x7f010003
			public const int close_cast_media_button = 2130771971;

			// aapt resource value: 0x7f010004
			public const int close_video_button = 2130771972;

			// aapt resource value: 0x7f010005
			public const int exo_video_background = 2130771973;

			// aapt resource value: 0x7f010006
			public const int imgCloseFs = 2130771974;

			// aapt resource value: 0x7f010007
			public const int media_route_button = 2130771975;

			// aapt resource value: 0x7f010008
			public const int player_view = 2130771976;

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
			// aapt resource value: 0x7f020000
			public const int exoplayer_activity = 2130837504;

			// aapt resource value: 0x7f020001
			public const int player_activity = 2130837505;

			static Layout()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Layout()
			{
			}
		}

		public partial class String
		{
			// aapt resource value: 0x7f030000
			public const int error_generic = 2130903040;

			// aapt resource value: 0x7f030001
			public const int error_no_decoder = 2130903041;

			// aapt resource value: 0x7f030002
			public const int error_no_secure_decoder = 2130903042;

			// aapt resource value: 0x7f030003
			public const int error_querying_decoders = 2130903043;

			// aapt resource value: 0x7f030004
			public const int storage_permission_denied = 2130903044;

			// aapt resource value: 0x7f030005
			public const int unexpected_intent_action = 2130903045;

			static String()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private String()
			{
			}
		}

		public partial class Style
		{
			// aapt resource value: 0x7f040000
			public const int Theme_AppCompat = 2130968576;

			// aapt resource value: 0x7f040001
			public const int Theme_AppCompat_Light_DarkActionBar = 2130968577;

			// aapt resource value: 0x7f040002
			public const int Theme_BranoVik_Splash = 2130968578;

			static Style()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Style()
			{
			}
		}
	}
}
#pragma warning restore 1591
