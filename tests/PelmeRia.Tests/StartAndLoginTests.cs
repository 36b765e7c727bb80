/*
 * Takes the app from its first start through permissions, updates, the customer key and the driver
 * login. It checks the screens, intents and server calls each step produces. Some tests work below
 * the screen: one calls CalloutServiceClient directly, one holds a lock on the server's service
 * object, and one writes a package file for the portal to offer. The offline test reuses one
 * folder over three runs, so later starts find what the first login stored.
 */
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using CytaRix.Logging;
using PelmeRia.Data;
using PelmeRia.General;
using Servers;
using StandIn;
using Xunit;
using static PelmeRia.Tests.OnPhone;

namespace PelmeRia.Tests
{
	/// <summary>The start of the app, its updates, the customer key and the driver's login, as the driver goes through them.</summary>
	[Collection("phone")]
	public class StartAndLoginTests
	{
		[Fact]
		public void StartAsksForBatteryExemptionThenNotificationsUntilGranted()
		{
			Run(() =>
			{
				Start(settings: new string[0]);
				// With no settings granted, the start first opens the battery exemption request.
				See("device screen (in front of the app): Intent { act=android.settings.REQUEST_IGNORE_BATTERY_OPTIMIZATIONS");
				Device.AnswerOpened(true);
				Until(() => Device.PendingPermissions.Contains("android.permission.POST_NOTIFICATIONS"), "the notification permission prompt");
				// A refused notification permission brings a notice, and after OK the same
				// permission prompt appears again.
				Device.AnswerPermissions(false);
				Answer(S("ButtonOK"));
				Until(() => Device.PendingPermissions.Count == 1, "the prompt again");
				Device.AnswerPermissions(true);
				At("ActivityLogin");
				// The login screen sits on top of NewAssignmentsActivity, which stays first in the
				// stack.
				Assert.Equal("NewAssignmentsActivity", Device.Activities[0].GetType().Name);
			});
		}

		[Fact]
		public void CustomerKeyIsValidatedAtThePortal()
		{
			Run(() =>
			{
				Start();
				At("ActivityLogin");
				// The key button stays disabled until a key is typed.
				Assert.Contains("#validateForCustomerButton \"" + S("validateForCustomerButton") + "\" [disabled]", Screen);
				Device.Type("textfield_customerCode", "NOPE-0000");
				Device.Tap("validateForCustomerButton");
				See(S("portalKeyCheckError"));
				Device.PressButton("OK");
				Assert.False(Shown("driverValidationLayout"));
				Device.Type("textfield_customerCode", "DEMO-1234");
				// The tap and both waits happen while the test holds the lock on the server's
				// CalloutService object, and the screen must still go idle within a second.
				lock (Server.Get<CalloutService>())
				{
					Device.Tap("validateForCustomerButton");
					Thread.Sleep(2000);
					Assert.True(Device.WaitIdle(1000), "the screen is free while the driver groups load");
				}
				Until(() => Shown("driverValidationLayout"), "the driver fields");
				// A valid key shows the driver fields with two groups, and the same button then
				// clears the key.
				Assert.Contains("#groupSpinner selected 0 of 2", Screen);
				Assert.Equal(S("clearCustomerKey"), Text("validateForCustomerButton"));
			});
		}

		[Fact]
		public void DriverIsRefusedWithAnUnknownPhoneThenLogsIn()
		{
			Run(() =>
			{
				Start();
				LogIn(phone: "0700000000");
				See(S("driverLoginError"));
				Device.PressButton("OK");
				Device.Type("textfield_driverPhone", "0701234567");
				Device.Tap("driverLoginButton");
				Answer(S("log_in"));
				At("NewAssignmentsActivity");
				Until(() => Text("tvOnCallStatus") == S("TextOnCallOfflineDefault"), "not on call");
			});
		}

		[Fact]
		public void TwoDriversValidatedAtOnceAreEachReportedForThemselves()
		{
			Run(() =>
			{
				Start();
				var client = new CalloutServiceClient("DEMO-1234", "se.cytarix.PelmeRia.android", 0, Server.BaseUrl, new LogDispatcher());
				var validated = new ConcurrentBag<string>();
				// Each completion adds the name and id of its own driver. The ConcurrentBag
				// accepts adds from any thread, and the sort below removes any dependence on which
				// call ends first.
				client.DriverValidationCompleted += (ok, failed, driver) => validated.Add(driver.DriverName + " " + driver.DriverId);
				var group = new DriverGroup { Id = 1, Name = "Snow clearing" };
				client.ValidateDriverAsync("Anna Berg", "0701234567", group);
				client.ValidateDriverAsync("Erik Lund", "0707654321", group);
				Until(() => validated.Count == 2, "both validations");
				// Each driver must come back with its own id, 11 and 12, so neither call's result
				// is reported as the other's.
				Assert.Equal(new[] { "Anna Berg 11", "Erik Lund 12" }, validated.OrderBy(v => v));
			});
		}

		[Fact]
		public void PortalOffersANewPackageThatIsDownloadedAndInstalled()
		{
			Run(() =>
			{
				Start(data: d => d["portal"]["apps"]["se.cytarix.PelmeRia.android"] = Newtonsoft.Json.Linq.JObject.FromObject(new
				{
					packages = new[] { new { Number = 50704200, Version = "5.7.42", File = WriteApk() } }
				}));
				At("ActivityLogin");
				Device.Type("textfield_customerCode", "DEMO-1234");
				Device.Tap("validateForCustomerButton");
				See(string.Format(S("NewUpdateAvailable"), "5.7.42"));
				Device.PressButton(S("ButtonYes"));
				Until(() => Device.OpenedIntents.Any(i => i.ToString().Contains("application/vnd.android.package-archive")), "the installer");
				// The file the app downloaded as update.apk must match the offered package byte
				// for byte.
				Assert.Equal(File.ReadAllBytes(Path.Combine(Folder, "new.apk")), File.ReadAllBytes(Directory.GetFiles(Folder, "update.apk", SearchOption.AllDirectories).Single()));
			});
		}

		static string WriteApk()
		{
			string apk = Path.Combine(Folder, "new.apk");
			// Each byte is its index cast to byte, so the values run from 0 to 255 and wrap: entry
			// 256 is 0 again.
			File.WriteAllBytes(apk, Enumerable.Range(0, 5000).Select(i => (byte)i).ToArray());
			return apk;
		}

		[Fact]
		public void OldVersionIsSentToGooglePlayByTheVendorsNotice()
		{
			Run(() =>
			{
				Start(googlePlayNotice: true);
				LoggedIn();
				See((string)Server.Data["portal"]["apps"]["se.cytarix.PelmeRia.android"]["GooglePlayInfo"]);
				Device.PressButton(S("GoToGooglePlay"));
				// The notice's button must open a store details page through a market URI.
				Assert.Contains(Device.OpenedIntents, i => i.ToString().Contains("dat=market://details?id=se.vendor.PelmeRia2.android"));
			});
		}

		[Fact]
		public void PlayInAppUpdateIsOfferedOnlyWhenThePlayStoreHasOne()
		{
			Run(() =>
			{
				// The Play Store reports an update before launch; refusing its flow and then the
				// app's follow-up question must lead on to the login.
				Start(beforeLaunch: () => PlayStore.SetUpdateAvailable(50704200));
				See(S("NewUpdateAvailableQuestion"));
				Device.PressButton(S("Update"));
				Until(() => PlayStore.UpdateFlowShowing, "the Play Store's update screen");
				PlayStore.AnswerUpdateFlow(false);
				Answer(S("NoThanks"));
				At("ActivityLogin");
			});
		}

		[Fact]
		public void DriverLogsInOfflineWithTheStoredLoginWhenThePortalIsDownOrRefusesTheKey()
		{
			// One folder serves all three runs, so the second and third starts find the login
			// stored by the first; finally switches the phone off and then deletes the folder.
			string folder = NewFolder();
			try
			{
				Run(() =>
				{
					Start();
					LoggedIn();
				}, folder);
				Run(() =>
				{
					// Started offline, the app must go straight to the assignments with the
					// offline status and a connection toast, never to the login.
					Start(offline: true);
					At("NewAssignmentsActivity");
					Until(() => Text("tvOnCallStatus") == S("OfflineVehicle"), "the offline status");
					Assert.Contains(S("CheckConnection"), Device.Toasts);
					Assert.DoesNotContain(Device.Activities, a => a.GetType().Name == "ActivityLogin");
				}, folder);
				Run(() =>
				{
					// Removing the customer's entry from the portal data makes the key unknown,
					// and the stored login must still open the assignments.
					Start(data: d => d["portal"]["customers"]["DEMO-1234"].Parent.Remove());
					At("NewAssignmentsActivity");
					Until(() => Text("tvOnCallStatus") == S("OfflineVehicle"), "the offline status");
				}, folder);
			}
			finally
			{
				SwitchedOff();
				Directory.Delete(folder, true);
			}
		}
	}
}
