// Runs the app's tests on the phone: each test body in an AppDomain of its own (the app's Session, the device and the
// server stand-in keep their state in statics, so a new domain is a newly started phone), with the server stand-in on
// a free port of 127.0.0.1 and the app started by the device host (stubs/Device) in a device folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Resources;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using Android.Views;
using Android.Widget;
using DeviceHost;
using Newtonsoft.Json.Linq;
using Servers;
using StandIn;
using Xunit;
using Xunit.Sdk;

namespace PelmeRia.Tests
{
	/// <summary>
	/// Each test has a phone (an AppDomain) and a server of its own, so the two collections run side by side: the test
	/// that waits a minute on the app's own timer beside the others, one test after another in each.
	/// </summary>
	[CollectionDefinition("phone")]
	public class PhoneCollection : ICollectionFixture<PhonesOff>
	{
	}

	[CollectionDefinition("phone that waits")]
	public class WaitingPhoneCollection : ICollectionFixture<PhonesOff>
	{
	}

	/// <summary>Waits, when the tests are done, until every phone is switched off.</summary>
	public class PhonesOff : IDisposable
	{
		public void Dispose()
		{
			OnPhone.SwitchedOff();
		}
	}

	static class OnPhone
	{
		/// <summary>What every test's phone has unless the test says otherwise: the start's checks already passed.</summary>
		public static readonly string[] Granted = { "permission.android.permission.POST_NOTIFICATIONS=granted", "battery.ignore_optimizations=true", "notifications.policy_access=true" };

		static string Bin
		{
			get { return Path.GetDirectoryName(new Uri(typeof(OnPhone).Assembly.CodeBase).LocalPath); }
		}

		public static string NewFolder()
		{
			return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "pelmeria-" + Guid.NewGuid().ToString("N"))).FullName;
		}

		/// <summary>The phones of the tests before, being switched off.</summary>
		static readonly List<Thread> switchingOff = new List<Thread>();

		/// <summary>
		/// Runs the body on a newly started phone, in the device folder given (kept) or a new one. The phone is switched
		/// off (its domain unloaded) while the next tests run: the app's log shipping thread takes 5 s to end.
		/// </summary>
		public static void Run(CrossAppDomainDelegate body, string folder = null)
		{
			if (folder != null)
				SwitchedOff();
			var domain = AppDomain.CreateDomain("phone", null, new AppDomainSetup { ApplicationBase = Bin });
			string used = folder ?? NewFolder();
			try
			{
				domain.SetData("folder", used);
				domain.SetData("body", body);
				domain.DoCallBack(InDomain);
				var error = (string)domain.GetData("error");
				if (error != null)
					throw new XunitException(error);
			}
			finally
			{
				var off = new Thread(() =>
				{
					AppDomain.Unload(domain);
					if (folder == null)
						Directory.Delete(used, true);
				}) { IsBackground = true };
				off.Start();
				lock (switchingOff)
					switchingOff.Add(off);
			}
		}

		/// <summary>Waits until the phones of the tests before are switched off.</summary>
		public static void SwitchedOff()
		{
			List<Thread> threads;
			lock (switchingOff)
				threads = switchingOff.ToList();
			threads.ForEach(t => t.Join());
			lock (switchingOff)
				switchingOff.RemoveAll(threads.Contains);
		}

		static void InDomain()
		{
			try
			{
				((CrossAppDomainDelegate)AppDomain.CurrentDomain.GetData("body"))();
			}
			catch (Exception e)
			{
				string screen = "(no answer)";
				var t = new Thread(() => screen = Device.Describe());
				t.Start();
				t.Join(3000);
				AppDomain.CurrentDomain.SetData("error", e + "\n--- the phone's screen ---\n" + screen + "--- its log ---\n" + string.Join("\n", Device.LogLines.Skip(Math.Max(0, Device.LogLines.Count - 30))));
			}
			finally
			{
				Device.Reset();
				Server?.Dispose();
			}
		}

		public static StandInServer Server { get; private set; }

		public static string Folder
		{
			get { return (string)AppDomain.CurrentDomain.GetData("folder"); }
		}

		/// <summary>
		/// Starts the server stand-in (unless offline) with its data.json changed by data, without the vendor's Google Play
		/// notice (unless asked for: this old version of the app shows it on every return to the assignments screen) and
		/// keeping log files under the device folder; switches the phone on (a new device gets the host's settings and
		/// these, Granted unless given; a kept one is pointed at this server) and starts the app.
		/// </summary>
		public static void Start(string[] settings = null, Action<JObject> data = null, bool offline = false, Action beforeLaunch = null, bool googlePlayNotice = false)
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			string url = "http://127.0.0.1:" + port + "/";
			if (!offline)
			{
				var json = JObject.Parse(File.ReadAllText(Path.Combine(Bin, "data.json")));
				if (!googlePlayNotice)
					json["portal"]["apps"]["se.cytarix.PelmeRia.android"]["GooglePlayInfo"].Parent.Remove();
				json["logging"]["folder"] = Path.Combine(Folder, "server-logs");
				data?.Invoke(json);
				string file = Path.Combine(Folder, "data.json");
				File.WriteAllText(file, json.ToString());
				Server = StandInServer.Create(port, file).Start();
			}
			string deviceSettings = Path.Combine(Folder, "device.settings");
			if (!File.Exists(deviceSettings))
				File.WriteAllLines(deviceSettings, Program.Settings(url).Concat(settings ?? Granted).Concat(new[] { "push.interval=200" }));
			else if (!offline)
				File.WriteAllText(deviceSettings, Regex.Replace(File.ReadAllText(deviceSettings), @"http://127\.0\.0\.1:\d+/", url));
			Program.SwitchOn(Folder, url);
			beforeLaunch?.Invoke();
			Program.LaunchApp();
		}

		public static string Screen
		{
			get { return Device.Describe(); }
		}

		public static string Top
		{
			get { return Device.TopActivity?.GetType().Name; }
		}

		public static void Until(Func<bool> condition, string what, int seconds = 10)
		{
			for (var end = DateTime.Now.AddSeconds(seconds); !condition(); Thread.Sleep(50))
				if (DateTime.Now > end)
					throw new XunitException("Waited " + seconds + " s in vain for " + what);
			Device.WaitIdle();
		}

		/// <summary>Waits until the screen shows the text.</summary>
		public static void See(string text, int seconds = 10)
		{
			Until(() => Screen.Contains(text), "\"" + text + "\" on the screen", seconds);
		}

		public static void At(string activity, int seconds = 10)
		{
			Until(() => Top == activity, activity, seconds);
		}

		/// <summary>Presses the dialog button with that text once a dialog shows it.</summary>
		public static void Answer(string button)
		{
			See("button \"" + button + "\"");
			Device.PressButton(button);
		}

		public static string Text(string id)
		{
			return Device.RunOnUi(() => (Device.FindView(id) as TextView)?.Text);
		}

		public static bool Shown(string id)
		{
			return Device.FindViews(id).Count > 0;
		}

		/// <summary>An operator's command on the server stand-in's console, and its answer.</summary>
		public static string Operator(string command)
		{
			var output = new StringWriter();
			Server.Command(command, output);
			return output.ToString().Trim();
		}

		/// <summary>The app's text of that name (its Strings resources, else Resources/values).</summary>
		public static string S(string name)
		{
			var app = AppDomain.CurrentDomain.GetAssemblies().First(a => a.GetName().Name == "PelmeRia");
			return new ResourceManager("PelmeRia.Strings", app).GetString(name)
				?? XDocument.Load(Path.Combine(Bin, "Resources", "values", "Strings.xml")).Root.Elements("string").First(e => (string)e.Attribute("name") == name).Value;
		}

		/// <summary>On the login screen: validates the customer key, picks the driver group and logs the driver in.</summary>
		public static void LogIn(string key = "DEMO-1234", int group = 0, string name = "Anna Berg", string phone = "0701234567")
		{
			At("ActivityLogin");
			Device.Type("textfield_customerCode", key);
			Device.Tap("validateForCustomerButton");
			Until(() => Shown("driverValidationLayout"), "the driver fields");
			Device.Pick("groupSpinner", group);
			Device.Type("textfield_driverName", name);
			Device.Type("textfield_driverPhone", phone);
			Device.Tap("driverLoginButton");
			Answer(S("log_in"));
		}

		/// <summary>Logs in and waits for the assignments screen to show the driver's on-call status.</summary>
		public static void LoggedIn(string key = "DEMO-1234", int group = 0, string name = "Anna Berg", string phone = "0701234567")
		{
			LogIn(key, group, name, phone);
			At("NewAssignmentsActivity");
			Until(() => Shown("tvOnCallStatus"), "the on-call status");
		}

		/// <summary>The driver logs in while the operator has put them on call of a vehicle.</summary>
		public static void LoggedInOnCall(string key = "DEMO-1234", string name = "Anna Berg", string phone = "0701234567", string regNr = "ABC123", string driverId = "11")
		{
			Operator("changedriver " + regNr + " " + driverId);
			LoggedIn(key, 0, name, phone);
			Until(() => Text("tvOnCallStatus") == S("TextOnCallOnline"), "on call");
		}

		/// <summary>From the assignments screen: adds the vehicle by its registration number and goes on call on it.</summary>
		public static void PutOnCall(string regNr)
		{
			Device.Tap("layoutOnCallStatus");
			At("ActivateOnCallActivity");
			Device.PickMenuItem(S("add"));
			Device.Type("search_vehicle_regnr_field", regNr);
			Device.Tap("btnSearch");
			Until(() => Screen.Contains("TextView #vehicle_reg_nr \"" + regNr.ToUpperInvariant() + "\""), regNr + " in the list");
			Device.TapRow("on_call_vehicle_list", 0);
			Answer(S("btnYes"));
			At("NewAssignmentsActivity");
			Until(() => Text("tvOnCallStatus") == S("TextOnCallOnline"), "on call");
		}
	}
}
