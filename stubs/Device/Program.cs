// The device host: plays the phone that runs the app. It loads PelmeRia.dll on the Android stand-in (stubs/Android),
// starts its launcher activity in a device folder (new or kept), shows the screen as text and lets a person, or a
// script on standard input, act on it. Start the server stand-in (stubs/Servers) first: a new device's settings
// file points the addresses the app names (portal, vendor info page, logging service) and the push relay at it.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Reflection;
using System.Threading;
using StandIn;
using Phone = StandIn.Device;

namespace DeviceHost
{
	public static class Program
	{
		public const string DefaultServer = "http://127.0.0.1:8780/";

		const string Help = "commands: screen | type ID TEXT | tap ID[#N] | tap \"TEXT\" | row LIST N | pick SPINNER N | menu ID|TITLE|up"
			+ " | dialog BUTTON | item N | permission grant|deny | settings allow|deny | playstore accept|decline | back | home | app"
			+ " | notification ID | gps LAT LON | wait SECONDS | pass SECONDS | log | quit";

		/// <summary>A new device's settings: the app's fixed addresses and the push relay lead to the server stand-in.</summary>
		public static string[] Settings(string server)
		{
			return new[]
			{
				"address.http://webservices.portal.example/=" + server,
				"address.http://webservices.vendor.example/=" + server,
				"address.https://logging.example/=" + server,
				"push.url=" + server,
				"ping.host=127.0.0.1",
			};
		}

		/// <summary>Switches the phone on in the folder (its device.settings, new or begun by hand, gets the Settings it lacks).</summary>
		public static void SwitchOn(string folder, string server)
		{
			Directory.CreateDirectory(folder);
			string file = Path.Combine(folder, "device.settings");
			string[] kept = File.Exists(file) ? File.ReadAllLines(file) : new string[0];
			File.WriteAllLines(file, kept.Concat(Settings(server).Where(s => !kept.Any(k => k.StartsWith(s.Substring(0, s.IndexOf('=') + 1))))));
			Phone.Start(folder);
		}

		/// <summary>Loads the app beside this program and starts its launcher activity.</summary>
		public static void LaunchApp()
		{
			Phone.Launch(Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PelmeRia.dll")));
		}

		static void Main(string[] args)
		{
			SwitchOn(args.Length > 0 ? args[0] : "device", args.Length > 1 ? args[1] : DefaultServer);
			LaunchApp();
			Console.WriteLine(Phone.Describe());
			string line;
			while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
			{
				// "#" after a space starts a comment ("tap ID#N" has none).
				line = Regex.Replace(line, @"(^|\s)#.*$", "").Trim();
				if (line.Length == 0)
					continue;
				Console.WriteLine("> " + line);
				try
				{
					if (Run(line))
						Console.WriteLine(Phone.Describe());
				}
				catch (Exception e)
				{
					Console.WriteLine("! " + (e.InnerException ?? e).Message);
				}
			}
			Phone.Reset();
			Environment.Exit(0);
		}

		/// <summary>Runs one command; true when the screen is to be shown after it.</summary>
		static bool Run(string line)
		{
			int space = line.IndexOf(' ');
			string command = space < 0 ? line : line.Substring(0, space);
			string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
			string[] words = rest.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
			switch (command)
			{
				case "screen":
					break;
				case "type":
					Phone.Type(words[0], words.Length > 1 ? Unquote(words[1]) : "");
					break;
				case "tap":
					if (rest.StartsWith("\""))
						Phone.TapText(Unquote(rest));
					else if (rest.Contains("#"))
						Phone.Tap(rest.Substring(0, rest.IndexOf('#')), int.Parse(rest.Substring(rest.IndexOf('#') + 1)));
					else
						Phone.Tap(rest);
					break;
				case "row":
					Phone.TapRow(words[0], int.Parse(words[1]));
					break;
				case "pick":
					Phone.Pick(words[0], int.Parse(words[1]));
					break;
				case "menu":
					int id;
					if (rest == "up")
						Phone.PickMenuItem(Android.Resource.Id.Home);
					else if (int.TryParse(rest, out id))
						Phone.PickMenuItem(id);
					else
						Phone.PickMenuItem(Unquote(rest));
					break;
				case "dialog":
					Phone.PressButton(Unquote(rest));
					break;
				case "item":
					Phone.PickItem(int.Parse(rest));
					break;
				case "permission":
					Phone.AnswerPermissions(rest == "grant");
					break;
				case "settings":
					Phone.AnswerOpened(rest == "allow");
					break;
				case "playstore":
					PlayStore.AnswerUpdateFlow(rest == "accept");
					break;
				case "back":
					Phone.Back();
					break;
				case "home":
					Phone.Home();
					break;
				case "app":
					Phone.OpenApp();
					break;
				case "notification":
					Notifications.Open(int.Parse(rest));
					break;
				case "gps":
					string[] position = rest.Split(' ');
					Phone.FeedLocation("gps", double.Parse(position[0], CultureInfo.InvariantCulture), double.Parse(position[1], CultureInfo.InvariantCulture));
					break;
				case "wait":
					Thread.Sleep((int)(double.Parse(rest, CultureInfo.InvariantCulture) * 1000));
					Phone.WaitIdle();
					break;
				case "pass":
					Phone.PassTime(TimeSpan.FromSeconds(double.Parse(rest, CultureInfo.InvariantCulture)));
					break;
				case "log":
					foreach (var entry in Phone.LogLines)
						Console.WriteLine(entry);
					return false;
				default:
					Console.WriteLine(Help);
					return false;
			}
			return true;
		}

		static string Unquote(string text)
		{
			return text.Length >= 2 && text.StartsWith("\"") && text.EndsWith("\"") ? text.Substring(1, text.Length - 2) : text;
		}
	}
}
