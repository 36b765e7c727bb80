#pragma warning disable 1591

namespace PelmeRia {
	
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.2.120")]
	public class Resource {
		static Resource() {
			Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
		
		public Resource() {
		}
		
		public class Attribute {
			
			static Attribute() {
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Attribute() {
			}
		}
		
		public class Array {
			
			// aapt resource value: 0x7F020000
			public const int SimulationDelaysStrings = 2130837504;
			
			// aapt resource value: 0x7F020001
			public const int SimulationDelaysValues = 2130837505;
			
			static Array() {
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Array() {
			}
		}
		
		public class Color {
			
			// aapt resource value: 0x7F030000
			public const int colorPrimary = 2130903040;
			
			// aapt resource value: 0x7F030001
			public const int onCallOffline = 2130903041;
			
			// aapt resource value: 0x7F030002
			public const int onCallOnline = 2130903042;
			
			static Color() {
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Color() {
			}
		}
		
		public class Drawable {
			
			// aapt resource value: 0x7F040000
			public const int Icon = 2130968576;
			
			// aapt resource value: 0x7F040001
			public const int abc_ic_clear_mtrl_alpha = 2130968577;
			
			// aapt resource value: 0x7F040002
			public const int app_bmsys = 2130968578;
			
			// aapt resource value: 0x7F040003
			public const int border_bottom = 2130968579;
			
			// aapt resource value: 0x7F040004
			public const int border_bottom_highlighted = 2130968580;
			
			// aapt resource value: 0x7F040005
			public const int ic_expand_less = 2130968581;
			
			// aapt resource value: 0x7F040006
			public const int ic_expand_more = 2130968582;
			
			// aapt resource value: 0x7F040007
			public const int icon_callout_notification = 2130968583;
			
			// aapt resource value: 0x7F040008
			public const int icon_checkbox = 2130968584;
			
			// aapt resource value: 0x7F040009
			public const int icon_checkbox_mark = 2130968585;
			
			// aapt resource value: 0x7F04000A
			public const int qmark = 2130968586;
			
			// aapt resource value: 0x7F04000B
			public const int warning = 2130968587;
			
			static Drawable() {
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Drawable() {
			}
		}
		
		public class Id {
			
			// aapt resource value: 0x7F050000
			public const int ButtonAcceptNew = 2131034112;
			
			// aapt resource value: 0x7F050001
			public const int ButtonFinishStarted = 2131034113;
			
			// aapt resource value: 0x7F050002
			public const int ButtonRejectNew = 2131034114;
			
			// aapt resource value: 0x7F050003
			public const int ButtonStartAccepted = 2131034115;
			
			// aapt resource value: 0x7F050004
			public const int ImageViewExpandNote = 2131034116;
			
			// aapt resource value: 0x7F050005
			public const int LinearLayoutAssignment = 2131034117;
			
			// aapt resource value: 0x7F050006
			public const int LinearLayoutAssignmentFields = 2131034118;
			
			// aapt resource value: 0x7F050007
			public const int LinearLayoutAssignmentHeader = 2131034119;
			
			// aapt resource value: 0x7F050008
			public const int LinearLayoutButtonBorder = 2131034120;
			
			// aapt resource value: 0x7F050009
			public const int LinearLayoutNoAssignment = 2131034121;
			
			// aapt resource value: 0x7F05000A
			public const int RelativeLayoutBottom = 2131034122;
			
			// aapt resource value: 0x7F05000B
			public const int RelativeLayoutButtonsAccepted = 2131034123;
			
			// aapt resource value: 0x7F05000C
			public const int RelativeLayoutButtonsFinished = 2131034124;
			
			// aapt resource value: 0x7F05000D
			public const int RelativeLayoutButtonsNew = 2131034125;
			
			// aapt resource value: 0x7F05000E
			public const int RelativeLayoutButtonsStarted = 2131034126;
			
			// aapt resource value: 0x7F05000F
			public const int SimulationSpinnerLabel = 2131034127;
			
			// aapt resource value: 0x7F050010
			public const int SpinnerLastAssignment = 2131034128;
			
			// aapt resource value: 0x7F050011
			public const int TextViewAction = 2131034129;
			
			// aapt resource value: 0x7F050012
			public const int TextViewActionLabel = 2131034130;
			
			// aapt resource value: 0x7F050013
			public const int TextViewAssignmentStatus = 2131034131;
			
			// aapt resource value: 0x7F050014
			public const int TextViewNote = 2131034132;
			
			// aapt resource value: 0x7F050015
			public const int TextViewRouteLabel = 2131034133;
			
			// aapt resource value: 0x7F050016
			public const int TextViewRouteName = 2131034134;
			
			// aapt resource value: 0x7F050017
			public const int TextViewStatus = 2131034135;
			
			// aapt resource value: 0x7F050018
			public const int TextViewStatusLabel = 2131034136;
			
			// aapt resource value: 0x7F050019
			public const int TextViewTimeStamp = 2131034137;
			
			// aapt resource value: 0x7F05001A
			public const int TextViewTimeStampLabel = 2131034138;
			
			// aapt resource value: 0x7F05001B
			public const int badgeContainer = 2131034139;
			
			// aapt resource value: 0x7F05001C
			public const int btnChangeBatteryOptimized = 2131034140;
			
			// aapt resource value: 0x7F05001D
			public const int btnChangeNotificationPermissions = 2131034141;
			
			// aapt resource value: 0x7F05001E
			public const int btnChangeRemoveUnusedPermissions = 2131034142;
			
			// aapt resource value: 0x7F05001F
			public const int btnChangeStatusDoNotDisturbChange = 2131034143;
			
			// aapt resource value: 0x7F050020
			public const int btnChangeStatusDoNotDisturbExclusion = 2131034144;
			
			// aapt resource value: 0x7F050021
			public const int btnSearch = 2131034145;
			
			// aapt resource value: 0x7F050022
			public const int btnSearchResultCount = 2131034146;
			
			// aapt resource value: 0x7F050023
			public const int btn_acceptVido = 2131034147;
			
			// aapt resource value: 0x7F050024
			public const int driverLoginButton = 2131034148;
			
			// aapt resource value: 0x7F050025
			public const int driverValidationLayout = 2131034149;
			
			// aapt resource value: 0x7F050026
			public const int error_txt = 2131034150;
			
			// aapt resource value: 0x7F050027
			public const int groupSpinner = 2131034151;
			
			// aapt resource value: 0x7F050028
			public const int imbDelete = 2131034152;
			
			// aapt resource value: 0x7F050029
			public const int ivBatteryOptimized = 2131034153;
			
			// aapt resource value: 0x7F05002A
			public const int ivPermissionDoNotDisturbChange = 2131034154;
			
			// aapt resource value: 0x7F05002B
			public const int ivPermissionDoNotDisturbExclusion = 2131034155;
			
			// aapt resource value: 0x7F05002C
			public const int ivPermissionNotifications = 2131034156;
			
			// aapt resource value: 0x7F05002D
			public const int ivRemoveUnusedPermissions = 2131034157;
			
			// aapt resource value: 0x7F05002E
			public const int layoutOnCallStatus = 2131034158;
			
			// aapt resource value: 0x7F05002F
			public const int llSearchResult = 2131034159;
			
			// aapt resource value: 0x7F050030
			public const int on_call_vehicle_list = 2131034160;
			
			// aapt resource value: 0x7F050031
			public const int progressBarCallOutStatus = 2131034161;
			
			// aapt resource value: 0x7F050032
			public const int progressCustomerCodeValidation = 2131034162;
			
			// aapt resource value: 0x7F050033
			public const int progressDriverLogin = 2131034163;
			
			// aapt resource value: 0x7F050034
			public const int row_action = 2131034164;
			
			// aapt resource value: 0x7F050035
			public const int row_timestamp = 2131034165;
			
			// aapt resource value: 0x7F050036
			public const int rvFragnmentQueuedAssignments = 2131034166;
			
			// aapt resource value: 0x7F050037
			public const int scrollViewLogFile = 2131034167;
			
			// aapt resource value: 0x7F050038
			public const int search_progress = 2131034168;
			
			// aapt resource value: 0x7F050039
			public const int search_vehicle_regnr_field = 2131034169;
			
			// aapt resource value: 0x7F05003A
			public const int send = 2131034170;
			
			// aapt resource value: 0x7F05003B
			public const int settings_content = 2131034171;
			
			// aapt resource value: 0x7F05003C
			public const int simulationSpinner = 2131034172;
			
			// aapt resource value: 0x7F05003D
			public const int tabBadge = 2131034173;
			
			// aapt resource value: 0x7F05003E
			public const int tabTitle = 2131034174;
			
			// aapt resource value: 0x7F05003F
			public const int tabs = 2131034175;
			
			// aapt resource value: 0x7F050040
			public const int textViewLog = 2131034176;
			
			// aapt resource value: 0x7F050041
			public const int textfield_customerCode = 2131034177;
			
			// aapt resource value: 0x7F050042
			public const int textfield_driverName = 2131034178;
			
			// aapt resource value: 0x7F050043
			public const int textfield_driverPhone = 2131034179;
			
			// aapt resource value: 0x7F050044
			public const int tvAction = 2131034180;
			
			// aapt resource value: 0x7F050045
			public const int tvBatteryOptimized = 2131034181;
			
			// aapt resource value: 0x7F050046
			public const int tvOnCallStatus = 2131034182;
			
			// aapt resource value: 0x7F050047
			public const int tvOnCallVehicle = 2131034183;
			
			// aapt resource value: 0x7F050048
			public const int tvPermissionDoNotDisturbChange = 2131034184;
			
			// aapt resource value: 0x7F050049
			public const int tvPermissionDoNotDisturbExclusion = 2131034185;
			
			// aapt resource value: 0x7F05004A
			public const int tvPermissionNotifications = 2131034186;
			
			// aapt resource value: 0x7F05004B
			public const int tvRemoveUnusedPermissions = 2131034187;
			
			// aapt resource value: 0x7F05004C
			public const int tvRoute = 2131034188;
			
			// aapt resource value: 0x7F05004D
			public const int tvStatus = 2131034189;
			
			// aapt resource value: 0x7F05004E
			public const int tvTime = 2131034190;
			
			// aapt resource value: 0x7F05004F
			public const int validateForCustomerButton = 2131034191;
			
			// aapt resource value: 0x7F050050
			public const int vehicle_name = 2131034192;
			
			// aapt resource value: 0x7F050051
			public const int vehicle_reg_nr = 2131034193;
			
			// aapt resource value: 0x7F050052
			public const int viewSimulationDialog = 2131034194;
			
			// aapt resource value: 0x7F050053
			public const int viewpager = 2131034195;
			
			static Id() {
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Id() {
			}
		}
		
		public class Layout {
			
			// aapt resource value: 0x7F060000
			public const int ActivateOnCall = 2131099648;
			
			// aapt resource value: 0x7F060001
			public const int ActivityLogFile = 2131099649;
			
			// aapt resource value: 0x7F060002
			public const int ActivityNewAssignments = 2131099650;
			
			// aapt resource value: 0x7F060003
			public const int FragmentNewAssignment = 2131099651;
			
			// aapt resource value: 0x7F060004
			public const int OnCallVehicleListItem = 2131099652;
			
			// aapt resource value: 0x7F060005
			public const int Queued_Assignment_ViewHolder = 2131099653;
			
			// aapt resource value: 0x7F060006
			public const int SearchVehicleRegNrLayout = 2131099654;
			
			// aapt resource value: 0x7F060007
			public const int TabItem = 2131099655;
			
			// aapt resource value: 0x7F060008
			public const int ViewSimulationDialog = 2131099656;
			
			// aapt resource value: 0x7F060009
			public const int activity_vido = 2131099657;
			
			// aapt resource value: 0x7F06000A
			public const int assignment_row = 2131099658;
			
			// aapt resource value: 0x7F06000B
			public const int dropdownvalue = 2131099659;
			
			// aapt resource value: 0x7F06000C
			public const int fragmentqueuedassignments = 2131099660;
			
			// aapt resource value: 0x7F06000D
			public const int login = 2131099661;
			
			// aapt resource value: 0x7F06000E
			public const int permissions = 2131099662;
			
			// aapt resource value: 0x7F06000F
			public const int settings = 2131099663;
			
			static Layout() {
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Layout() {
			}
		}
		
		public class Menu {
			
			// aapt resource value: 0x7F070000
			public const int activity_log_file_options = 2131165184;
			
			static Menu() {
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Menu() {
			}
		}
		
		public class Raw {
			
			// aapt resource value: 0x7F080000
			public const int MaxAlarm = 2131230720;
			
			// aapt resource value: 0x7F080001
			public const int bell = 2131230721;
			
			// aapt resource value: 0x7F080002
			public const int cool = 2131230722;
			
			// aapt resource value: 0x7F080003
			public const int message = 2131230723;
			
			static Raw() {
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Raw() {
			}
		}
		
		public class String {
			
			// aapt resource value: 0x7F090000
			public const int AbortedByServer = 2131296256;
			
			// aapt resource value: 0x7F090001
			public const int Accept = 2131296257;
			
			// aapt resource value: 0x7F090002
			public const int Accepted = 2131296258;
			
			// aapt resource value: 0x7F090003
			public const int Available = 2131296259;
			
			// aapt resource value: 0x7F090004
			public const int ButtonNo = 2131296260;
			
			// aapt resource value: 0x7F090005
			public const int ButtonOK = 2131296261;
			
			// aapt resource value: 0x7F090006
			public const int ButtonYes = 2131296262;
			
			// aapt resource value: 0x7F090007
			public const int Callout = 2131296263;
			
			// aapt resource value: 0x7F090008
			public const int CalloutNotification = 2131296264;
			
			// aapt resource value: 0x7F090009
			public const int CalloutNotificationText = 2131296265;
			
			// aapt resource value: 0x7F09000A
			public const int Denied = 2131296266;
			
			// aapt resource value: 0x7F09000B
			public const int DialogButtonClose = 2131296267;
			
			// aapt resource value: 0x7F09000C
			public const int DialogButtonLogOut = 2131296268;
			
			// aapt resource value: 0x7F09000D
			public const int Finished = 2131296269;
			
			// aapt resource value: 0x7F09000E
			public const int GB_AvisoAsignacion = 2131296270;
			
			// aapt resource value: 0x7F09000F
			public const int GB_AvisoCambioConductor = 2131296271;
			
			// aapt resource value: 0x7F090010
			public const int GB_MensajeCambioConductor = 2131296272;
			
			// aapt resource value: 0x7F090011
			public const int GB_MensajeDesaparicion = 2131296273;
			
			// aapt resource value: 0x7F090012
			public const int GB_MensajeSimulacro2 = 2131296274;
			
			// aapt resource value: 0x7F090013
			public const int GUI_AssignmentStateAbortedWithDate = 2131296275;
			
			// aapt resource value: 0x7F090014
			public const int GUI_AssignmentStateAcceptedWithDate = 2131296276;
			
			// aapt resource value: 0x7F090015
			public const int GUI_AssignmentStateFinishedWithDate = 2131296277;
			
			// aapt resource value: 0x7F090016
			public const int GUI_AssingnmentStateFull_Active = 2131296278;
			
			// aapt resource value: 0x7F090017
			public const int GUI_AssingnmentState_Finished = 2131296279;
			
			// aapt resource value: 0x7F090018
			public const int GUI_AssingnmentState_New = 2131296280;
			
			// aapt resource value: 0x7F090019
			public const int GUI_AssingnmentState_NewFull = 2131296281;
			
			// aapt resource value: 0x7F09001A
			public const int GUI_AssingnmentState_Started = 2131296282;
			
			// aapt resource value: 0x7F09001B
			public const int GUI_ButtonAccept = 2131296283;
			
			// aapt resource value: 0x7F09001C
			public const int GUI_ButtonAcceptQueue = 2131296284;
			
			// aapt resource value: 0x7F09001D
			public const int GUI_ButtonNo = 2131296285;
			
			// aapt resource value: 0x7F09001E
			public const int GUI_ButtonYes = 2131296286;
			
			// aapt resource value: 0x7F09001F
			public const int GUI_DialogAcceptAssignment = 2131296287;
			
			// aapt resource value: 0x7F090020
			public const int GUI_DialogAcceptAssignmentQuick = 2131296288;
			
			// aapt resource value: 0x7F090021
			public const int GUI_DialogAcceptQueue = 2131296289;
			
			// aapt resource value: 0x7F090022
			public const int GUI_DialogDenyAssignment = 2131296290;
			
			// aapt resource value: 0x7F090023
			public const int Loading = 2131296291;
			
			// aapt resource value: 0x7F090024
			public const int MenuSectionPermissions = 2131296292;
			
			// aapt resource value: 0x7F090025
			public const int MenuTextCancelSimulation = 2131296293;
			
			// aapt resource value: 0x7F090026
			public const int MenuTextPreferences = 2131296294;
			
			// aapt resource value: 0x7F090027
			public const int MenuTextSimulation = 2131296295;
			
			// aapt resource value: 0x7F090028
			public const int NoButtonText = 2131296296;
			
			// aapt resource value: 0x7F090029
			public const int OnCallStatusHeader = 2131296297;
			
			// aapt resource value: 0x7F09002A
			public const int OnCallStatusMessage = 2131296298;
			
			// aapt resource value: 0x7F09002B
			public const int SimulatedAssignmentNote = 2131296299;
			
			// aapt resource value: 0x7F09002C
			public const int SimulatedRouteName = 2131296300;
			
			// aapt resource value: 0x7F09002D
			public const int SimulatedScenario = 2131296301;
			
			// aapt resource value: 0x7F09002E
			public const int SimulationCanceled = 2131296302;
			
			// aapt resource value: 0x7F09002F
			public const int SimulationDialogMessage = 2131296303;
			
			// aapt resource value: 0x7F090030
			public const int SimulationNotStartedActiveAssignment = 2131296304;
			
			// aapt resource value: 0x7F090031
			public const int SimulationScheduledNotification = 2131296305;
			
			// aapt resource value: 0x7F090032
			public const int SimulationSpinnerDescription = 2131296306;
			
			// aapt resource value: 0x7F090033
			public const int StartQueuedTitle = 2131296307;
			
			// aapt resource value: 0x7F090034
			public const int Started = 2131296308;
			
			// aapt resource value: 0x7F090035
			public const int StartingQueuedCallout = 2131296309;
			
			// aapt resource value: 0x7F090036
			public const int TakenFromAnotherDevice = 2131296310;
			
			// aapt resource value: 0x7F090037
			public const int TestVehicleNotFoundAsk = 2131296311;
			
			// aapt resource value: 0x7F090038
			public const int TextOnCallOfflineDefault = 2131296312;
			
			// aapt resource value: 0x7F090039
			public const int TextOnCallOnline = 2131296313;
			
			// aapt resource value: 0x7F09003A
			public const int add = 2131296314;
			
			// aapt resource value: 0x7F09003B
			public const int app_name = 2131296315;
			
			// aapt resource value: 0x7F09003C
			public const int app_title_name = 2131296316;
			
			// aapt resource value: 0x7F09003D
			public const int assignmentAborted = 2131296317;
			
			// aapt resource value: 0x7F09003E
			public const int assignmentFinished = 2131296318;
			
			// aapt resource value: 0x7F09003F
			public const int btnCancel = 2131296319;
			
			// aapt resource value: 0x7F090040
			public const int btnNo = 2131296320;
			
			// aapt resource value: 0x7F090041
			public const int btnYes = 2131296321;
			
			// aapt resource value: 0x7F090042
			public const int clearCustomerKey = 2131296322;
			
			// aapt resource value: 0x7F090043
			public const int driverLoginConfirmation = 2131296323;
			
			// aapt resource value: 0x7F090044
			public const int driverLoginError = 2131296324;
			
			// aapt resource value: 0x7F090045
			public const int group = 2131296325;
			
			// aapt resource value: 0x7F090046
			public const int invalidCodeValidation = 2131296326;
			
			// aapt resource value: 0x7F090047
			public const int ios_alert_no = 2131296327;
			
			// aapt resource value: 0x7F090048
			public const int keyValidationError = 2131296328;
			
			// aapt resource value: 0x7F090049
			public const int lblEnterRegNr = 2131296329;
			
			// aapt resource value: 0x7F09004A
			public const int lblPutOnCall = 2131296330;
			
			// aapt resource value: 0x7F09004B
			public const int lblYouAreLoggingInOnVehicle = 2131296331;
			
			// aapt resource value: 0x7F09004C
			public const int lblYouAreLoggingInOnVehicleMessage = 2131296332;
			
			// aapt resource value: 0x7F09004D
			public const int loadDriverGroupsErrorOffline = 2131296333;
			
			// aapt resource value: 0x7F09004E
			public const int log_in = 2131296334;
			
			// aapt resource value: 0x7F09004F
			public const int name = 2131296335;
			
			// aapt resource value: 0x7F090050
			public const int noDriverGroupsDefined = 2131296336;
			
			// aapt resource value: 0x7F090051
			public const int portalKeyCheckError = 2131296337;
			
			// aapt resource value: 0x7F090052
			public const int pref_driverId = 2131296338;
			
			// aapt resource value: 0x7F090053
			public const int pref_logout_message = 2131296339;
			
			// aapt resource value: 0x7F090054
			public const int pref_logout_title = 2131296340;
			
			// aapt resource value: 0x7F090055
			public const int preferences = 2131296341;
			
			// aapt resource value: 0x7F090056
			public const int pushDisabled = 2131296342;
			
			// aapt resource value: 0x7F090057
			public const int pushDisabled_Message = 2131296343;
			
			// aapt resource value: 0x7F090058
			public const int redirectMsgOnCustomerKeyValidation = 2131296344;
			
			// aapt resource value: 0x7F090059
			public const int tag_wakelock = 2131296345;
			
			// aapt resource value: 0x7F09005A
			public const int tel_number = 2131296346;
			
			// aapt resource value: 0x7F09005B
			public const int validateForCustomerButton = 2131296347;
			
			// aapt resource value: 0x7F09005C
			public const int yes = 2131296348;
			
			static String() {
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private String() {
			}
		}
		
		public class Style {
			
			// aapt resource value: 0x7F0A0000
			public const int AppTheme = 2131361792;
			
			// aapt resource value: 0x7F0A0001
			public const int Splash = 2131361793;
			
			static Style() {
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Style() {
			}
		}
		
		public class Xml {
			
			// aapt resource value: 0x7F0B0000
			public const int preferences = 2131427328;
			
			// aapt resource value: 0x7F0B0001
			public const int provider_paths = 2131427329;
			
			static Xml() {
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Xml() {
			}
		}
	}
}
#pragma warning restore 1591
