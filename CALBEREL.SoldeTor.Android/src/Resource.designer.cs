#pragma warning disable 1591

namespace CALBEREL.SoldeTor.Android {
	
	
	/// <summary>
	///  Wrapper for the Android resource manager to retrieve application resources.
	/// </summary>
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.2.120")]
	public partial class Resource {
		
		static Resource() {
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
		
		public partial class Drawable {
			
			// aapt resource value: 0x7f070000
			public const int bluetooth = 2131165184;
			
			// aapt resource value: 0x7f070001
			public const int datasaver = 2131165185;
			
			// aapt resource value: 0x7f070002
			public const int garvenix_notification = 2131165186;
			
			// aapt resource value: 0x7f070003
			public const int icon = 2131165187;
			
			// aapt resource value: 0x7f070004
			public const int MuteOff = 2131165188;
			
			// aapt resource value: 0x7f070005
			public const int MuteOn = 2131165189;
			
			// aapt resource value: 0x7f070006
			public const int notification = 2131165190;
			
			// aapt resource value: 0x7f070007
			public const int shape = 2131165191;
			
			// aapt resource value: 0x7f070008
			public const int ShortcutAppointments = 2131165192;
			
			// aapt resource value: 0x7f070009
			public const int ShortcutChats = 2131165193;
			
			// aapt resource value: 0x7f07000a
			public const int ShortcutContacts = 2131165194;
			
			// aapt resource value: 0x7f07000b
			public const int ShortcutJournal = 2131165195;
			
			// aapt resource value: 0x7f07000c
			public const int ShortcutMeetings = 2131165196;
			
			// aapt resource value: 0x7f07000d
			public const int SoftphoneBluetoothOn = 2131165197;
			
			// aapt resource value: 0x7f07000e
			public const int SoftphoneHoldOff = 2131165198;
			
			// aapt resource value: 0x7f07000f
			public const int SoftphoneHoldOn = 2131165199;
			
			// aapt resource value: 0x7f070010
			public const int SoftphoneLoudSpeakerDropDown = 2131165200;
			
			// aapt resource value: 0x7f070011
			public const int SoftphoneLoudSpeakerOff = 2131165201;
			
			// aapt resource value: 0x7f070012
			public const int SoftphoneLoudSpeakerOffDropDown = 2131165202;
			
			// aapt resource value: 0x7f070013
			public const int SoftphoneLoudSpeakerOn = 2131165203;
			
			// aapt resource value: 0x7f070014
			public const int UserCircle = 2131165204;
			
			// aapt resource value: 0x7f070015
			public const int white = 2131165205;
			
			// aapt resource value: 0x7f07020d
			public const int call_action_hangup = 2131165709;
			
			// aapt resource value: 0x7f07020e
			public const int call_action_accept = 2131165710;
			
			// aapt resource value: 0x7f07020f
			public const int call_notification_active = 2131165711;
			
			// aapt resource value: 0x7f07022b
			public const int call_notification_avatar = 2131165739;
			
			// aapt resource value: 0x7f070238
			public const int call_notification_ringing = 2131165752;
			
			static Drawable() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Drawable() {
			}
		}
		
		public partial class Id {
			
			// aapt resource value: 0x7f080000
			public const int badgeTextView = 2131230720;
			
			// aapt resource value: 0x7f080001
			public const int btEndCall = 2131230721;
			
			// aapt resource value: 0x7f080002
			public const int btnAcceptCall = 2131230722;
			
			// aapt resource value: 0x7f080003
			public const int btnCloseKeypad = 2131230723;
			
			// aapt resource value: 0x7f080004
			public const int btnConsultation = 2131230724;
			
			// aapt resource value: 0x7f080005
			public const int btnConsultationTransfer = 2131230725;
			
			// aapt resource value: 0x7f080006
			public const int btnForward = 2131230726;
			
			// aapt resource value: 0x7f080007
			public const int btnHold = 2131230727;
			
			// aapt resource value: 0x7f080008
			public const int btnMuteOn = 2131230728;
			
			// aapt resource value: 0x7f080009
			public const int btnNum0 = 2131230729;
			
			// aapt resource value: 0x7f08000a
			public const int btnNum1 = 2131230730;
			
			// aapt resource value: 0x7f08000b
			public const int btnNum2 = 2131230731;
			
			// aapt resource value: 0x7f08000c
			public const int btnNum3 = 2131230732;
			
			// aapt resource value: 0x7f08000d
			public const int btnNum4 = 2131230733;
			
			// aapt resource value: 0x7f08000e
			public const int btnNum5 = 2131230734;
			
			// aapt resource value: 0x7f08000f
			public const int btnNum6 = 2131230735;
			
			// aapt resource value: 0x7f080010
			public const int btnNum7 = 2131230736;
			
			// aapt resource value: 0x7f080011
			public const int btnNum8 = 2131230737;
			
			// aapt resource value: 0x7f080012
			public const int btnNum9 = 2131230738;
			
			// aapt resource value: 0x7f080013
			public const int btnNumH = 2131230739;
			
			// aapt resource value: 0x7f080014
			public const int btnNumS = 2131230740;
			
			// aapt resource value: 0x7f080015
			public const int btnOverlayCall = 2131230741;
			
			// aapt resource value: 0x7f080016
			public const int btnRejectCall = 2131230742;
			
			// aapt resource value: 0x7f080017
			public const int btnSetSpeakerOn = 2131230743;
			
			// aapt resource value: 0x7f080018
			public const int btnShowKeypad = 2131230744;
			
			// aapt resource value: 0x7f080019
			public const int btnToggle = 2131230745;
			
			// aapt resource value: 0x7f08001a
			public const int buttonLeft = 2131230746;
			
			// aapt resource value: 0x7f08001b
			public const int buttonRight = 2131230747;
			
			// aapt resource value: 0x7f08001c
			public const int header = 2131230748;
			
			// aapt resource value: 0x7f08001d
			public const int iconPermission = 2131230749;
			
			// aapt resource value: 0x7f08001e
			public const int imgPartner = 2131230750;
			
			// aapt resource value: 0x7f08001f
			public const int largeLabel = 2131230751;
			
			// aapt resource value: 0x7f080020
			public const int lblConsultation = 2131230752;
			
			// aapt resource value: 0x7f080021
			public const int lblForward = 2131230753;
			
			// aapt resource value: 0x7f080022
			public const int lblHold = 2131230754;
			
			// aapt resource value: 0x7f080023
			public const int lblKeypad = 2131230755;
			
			// aapt resource value: 0x7f080024
			public const int lblMute = 2131230756;
			
			// aapt resource value: 0x7f080025
			public const int lblSpeaker = 2131230757;
			
			// aapt resource value: 0x7f080026
			public const int lytControls = 2131230758;
			
			// aapt resource value: 0x7f080027
			public const int lytControlsMultiCall = 2131230759;
			
			// aapt resource value: 0x7f080028
			public const int lytControlsSingleCall = 2131230760;
			
			// aapt resource value: 0x7f080029
			public const int lytErrorMessage = 2131230761;
			
			// aapt resource value: 0x7f08002a
			public const int lytKeypad = 2131230762;
			
			// aapt resource value: 0x7f08002b
			public const int rlyNum0 = 2131230763;
			
			// aapt resource value: 0x7f08002c
			public const int rlyNum1 = 2131230764;
			
			// aapt resource value: 0x7f08002d
			public const int rlyNum2 = 2131230765;
			
			// aapt resource value: 0x7f08002e
			public const int rlyNum3 = 2131230766;
			
			// aapt resource value: 0x7f08002f
			public const int rlyNum4 = 2131230767;
			
			// aapt resource value: 0x7f080030
			public const int rlyNum5 = 2131230768;
			
			// aapt resource value: 0x7f080031
			public const int rlyNum6 = 2131230769;
			
			// aapt resource value: 0x7f080032
			public const int rlyNum7 = 2131230770;
			
			// aapt resource value: 0x7f080033
			public const int rlyNum8 = 2131230771;
			
			// aapt resource value: 0x7f080034
			public const int rlyNum9 = 2131230772;
			
			// aapt resource value: 0x7f080035
			public const int rlyNumH = 2131230773;
			
			// aapt resource value: 0x7f080036
			public const int rlyNumS = 2131230774;
			
			// aapt resource value: 0x7f080037
			public const int smallLabel = 2131230775;
			
			// aapt resource value: 0x7f080038
			public const int subtitle = 2131230776;
			
			// aapt resource value: 0x7f080039
			public const int textViewMessage = 2131230777;
			
			// aapt resource value: 0x7f08003a
			public const int title = 2131230778;
			
			// aapt resource value: 0x7f08003b
			public const int txtDTMF = 2131230779;
			
			// aapt resource value: 0x7f08003c
			public const int txtErrorMessageContent = 2131230780;
			
			// aapt resource value: 0x7f08003d
			public const int txtErrorMessageTitle = 2131230781;
			
			// aapt resource value: 0x7f08003e
			public const int txtInfoText = 2131230782;
			
			// aapt resource value: 0x7f08003f
			public const int txtPartnerDisplayName = 2131230783;
			
			// aapt resource value: 0x7f080040
			public const int widgetheaderbutton = 2131230784;
			
			// aapt resource value: 0x7f080041
			public const int widgetpresenceavailableactivity = 2131230785;
			
			// aapt resource value: 0x7f080042
			public const int widgetpresenceavailablebutton = 2131230786;
			
			// aapt resource value: 0x7f080043
			public const int widgetpresenceavailablecross = 2131230787;
			
			// aapt resource value: 0x7f080044
			public const int widgetpresenceavailabletick = 2131230788;
			
			// aapt resource value: 0x7f080045
			public const int widgetpresencebuttons = 2131230789;
			
			// aapt resource value: 0x7f080046
			public const int widgetpresencecontrolfailed = 2131230790;
			
			// aapt resource value: 0x7f080047
			public const int widgetpresencemorebutton = 2131230791;
			
			// aapt resource value: 0x7f080048
			public const int widgetpresencepauseactivity = 2131230792;
			
			// aapt resource value: 0x7f080049
			public const int widgetpresencepausebutton = 2131230793;
			
			// aapt resource value: 0x7f08004a
			public const int widgetpresencepausecross = 2131230794;
			
			// aapt resource value: 0x7f08004b
			public const int widgetpresencepausetick = 2131230795;
			
			// aapt resource value: 0x7f08004c
			public const int widgetpresenceservicefailed = 2131230796;
			
			// aapt resource value: 0x7f08004d
			public const int widgetpresenceunavailableactivity = 2131230797;
			
			// aapt resource value: 0x7f08004e
			public const int widgetpresenceunavailablebutton = 2131230798;
			
			// aapt resource value: 0x7f08004f
			public const int widgetpresenceunavailablecross = 2131230799;
			
			// aapt resource value: 0x7f080050
			public const int widgetpresenceunavailabletick = 2131230800;
			
			// aapt resource value: 0x7f080234
			public const int call_notification_caller = 2131231284;
			
			static Id() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Id() {
			}
		}
		
		public partial class Layout {
			
			// aapt resource value: 0x7f0b0000
			public const int alert_identificationentry = 2131427328;
			
			// aapt resource value: 0x7f0b0001
			public const int CustomConfirmationLayout = 2131427329;
			
			// aapt resource value: 0x7f0b0002
			public const int LytSoftPhoneCall = 2131427330;
			
			// aapt resource value: 0x7f0b0003
			public const int OverlayActiveCall = 2131427331;
			
			// aapt resource value: 0x7f0b0004
			public const int Tabbar = 2131427332;
			
			// aapt resource value: 0x7f0b0005
			public const int Toolbar = 2131427333;
			
			// aapt resource value: 0x7f0b0006
			public const int view_tab_badge = 2131427334;
			
			// aapt resource value: 0x7f0b0007
			public const int widget = 2131427335;
			
			// aapt resource value: 0x7f0b00a1
			public const int call_notification = 2131427489;
			
			static Layout() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Layout() {
			}
		}
		
		public partial class Mipmap {
			
			// aapt resource value: 0x7f0c0000
			public const int icon = 2131492864;
			
			// aapt resource value: 0x7f0c0001
			public const int notification_icon = 2131492865;
			
			static Mipmap() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Mipmap() {
			}
		}
		
		public partial class Raw {
			
			// aapt resource value: 0x7f0e0000
			public const int call_connected = 2131623936;
			
			// aapt resource value: 0x7f0e0001
			public const int call_disconnect_tone = 2131623937;
			
			// aapt resource value: 0x7f0e0002
			public const int callbusy = 2131623938;
			
			// aapt resource value: 0x7f0e0003
			public const int callconnectionlost = 2131623939;
			
			// aapt resource value: 0x7f0e0004
			public const int incomingringtone = 2131623940;
			
			// aapt resource value: 0x7f0e0005
			public const int outgoingringtone = 2131623941;
			
			static Raw() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Raw() {
			}
		}
		
		public partial class String {
			
			// aapt resource value: 0x7f0f0000
			public const int copy = 2131689472;
			
			// aapt resource value: 0x7f0f00d9
			public const int call_action_accept = 2131689689;
			
			// aapt resource value: 0x7f0f00df
			public const int call_action_hangup = 2131689695;
			
			// aapt resource value: 0x7f0f00e1
			public const int call_notification_inbound = 2131689697;
			
			// aapt resource value: 0x7f0f00e6
			public const int call_notification_outbound = 2131689702;
			
			// aapt resource value: 0x7f0f00e7
			public const int call_action_decline = 2131689703;
			
			static String() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private String() {
			}
		}
	}
}
#pragma warning restore 1591
