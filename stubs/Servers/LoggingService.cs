// Stand-in for the logging service (QALoggingService/LoggingService.svc) that 006's LoggingService.cs proxy calls:
// SubmitLogFile, SubmitCrashReport and CheckAwaitingLogFileRequest as SOAP 1.1 document/literal. Submitted files
// (unzipped) and crash texts are kept under the folder of the "logging" part of data.json, one folder per customer
// and user; the operator command "logs request CUSTOMER USER" asks that customer's user for their log files.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Xml;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

namespace Servers
{
	/// <summary>
	/// Handle answers only POSTs to the service path. It takes the first element inside the SOAP
	/// Body and picks the operation by that element's local name. It then wraps the returned
	/// elements in an OperationResponse element holding an OperationResult element. An operation
	/// name it does not know returns false, so the server tries the next service. Customer and user
	/// names go through Safe, which turns invalid file-name characters and dots into underscores,
	/// and null or empty names into "_". A zip entry larger than maxFileBytes rejects the whole
	/// submission before any file is written.
	/// </summary>
	public class LoggingServiceStandIn : IService
	{
		const string ServicePath = "/QALoggingService/LoggingService.svc";
		static readonly XNamespace Envelope = "http://schemas.xmlsoap.org/soap/envelope/";
		static readonly XNamespace Tempuri = "http://tempuri.org/";
		static readonly XNamespace Svc = "http://schemas.datacontract.org/2004/07/FenreTor.LoggingService";
		static readonly XNamespace Xsi = "http://www.w3.org/2001/XMLSchema-instance";

		readonly string folder;
		readonly int pollingFrequencyMinutes;
		readonly long maxFileBytes;
		/// <summary>Customer and user pairs asked for their log files, until their next check.</summary>
		readonly HashSet<(string Customer, string User)> requests = new HashSet<(string, string)>();

		public LoggingServiceStandIn(StandInServer server)
		{
			var data = (JObject)server.Data["logging"];
			folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, (string)data["folder"]);
			pollingFrequencyMinutes = (int)data["pollingFrequencyMinutes"];
			maxFileBytes = (long)data["maxFileBytes"];
		}

		/// <summary>The folder where a customer's user's files are kept.</summary>
		public string UserFolder(string customer, string user)
			=> Path.Combine(folder, Safe(customer), Safe(user));

		static string Safe(string name)
			=> string.IsNullOrEmpty(name) ? "_" : string.Concat(name.Select(c => Path.GetInvalidFileNameChars().Contains(c) || c == '.' ? '_' : c));

		public bool Handle(HttpListenerContext context)
		{
			if (context.Request.Url.AbsolutePath != ServicePath || context.Request.HttpMethod != "POST")
				return false;
			var call = XDocument.Parse(StandInServer.ReadBody(context.Request)).Root.Element(Envelope + "Body").Elements().First();
			object[] result;
			switch (call.Name.LocalName)
			{
				case "SubmitLogFile":
					result = SubmitLogFile(call.Element(Tempuri + "logFileSubmission"));
					break;
				case "SubmitCrashReport":
					result = SubmitCrashReport(call.Element(Tempuri + "crashReportSubmission"));
					break;
				case "CheckAwaitingLogFileRequest":
					result = CheckAwaitingLogFileRequest(Text(call, Tempuri + "strCustomerCode"), Text(call, Tempuri + "strUser"));
					break;
				default:
					return false;
			}
			var envelope = new XElement(Envelope + "Envelope", new XElement(Envelope + "Body",
				new XElement(Tempuri + (call.Name.LocalName + "Response"), new XElement(Tempuri + (call.Name.LocalName + "Result"), result))));
			StandInServer.Reply(context, 200, "text/xml; charset=utf-8", envelope.ToString(SaveOptions.DisableFormatting));
			return true;
		}

		/// <summary>Operator command: "logs request CUSTOMER USER".</summary>
		public bool Command(string[] words, TextWriter output)
		{
			if (words[0] != "logs" || words.Length < 4 || words[1] != "request")
				return false;
			var user = string.Join(" ", words.Skip(3));
			requests.Add((words[2], user));
			output.WriteLine("log files requested from " + words[2] + " " + user);
			return true;
		}

		static string Text(XElement parent, XName name)
		{
			var element = parent?.Element(name);
			return element == null || (bool?)element.Attribute(Xsi + "nil") == true ? null : element.Value;
		}

		static object[] Status(bool ok, string text)
			=> new object[] { new XElement(Svc + "Code", ok ? "OK" : "Error"), new XElement(Svc + "Text", text) };

		object[] SubmitLogFile(XElement submission)
		{
			var data = Text(submission, Svc + "FileData");
			if (data == null)
				return Status(false, "No file data");
			var target = UserFolder(Text(submission, Svc + "CustomerCode"), Text(submission, Svc + "User"));
			try
			{
				using (var zip = new ZipArchive(new MemoryStream(Convert.FromBase64String(data)), ZipArchiveMode.Read))
				{
					var entries = zip.Entries.Where(e => e.Name != "").ToList();
					var large = entries.FirstOrDefault(e => e.Length > maxFileBytes);
					if (large != null)
						return Status(false, large.Name + " is larger than " + maxFileBytes + " bytes");
					Directory.CreateDirectory(target);
					foreach (var entry in entries)
						using (var input = entry.Open())
						using (var output = File.Create(Path.Combine(target, entry.Name)))
							input.CopyTo(output);
					Console.WriteLine("logging: kept " + string.Join(", ", entries.Select(e => e.Name)) + " in " + target);
				}
			}
			catch (InvalidDataException e)
			{
				return Status(false, "Not a zip file: " + e.Message);
			}
			return Status(true, Text(submission, Svc + "FileName") + " received");
		}

		object[] SubmitCrashReport(XElement report)
		{
			var target = UserFolder(Text(report, Svc + "CustomerCode"), Text(report, Svc + "User"));
			var time = Text(report, Svc + "TimestampUtc");
			var when = time == null ? DateTime.UtcNow : XmlConvert.ToDateTime(time, XmlDateTimeSerializationMode.Utc);
			Directory.CreateDirectory(target);
			var path = Path.Combine(target, "crash-" + when.ToString("yyyyMMdd-HHmmss-fff") + ".txt");
			File.WriteAllText(path, string.Join(Environment.NewLine,
				"App: " + Text(report, Svc + "App") + " " + Text(report, Svc + "AppVersion"),
				"Device: " + Text(report, Svc + "Device") + ", OS " + Text(report, Svc + "OS"),
				"Time (UTC): " + when.ToString("yyyy-MM-dd HH:mm:ss"),
				"",
				Text(report, Svc + "StackTrace")));
			Console.WriteLine("logging: kept crash report " + path);
			return Status(true, "Crash report received");
		}

		object[] CheckAwaitingLogFileRequest(string customer, string user)
		{
			// A request is answered once: the client sends its files right after this answer.
			bool requested = requests.Remove((customer, user));
			return new object[]
			{
				new XElement(Svc + "HasExistingReqeust", requested),
				new XElement(Svc + "PollingFrequencyMinutes", pollingFrequencyMinutes),
				new XElement(Svc + "Status", Status(true, requested ? "Log files requested" : "No request")),
			};
		}
	}
}
