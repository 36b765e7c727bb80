/*
 * Opens the settings, the log file, the permissions screen and the system prompts of a logged-in
 * app, and checks what they show and which system screens they open. OpenSettings is the shared
 * way in through the options menu. System screens opened by the app are answered with
 * Device.AnswerOpened.
 */
using System.IO;
using System.Linq;
using StandIn;
using Xunit;
using static PelmeRia.Tests.OnPhone;

namespace PelmeRia.Tests
{
	/// <summary>The settings, the log file, the permissions screen and the prompts for notifications and do not disturb.</summary>
	[Collection("phone")]
	public class SettingsTests
	{
		static void OpenSettings()
		{
			Device.PickMenuItem(S("MenuTextPreferences"));
			At("SettingsActivity");
		}

		[Fact]
		public void SettingsShowDriverAndVersionAndLogTheDriverOut()
		{
			Run(() =>
			{
				Start();
				LoggedIn();
				OpenSettings();
				See(string.Format(S("pref_driverId"), "Anna Berg"));
				See("\"5.7.41\"");
				Device.TapText("Log out");
				See(S("pref_logout_message"));
				Device.PressButton(S("pref_logout_title"));
				At("ActivityLogin");
				// After logout the customer code field is empty, so the next login starts from the
				// key.
				Assert.Equal("", Text("textfield_customerCode"));
			});
		}

		[Fact]
		public void RingtoneChosenWhenTheBuiltInSoundIsOffSoundsTheCallouts()
		{
			Run(() =>
			{
				Start();
				LoggedInOnCall();
				OpenSettings();
				// The ringtone choice can't be tapped while the built-in sound is on; the failed
				// tap surfaces as an InvalidOperationException.
				Assert.Throws<System.InvalidOperationException>(() => Device.TapText("Alarm sound"));
				Device.TapText("Use the built-in alarm sound");
				Device.TapText("Alarm sound");
				// The second ringtone in the picker is chosen, and the callout's sound must then
				// play from that ringtone's media URI.
				Device.PickItem(1);
				See("TextView \"Bell\"");
				Device.Back();
				Operator("callout ABC123 E18|Plough|");
				Until(() => Sound.Playing.Any(s => s.Contains("content://media/internal/audio/media/1")), "the bell");
			});
		}

		[Fact]
		public void LogFileIsShownAndSentByMail()
		{
			Run(() =>
			{
				Start();
				LoggedIn();
				OpenSettings();
				Device.TapText("Log file");
				At("ActivityLogFile");
				Assert.Contains("Program started", Text("textViewLog"));
				// Sending the log must open a chooser carrying an HTML mail to the support
				// address, with the flags shown.
				Device.PickMenuItem("Send");
				See("act=android.intent.action.CHOOSER");
				Assert.Contains("android.intent.extra.EMAIL=[support@vendor.example]", Screen);
				Assert.Contains("typ=text/html flg=0x1 ", Screen);
			});
		}

		[Fact]
		public void PermissionsScreenShowsTheStateAndOpensTheSettings()
		{
			Run(() =>
			{
				Start();
				LoggedIn();
				Device.PickMenuItem(S("MenuSectionPermissions"));
				At("ActivityPermissions");
				Assert.Equal(string.Format(S("NotificationsAreX"), S("On")), Text("tvPermissionNotifications"));
				Assert.Equal(string.Format(S("BatteryOptimizationIsX"), S("Off")), Text("tvBatteryOptimized"));
				// The unused-app state is waited for because it appears after the screen opens;
				// agreeing in the opened screen must turn it off.
				Until(() => Text("tvRemoveUnusedPermissions") == string.Format(S("AutomaticRemovalOfPermissionsIsX"), S("On")), "unused-app restrictions on");
				Device.Tap("btnChangeRemoveUnusedPermissions");
				Device.AnswerOpened(true);
				Until(() => Text("tvRemoveUnusedPermissions") == string.Format(S("AutomaticRemovalOfPermissionsIsX"), S("Off")), "unused-app restrictions off");
				Device.Tap("btnChangeNotificationPermissions");
				See("device screen (in front of the app): Intent { act=android.settings.APP_NOTIFICATION_SETTINGS");
			});
		}

		[Fact]
		public void DoNotDisturbPromptsLeadToTheirSettings()
		{
			Run(() =>
			{
				// Only the first two granted settings are given, so both do-not-disturb prompts
				// appear when the app comes back to the front.
				Start(settings: OnPhone.Granted.Take(2).ToArray());
				LoggedIn();
				Device.Home();
				Device.OpenApp();
				See(S("AllowNotificationExclusionDnD"));
				Device.PressButton(S("ButtonYes"));
				Device.AnswerOpened(true);
				See(S("AllowDoNotDisturb"));
				Device.PressButton(S("ButtonYes"));
				Device.AnswerOpened(true);
				Until(() => Device.Dialogs.Count == 0, "no more questions");
				// Once both have been answered, coming back again must ask nothing.
				Device.Home();
				Device.OpenApp();
				Assert.Empty(Device.Dialogs);
			});
		}

		[Fact]
		public void DisabledNotificationsArePromptedForAfterLogin()
		{
			Run(() =>
			{
				Start(settings: OnPhone.Granted.Concat(new[] { "notifications.enabled=false" }).ToArray());
				LoggedIn();
				// The prompt after login can come late, so the wait is 15.
				See(S("pushDisabled_Message"), 15);
				Device.PressButton(S("yes"));
				Until(() => Device.OpenedIntents.Any(i => i.ToString().Contains("act=android.settings.APP_NOTIFICATION_SETTINGS")), "the notification settings");
				See("device screen (in front of the app): Intent { act=android.settings.APP_NOTIFICATION_SETTINGS");
				Device.AnswerOpened(true);
			});
		}
	}
}
