/*
 * Drives the app on a simulated phone through callouts from the operator. Each test starts the
 * phone, logs a driver in, sends commands through Operator and then waits on screen texts,
 * notifications, sounds and toasts. Read, SeeCallout and SeeStatus wrap Until, so every tap comes
 * only after the screen shows the expected state and a further second has passed. CalloutAccepted
 * chains the callout, the accept and its confirmation into the step most tests need before they
 * start or queue another callout. The class belongs to the phone collection, so its tests never
 * run alongside the other phone tests.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using PelmeRia.cytarix.webservices.calloutservice;
using StandIn;
using Xunit;
using static PelmeRia.Tests.OnPhone;

namespace PelmeRia.Tests
{
	/// <summary>Callouts reaching the driver (push, polling, the background alarm, the drill) and the driver's answers.</summary>
	[Collection("phone")]
	public class CalloutTests
	{
		/// <summary>
		/// Waits for what the driver reads before tapping, then as long as reading takes: the app's poll that brought
		/// the change may still be checking it with the server, and a tap before that ends is lost.
		/// </summary>
		static void Read(Func<bool> condition, string what)
		{
			Until(condition, what);
			Thread.Sleep(1000);
		}

		static void SeeCallout(string route)
		{
			// A callout counts as seen only when both its route and the new state are shown, so an
			// older callout with the same route in another state does not pass.
			Read(() => Text("TextViewRouteName") == route && Text("TextViewStatus") == S("GUI_AssingnmentState_NewFull"), "the callout " + route);
		}

		static void SeeStatus(string name)
		{
			Read(() => Text("TextViewStatus") == S(name), "the status " + S(name));
		}

		/// <summary>The operator calls out the driver on call of the vehicle, who accepts.</summary>
		static void CalloutAccepted(string regNr, string route)
		{
			// The command carries the registration and the route, then action and note after bars:
			// "callout ABC123 E18 north|Plough the ramp|Gate 3" shows route "E18 north", action
			// "Plough the ramp" and note "Gate 3".
			Operator("callout " + regNr + " " + route + "|Plough|");
			SeeCallout(route);
			Device.Tap("ButtonAcceptNew");
			Answer(S("GUI_ButtonYes"));
			SeeStatus("GUI_AssingnmentStateFull_Active");
		}

		[Fact]
		public void CalloutByPushWhileAwayIsNotifiedWithSoundAndOpened()
		{
			Run(() =>
			{
				Start();
				LoggedInOnCall();
				// The polling alarm's first background poll, at once on call, would notify the callout in its own words.
				Until(() => Device.LogLines.Any(l => l.Contains("Stop service PelmeRia.General.PollingAlarmReceiver")), "the first background poll");
				// The app is sent to the background before the callout, so the callout has to
				// reach the driver as a notification rather than on the open screen.
				Device.Home();
				Operator("callout ABC123 E18 north|Plough the ramp|Gate 3");
				Until(() => Notifications.Posted.Any(n => n.StartsWith("1: PelmeRia: " + S("GB_AvisoAsignacion"))), "the callout's notification");
				// The sound service starts just after the notification is posted.
				Until(() => Sound.Playing.Any(), "the callout's sound");
				Notifications.Open(1);
				At("NewAssignmentsActivity");
				SeeCallout("E18 north");
				Assert.Equal("Plough the ramp", Text("TextViewAction"));
				Assert.Equal("Gate 3", Text("TextViewNote"));
			});
		}

		[Fact]
		public void CalloutByPushWhileTheSplashWaitsIsNotified()
		{
			Run(() =>
			{
				// Before start, the stored push token and the server's device id for the driver
				// are made equal, and driver 11 is put on the first vehicle; the test itself never
				// logs in.
				Directory.CreateDirectory(Path.Combine(Folder, "firebase"));
				File.WriteAllText(Path.Combine(Folder, "firebase", "token"), "installed-before");
				// The battery settings are left out of the granted ones, so the start stays on the
				// splash while the callout arrives.
				Start(Granted.Where(s => !s.StartsWith("battery")).ToArray(), d =>
				{
					d["callout"]["customers"]["DEMO-1234"]["drivers"][0]["DeviceId"] = "installed-before";
					d["callout"]["customers"]["DEMO-1234"]["vehicles"][0]["DriverId"] = 11;
				});
				Operator("callout ABC123 E18|Plough|");
				Until(() => Notifications.Posted.Any(n => n.StartsWith("1: PelmeRia: " + S("GB_AvisoAsignacion"))), "the callout's notification");
				Assert.Equal("ActivitySplash", Top);
				Assert.Empty(Device.Crashes);
			});
		}

		[Fact]
		public void CalloutBeforeLoginArrivesByPollingWithSound()
		{
			Run(() =>
			{
				Start();
				// Driver 11 gets the vehicle and the callout is sent before the login, so the
				// callout must already be on the screen right after the login.
				Operator("changedriver ABC123 11");
				Operator("callout ABC123 Rv4|Sand|");
				LoggedIn();
				SeeCallout("Rv4");
				Assert.NotEmpty(Sound.Playing);
			});
		}

		[Fact]
		public void BackgroundPollingAlarmNotifiesACalloutWithItsSound()
		{
			Run(() =>
			{
				// The extra push.url setting is added to the granted ones; the callout then has to
				// be notified after two minutes of passed time.
				Start(settings: Granted.Concat(new[] { "push.url=" }).ToArray());
				LoggedIn();
				PutOnCall("ABC123");
				Operator("changedriver GHI789 11");
				// The vehicle change reaches the screen only with a status poll, so a longer wait
				// of 40 is given.
				Until(() => Text("tvOnCallVehicle") == "[GHI789] - Sander 1", "the status poll's new vehicle", 40);
				Device.Home();
				Operator("callout GHI789 Night|Sand|");
				Device.PassTime(TimeSpan.FromMinutes(2));
				Until(() => Notifications.Posted.Any(n => n.StartsWith("1: " + S("CalloutNotification"))), "the alarm's notification");
				// The notification's sound must be a resource URI of the app's package and must
				// not be given by a path containing /Raw/.
				Assert.Contains("sound android.resource://se.cytarix.PelmeRia.android/", Notifications.Posted[0]);
				Assert.DoesNotContain("/Raw/", Notifications.Posted[0]);
			});
		}

		[Fact]
		public void CalloutIsAcceptedStartedAndFinished()
		{
			Run(() =>
			{
				// The ringer starts silent so the test can see the app set it back to silent after
				// the callout's sound.
				Start(Granted.Concat(new[] { "audio.ringer=Silent" }).ToArray());
				LoggedInOnCall();
				CalloutAccepted("ABC123", "E18");
				Until(() => Device.LogLines.Any(l => l.EndsWith("ringer mode set to Silent")), "the phone back on silent once the sound stops");
				Device.Tap("ButtonStartAccepted");
				SeeStatus("GUI_AssingnmentState_Started");
				Device.Tap("ButtonFinishStarted");
				SeeStatus("GUI_AssingnmentState_Finished");
			});
		}

		[Fact]
		public void CalloutAcceptedOnAnotherPhoneShowsWhenItWasAccepted()
		{
			Run(() =>
			{
				Start();
				Operator("changedriver ABC123 11");
				// The reply's second word is the callout's id, parsed as an int, and its third
				// word goes to AcceptAssignment unchanged.
				string[] callout = Operator("callout ABC123 E18|Plough|").Split(' ');
				// Waiting over a second puts the accept time, read at second precision, in a later
				// second than the callout: a callout at 10:00:00.9 and a read at 10:00:02.0 give
				// "…10:00:02", so a shown "…10:00:00" fails below.
				Thread.Sleep(1100);
				string accepted = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
				var otherPhone = new CalloutService { Url = Server.BaseUrl + "CalloutService.svc/basic" };
				Assert.Equal(ServiceResponseCode.Ok, otherPhone.AcceptAssignment("DEMO-1234", 11, true, int.Parse(callout[1]), true, callout[2]).Code);
				LoggedIn();
				SeeStatus("GUI_AssingnmentStateFull_Active");
				// Ordinal comparison orders these as times because yyyy-MM-dd HH:mm:ss puts larger
				// units first, each with a fixed width.
				Assert.True(string.CompareOrdinal(Text("TextViewTimeStamp"), accepted) >= 0, Text("TextViewTimeStamp") + " is before the accept at " + accepted);
			});
		}

		[Fact]
		public void CalloutIsDenied()
		{
			Run(() =>
			{
				Start();
				LoggedInOnCall();
				Operator("callout ABC123 E18|Plough|");
				SeeCallout("E18");
				Device.Tap("ButtonRejectNew");
				Answer(S("GUI_ButtonYes"));
				Until(() => Shown("LinearLayoutNoAssignment"), "no assignment");
			});
		}

		[Fact]
		public void QuickModeAcceptFinishesTheCallout()
		{
			Run(() =>
			{
				Start();
				LoggedInOnCall("QUICK-5678", "Olle Ek", "0701112233", "JKL012", "31");
				Operator("callout JKL012 Yard|Salt|");
				SeeCallout("Yard");
				Device.Tap("ButtonAcceptNew");
				See(S("GUI_DialogAcceptAssignmentQuick"));
				Device.PressButton(S("GUI_ButtonYes"));
				SeeStatus("GUI_AssingnmentState_Finished");
			});
		}

		[Fact]
		public void VidoNoticeFollowsTheFinish()
		{
			Run(() =>
			{
				// Quick mode is turned off for the quick customer, so accept, start and finish
				// each apply, and the finish passes through ActivityVido before the callout screen
				// returns.
				Start(data: d => d["portal"]["customers"]["QUICK-5678"]["QuickMode"] = false);
				LoggedInOnCall("QUICK-5678", "Olle Ek", "0701112233", "JKL012", "31");
				CalloutAccepted("JKL012", "Yard");
				Device.Tap("ButtonStartAccepted");
				SeeStatus("GUI_AssingnmentState_Started");
				Device.Tap("ButtonFinishStarted");
				At("ActivityVido");
				Device.Tap("btn_acceptVido");
				At("NewAssignmentsActivity");
				SeeStatus("GUI_AssingnmentState_Finished");
			});
		}

		[Fact]
		public void SecondCalloutIsQueuedAndStartedFromTheQueue()
		{
			Run(() =>
			{
				Start();
				LoggedInOnCall();
				// The queue fragment is set up on the UI thread before any callout, so a second
				// callout can be offered for the queue.
				Device.RunOnUi(((PelmeRia.GUI.NewAssignmentsActivity)Device.TopActivity).InitializeQueueFragment);
				CalloutAccepted("ABC123", "First");
				Operator("callout ABC123 Second|Sand|");
				// With a callout active, the accept button shows the queue text, which tells the
				// offer apart from a plain new callout.
				Read(() => Text("TextViewRouteName") == "Second" && Text("ButtonAcceptNew") == S("GUI_ButtonAcceptQueue"), "the offer for the queue");
				Device.Tap("ButtonAcceptNew");
				See(S("GUI_DialogAcceptQueue"));
				Device.PressButton(S("GUI_ButtonYes"));
				Read(() => Device.Toasts.Contains(S("AssignmentQueued")) && Text("TextViewRouteName") == "First", "the first callout back");
				Device.Tap("ButtonStartAccepted");
				SeeStatus("GUI_AssingnmentState_Started");
				Device.Tap("ButtonFinishStarted");
				See(S("AcceptFirstInQueue"));
				Device.PressButton(S("ButtonNo"));
				Device.TapText(S("Queue"));
				Device.TapRow("rvFragnmentQueuedAssignments", 0);
				See(S("StartingQueuedCallout"));
				Device.PressButton(S("ButtonYes"));
				Until(() => Text("TextViewRouteName") == "Second" && Text("TextViewStatus") == S("GUI_AssingnmentStateFull_Active"), "the queued callout started");
				// Reads the repository's private AssignmentsUpdated event field by reflection.
				// After the queue tab has been opened, exactly one handler may belong to
				// FragmentQueuedAssignments, so a handler subscribed twice fails here.
				var updated = (Delegate)typeof(PelmeRia.Data.AssignmentRepository).GetField("AssignmentsUpdated", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(PelmeRia.General.Session.AssignmentRepository);
				Assert.Single(updated.GetInvocationList(), d => d.Target is PelmeRia.GUI.FragmentQueuedAssignments);
			});
		}

		[Fact]
		public void OfferForTheQueueIsDeniedAndTheRunningCalloutGoesOn()
		{
			Run(() =>
			{
				Start();
				LoggedInOnCall();
				CalloutAccepted("ABC123", "First");
				Operator("callout ABC123 Second|Sand|");
				Read(() => Text("ButtonAcceptNew") == S("GUI_ButtonAcceptQueue"), "the offer for the queue");
				Device.Tap("ButtonRejectNew");
				Answer(S("GUI_ButtonYes"));
				Read(() => Text("TextViewRouteName") == "First" && Text("TextViewStatus") == S("GUI_AssingnmentStateFull_Active"), "the first callout back");
				Device.Tap("ButtonStartAccepted");
				SeeStatus("GUI_AssingnmentState_Started");
			});
		}

		[Fact]
		public void ServerAbortsTheCalloutThenAnotherDriverTakesTheVehicle()
		{
			Run(() =>
			{
				Start();
				LoggedInOnCall();
				string id = Operator("callout ABC123 E18|Plough|").Split(' ')[1];
				SeeCallout("E18");
				Operator("abort " + id);
				Until(() => Device.Toasts.Contains(S("assignmentAborted")), "the abort");
				SeeStatus("GUI_AssignmentStateAbortedWithDate");
				// Handing the vehicle to driver 12 must bring the other device's message with that
				// driver's name and take this phone off call.
				Operator("changedriver ABC123 12");
				See(string.Format(S("TakenFromAnotherDevice"), "Erik Lund"));
				Until(() => Text("tvOnCallStatus") == S("TextOnCallOfflineDefault"), "off call");
			});
		}

		[Fact]
		public void CalloutDrillArrivesAfterItsDelay()
		{
			Run(() =>
			{
				Start();
				LoggedIn();
				Device.PickMenuItem(S("MenuTextSimulation"));
				See(S("SimulationDialogMessage"));
				Device.PressButton("OK");
				// The toast ends with the delay; passing the same ten seconds must bring the
				// drill's callout under its own route name.
				Assert.Contains(S("SimulationScheduledNotification") + " 10 seconds.", Device.Toasts);
				Device.PassTime(TimeSpan.FromSeconds(10));
				SeeCallout(S("SimulatedRouteName"));
			});
		}
	}
}
