// Stand-in for the app portal (QAAppPortal): GetAppConfiguration as the app's portalservice/PortalService.cs calls
// it, the package downloads it offers and the vendor's Google Play info page, from the "portal" part of data.json.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

namespace Servers
{
	public class PortalService : IService
	{
		const string ServicePath = "/QAAppPortal/PortalService.svc/basic";
		const string AppsPath = "/QAAppPortal/Apps/";
		static readonly XNamespace Portal = "http://schemas.datacontract.org/2004/07/QAAppPortal";

		readonly StandInServer server;
		readonly JObject data;

		public PortalService(StandInServer server)
		{
			this.server = server;
			data = (JObject)server.Data["portal"];
		}

		public bool Handle(HttpListenerContext context)
		{
			string path = context.Request.Url.AbsolutePath;
			if (path == ServicePath && context.Request.HttpMethod == "POST")
			{
				var request = new SoapRequest(context.Request);
				if (request.Operation != "GetAppConfiguration")
					return false;
				request.Reply(context, GetAppConfiguration(request.Text("strCustomerKey"), request.Text("strAppId"), request.Int("iCurrentVersion")));
				return true;
			}
			if (!path.StartsWith(AppsPath) || context.Request.HttpMethod != "GET")
				return false;
			// Apps/<app id>/GooglePlayInfo/info.txt is the vendor's info page, Apps/<app id>/<file> a package.
			var parts = path.Substring(AppsPath.Length).Split('/');
			var app = App(parts[0]);
			if (app == null)
				return false;
			if (parts.Length == 3 && parts[1] == "GooglePlayInfo" && parts[2] == "info.txt" && app["GooglePlayInfo"] != null)
			{
				StandInServer.Reply(context, 200, "text/plain; charset=utf-8", (string)app["GooglePlayInfo"]);
				return true;
			}
			var package = parts.Length == 2 ? Packages(app).FirstOrDefault(p => Path.GetFileName((string)p["File"]) == parts[1]) : null;
			if (package == null)
				return false;
			StandInServer.Reply(context, 200, "application/vnd.android.package-archive", File.ReadAllBytes(PackageFile(package)));
			return true;
		}

		public bool Command(string[] words, TextWriter output) => false;

		object[] GetAppConfiguration(string customerKey, string appId, int currentVersion)
		{
			var customer = customerKey == null ? null : data["customers"]?[customerKey];
			if (customer == null)
				return new object[] { new XElement(Portal + "ResultCode", "FAILED_INVALID_CUSTOMER_KEY") };
			var newest = Packages(App(appId)).Where(p => (int)p["Number"] > currentVersion).OrderByDescending(p => (int)p["Number"]).FirstOrDefault();
			// The settings as PelmeRiaSettings.SettingsFromConfig reads them.
			var settings = new XElement("PelmeRiaSettings",
				new XElement("GoogleCloudMessagingSenderId", (string)customer["GoogleCloudMessagingSenderId"]),
				new XElement("QuickMode", (bool?)customer["QuickMode"] ?? false),
				new XElement("Vido", (bool?)customer["Vido"] ?? false));
			return new object[]
			{
				new XElement(Portal + "Config", settings.ToString(SaveOptions.DisableFormatting)),
				// PortalClient downloads from the portal's address without "/PortalService.svc/basic", plus this.
				SoapRequest.Element(Portal + "PackageUpdateUrl", newest == null ? null : "/Apps/" + appId + "/" + Path.GetFileName((string)newest["File"])),
				new XElement(Portal + "ResultCode", newest == null ? "SUCCESS_NO_UPDATE" : "SUCCESS_NEW_UPDATE"),
				new XElement(Portal + "ServiceUrl", server.BaseUrl),
				SoapRequest.Element(Portal + "Version", (string)newest?["Version"]),
			};
		}

		JToken App(string appId) => appId == null ? null : data["apps"]?[appId];

		static JToken[] Packages(JToken app) => app?["packages"]?.ToArray() ?? new JToken[0];

		/// <summary>A package's file: absolute, or relative to the stand-in's folder.</summary>
		static string PackageFile(JToken package) => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, (string)package["File"]);
	}
}
