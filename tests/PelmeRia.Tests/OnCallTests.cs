/*
 * Checks the on-call part of the app. The tests log in, put a vehicle on call through the shared
 * helpers, and then follow the on-call texts while the driver, the operator or the server changes
 * who has the vehicle.
 */
using System.Linq;
using Android.Widget;
using StandIn;
using Xunit;
using static PelmeRia.Tests.OnPhone;

namespace PelmeRia.Tests
{
	/// <summary>Putting a vehicle on call and taking it off, and the on-call status the app keeps.</summary>
	[Collection("phone")]
	public class OnCallTests
	{
		[Fact]
		public void VehiclesAreAddedDeletedPutOnCallAndTakenOff()
		{
			Run(() =>
			{
				Start();
				LoggedIn();
				PutOnCall("def456");
				Assert.Equal("[DEF456] - Plough 2", Text("tvOnCallVehicle"));
				// Once the app is on call, the operator's rest query must show an app version
				// report.
				Until(() => Operator("rest show P2").Contains("app version {\"MobileApp\""), "the app version report");
				Device.Tap("layoutOnCallStatus");
				Answer(S("DialogButtonLogOut"));
				Until(() => Text("tvOnCallStatus") == S("TextOnCallOfflineDefault"), "off call");
				PutOnCall("GHI789");
				Device.Tap("layoutOnCallStatus");
				Answer(S("DialogButtonLogOut"));
				Device.Tap("layoutOnCallStatus");
				At("ActivateOnCallActivity");
				Assert.Contains("#on_call_vehicle_list 2 rows", Screen);
				// The delete button is tapped at the row where the registration view reads DEF456,
				// so the test does not depend on the list order.
				Device.Tap("imbDelete", Device.FindViews("vehicle_reg_nr").ToList().FindIndex(v => ((TextView)v).Text == "DEF456"));
				Until(() => Screen.Contains("#on_call_vehicle_list 1 rows"), "one vehicle left");
				Device.TapRow("on_call_vehicle_list", 0);
				Answer(S("btnYes"));
				At("NewAssignmentsActivity");
				Until(() => Text("tvOnCallVehicle") == "[GHI789] - Sander 1", "on call on GHI789");
			});
		}

		[Fact]
		public void VehicleWithAnotherDriversCalloutIsTakenOverWhenForced()
		{
			Run(() =>
			{
				Start();
				Operator("changedriver ABC123 12");
				// The vehicle already has a callout for driver 12 before this driver asks for it.
				Assert.Contains("Called", Operator("callout ABC123 E18|Plough|"));
				LoggedIn();
				Device.Tap("layoutOnCallStatus");
				Device.PickMenuItem(S("add"));
				Device.Type("search_vehicle_regnr_field", "ABC123");
				Device.Tap("btnSearch");
				Until(() => Shown("vehicle_reg_nr"), "ABC123 in the list");
				Device.TapRow("on_call_vehicle_list", 0);
				Answer(S("btnYes"));
				See(S("TestVehicleNotFoundAsk"));
				// Answering yes forces the take-over, and the vehicle goes on call for this
				// driver.
				Device.PressButton(S("btnYes"));
				At("NewAssignmentsActivity");
				Until(() => Text("tvOnCallVehicle") == "[ABC123] - Plough 1", "on call on ABC123");
			});
		}

		[Fact]
		public void OnCallStatusFollowsTheServer()
		{
			Run(() =>
			{
				Start();
				Operator("changedriver GHI789 11");
				LoggedIn();
				// The vehicle comes from the server's assignment, with no choice made on the
				// phone.
				Until(() => Text("tvOnCallVehicle") == "[GHI789] - Sander 1", "the vehicle the server has the driver on");
				Assert.Equal(S("TextOnCallOnline"), Text("tvOnCallStatus"));
			});
		}
	}
}
