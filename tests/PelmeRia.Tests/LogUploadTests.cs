using System.IO;
using System.Linq;
using Xunit;
using static PelmeRia.Tests.OnPhone;

namespace PelmeRia.Tests
{
	/// <summary>The log upload the server asks for: the app asks once a minute, so this test runs beside the others.</summary>
	[Collection("phone that waits")]
	public class LogUploadTests
	{
		[Fact]
		public void LogFilesAreUploadedWhenTheServerAsks()
		{
			Run(() =>
			{
				Start();
				Operator("logs request DEMO-1234 0701234567");
				LoggedIn();
				string kept = Server.Get<Servers.LoggingServiceStandIn>().UserFolder("DEMO-1234", "0701234567");
				Until(() => Kept(kept).Contains("Program started"), "the log file on the server", 75);
			});
		}

		/// <summary>The log file the server has kept, once it is written.</summary>
		static string Kept(string folder)
		{
			try
			{
				return File.ReadAllText(Directory.GetFiles(folder, "*.log").First());
			}
			catch (System.Exception)
			{
				return "";
			}
		}
	}
}
