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
			
			// aapt resource value: 0x7f070008
			public const int appiconmono = 2131165192;
			
			// aapt resource value: 0x7f070009
			public const int appiconmono_connected = 2131165193;
			
			// aapt resource value: 0x7f07000a
			public const int log_selected2 = 2131165194;
			
			// aapt resource value: 0x7f07000b
			public const int male = 2131165195;
			
			// aapt resource value: 0x7f07000c
			public const int male_selected2 = 2131165196;
			
			// aapt resource value: 0x7f07000d
			public const int male_selected_green3 = 2131165197;
			
			// aapt resource value: 0x7f07000e
			public const int message = 2131165198;
			
			// aapt resource value: 0x7f07000f
			public const int message_all_read = 2131165199;
			
			// aapt resource value: 0x7f070010
			public const int message_read = 2131165200;
			
			// aapt resource value: 0x7f070011
			public const int message_selected2 = 2131165201;
			
			// aapt resource value: 0x7f070012
			public const int message_selected_green3 = 2131165202;
			
			// aapt resource value: 0x7f070013
			public const int model_selected2 = 2131165203;
			
			// aapt resource value: 0x7f070014
			public const int twins_selected2 = 2131165204;
			
			// aapt resource value: 0x7f070015
			public const int twins_selected_green3 = 2131165205;
			
			static Drawable() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Drawable() {
			}
		}
		
		public partial class Id {
			
			// aapt resource value: 0x7f080001
			public const int commandFailure = 2131230721;
			
			// aapt resource value: 0x7f080002
			public const int commandFixValues = 2131230722;
			
			// aapt resource value: 0x7f080003
			public const int commandSuccess = 2131230723;
			
			// aapt resource value: 0x7f080004
			public const int content_main = 2131230724;
			
			// aapt resource value: 0x7f080005
			public const int content_provisioning = 2131230725;
			
			// aapt resource value: 0x7f080006
			public const int content_provisioning_dps = 2131230726;
			
			// aapt resource value: 0x7f080007
			public const int downcounter = 2131230727;
			
			// aapt resource value: 0x7f080008
			public const int etEditLog = 2131230728;
			
			// aapt resource value: 0x7f080009
			public const int etEditModel = 2131230729;
			
			// aapt resource value: 0x7f08000a
			public const int etHead = 2131230730;
			
			// aapt resource value: 0x7f08000b
			public const int etHeadLog = 2131230731;
			
			// aapt resource value: 0x7f08000c
			public const int etJSON = 2131230732;
			
			// aapt resource value: 0x7f08000d
			public const int etTopic = 2131230733;
			
			// aapt resource value: 0x7f08000e
			public const int fab = 2131230734;
			
			// aapt resource value: 0x7f08000f
			public const int flipD2C = 2131230735;
			
			// aapt resource value: 0x7f080010
			public const int flipMaster = 2131230736;
			
			// aapt resource value: 0x7f080011
			public const int flipToglePubSub = 2131230737;
			
			// aapt resource value: 0x7f080012
			public const int listView = 2131230738;
			
			// aapt resource value: 0x7f080013
			public const int llHead = 2131230739;
			
			// aapt resource value: 0x7f080014
			public const int log = 2131230740;
			
			// aapt resource value: 0x7f080015
			public const int log2 = 2131230741;
			
			// aapt resource value: 0x7f080016
			public const int log3 = 2131230742;
			
			// aapt resource value: 0x7f080017
			public const int menu_about = 2131230743;
			
			// aapt resource value: 0x7f080018
			public const int menu_all_clear = 2131230744;
			
			// aapt resource value: 0x7f080019
			public const int menu_commands_clear = 2131230745;
			
			// aapt resource value: 0x7f08001a
			public const int menu_commands_removeselected = 2131230746;
			
			// aapt resource value: 0x7f08001b
			public const int menu_events_all_clear = 2131230747;
			
			// aapt resource value: 0x7f08001c
			public const int menu_events_commands_clear = 2131230748;
			
			// aapt resource value: 0x7f08001d
			public const int menu_events_commands_removeselected = 2131230749;
			
			// aapt resource value: 0x7f08001e
			public const int menu_iot_connect = 2131230750;
			
			// aapt resource value: 0x7f08001f
			public const int menu_iot_connect_modelid = 2131230751;
			
			// aapt resource value: 0x7f080020
			public const int menu_iot_disconnect = 2131230752;
			
			// aapt resource value: 0x7f080021
			public const int menu_ioth2c_clear = 2131230753;
			
			// aapt resource value: 0x7f080022
			public const int menu_ioth2c_connect = 2131230754;
			
			// aapt resource value: 0x7f080023
			public const int menu_ioth2c_default = 2131230755;
			
			// aapt resource value: 0x7f080024
			public const int menu_log_clear = 2131230756;
			
			// aapt resource value: 0x7f080025
			public const int menu_log_info = 2131230757;
			
			// aapt resource value: 0x7f080026
			public const int menu_log_model = 2131230758;
			
			// aapt resource value: 0x7f080027
			public const int menu_log_save = 2131230759;
			
			// aapt resource value: 0x7f080028
			public const int menu_model_adddevicetemplate = 2131230760;
			
			// aapt resource value: 0x7f080029
			public const int menu_model_all = 2131230761;
			
			// aapt resource value: 0x7f08002a
			public const int menu_model_commands = 2131230762;
			
			// aapt resource value: 0x7f08002b
			public const int menu_model_default = 2131230763;
			
			// aapt resource value: 0x7f08002c
			public const int menu_model_properties = 2131230764;
			
			// aapt resource value: 0x7f08002d
			public const int menu_model_telemetry = 2131230765;
			
			// aapt resource value: 0x7f08002e
			public const int menu_settings = 2131230766;
			
			// aapt resource value: 0x7f08002f
			public const int menu_twin_reported_clear = 2131230767;
			
			// aapt resource value: 0x7f080030
			public const int menu_twin_reported_clearall = 2131230768;
			
			// aapt resource value: 0x7f080031
			public const int menu_twin_reported_removeselected = 2131230769;
			
			// aapt resource value: 0x7f080032
			public const int menu_twin_reported_request = 2131230770;
			
			// aapt resource value: 0x7f080033
			public const int menu_twin_reported_send = 2131230771;
			
			// aapt resource value: 0x7f080034
			public const int navigation = 2131230772;
			
			// aapt resource value: 0x7f080035
			public const int navigation_events = 2131230773;
			
			// aapt resource value: 0x7f080036
			public const int navigation_events_options = 2131230774;
			
			// aapt resource value: 0x7f080037
			public const int navigation_iot_telemetry = 2131230775;
			
			// aapt resource value: 0x7f080038
			public const int navigation_ioth2c_options = 2131230776;
			
			// aapt resource value: 0x7f080039
			public const int navigation_log_model = 2131230777;
			
			// aapt resource value: 0x7f08003a
			public const int navigation_log_options = 2131230778;
			
			// aapt resource value: 0x7f08003b
			public const int navigation_methods = 2131230779;
			
			// aapt resource value: 0x7f08003c
			public const int navigation_methods_options = 2131230780;
			
			// aapt resource value: 0x7f08003d
			public const int navigation_twin = 2131230781;
			
			// aapt resource value: 0x7f08003e
			public const int navigation_twin_options = 2131230782;
			
			// aapt resource value: 0x7f08003f
			public const int progressBar = 2131230783;
			
			// aapt resource value: 0x7f080040
			public const int pubTopic = 2131230784;
			
			// aapt resource value: 0x7f080041
			public const int T1Model = 2131230785;
			
			// aapt resource value: 0x7f080042
			public const int T1Subscriber = 2131230786;
			
			// aapt resource value: 0x7f080043
			public const int T2Model = 2131230787;
			
			// aapt resource value: 0x7f080044
			public const int T2Publisher = 2131230788;
			
			// aapt resource value: 0x7f080045
			public const int T3Telemetry = 2131230789;
			
			// aapt resource value: 0x7f080046
			public const int T3TelemetryD2C = 2131230790;
			
			// aapt resource value: 0x7f080047
			public const int T7ProvisioningDPS = 2131230791;
			
			// aapt resource value: 0x7f080048
			public const int T8Provisioning = 2131230792;
			
			// aapt resource value: 0x7f080049
			public const int telemetryD2CEdit = 2131230793;
			
			// aapt resource value: 0x7f08004a
			public const int toolbar = 2131230794;
			
			// aapt resource value: 0x7f08004b
			public const int toolbarSubtitle = 2131230795;
			
			static Id() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Id() {
			}
		}
		
		public partial class Layout {
			
			// aapt resource value: 0x7f0b0001
			public const int activity_main = 2131427329;
			
			static Layout() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Layout() {
			}
		}
		
		public partial class Menu {
			
			// aapt resource value: 0x7f0c0001
			public const int bottom_navigation = 2131492865;
			
			// aapt resource value: 0x7f0c0002
			public const int context_menu_only = 2131492866;
			
			// aapt resource value: 0x7f0c0003
			public const int navigation = 2131492867;
			
			// aapt resource value: 0x7f0c0004
			public const int toolbar_subscription = 2131492868;
			
			static Menu() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Menu() {
			}
		}
		
		public partial class Mipmap {
			
			// aapt resource value: 0x7f0d0001
			public const int appiconmono = 2131558401;
			
			static Mipmap() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Mipmap() {
			}
		}
		
		public partial class String {
			
			// aapt resource value: 0x7f100001
			public const int app_name = 2131755009;
			
			// aapt resource value: 0x7f100002
			public const int SwiftMap_IoTCentral_url = 2131755010;
			
			// aapt resource value: 0x7f100003
			public const int SwiftMap_Url = 2131755011;
			
			static String() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private String() {
			}
		}
		
		public partial class Style {
			
			// aapt resource value: 0x7f110001
			public const int AppTheme = 2131820545;
			
			// aapt resource value: 0x7f110002
			public const int AppTheme_NoActionBar = 2131820546;
			
			// aapt resource value: 0x7f110003
			public const int MyDialogStyle = 2131820547;
			
			static Style() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Style() {
			}
		}
	}
}
#pragma warning restore 1591
