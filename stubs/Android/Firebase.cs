// Stand-in for Firebase Cloud Messaging on the device (Firebase.Iid, Firebase.Messaging).
// Each install has its own instance token, kept in the device folder. While the device runs, the token's messages are
// fetched from the server stand-in's push relay (device setting "push.url": GET {push.url}push/{token} answers a JSON
// array of data messages, each an object of string to string) and handed, one by one, to the app's
// FirebaseMessagingService through the stand-in's StartService, as Google Play services would.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;

namespace Firebase.Iid
{
	public partial class FirebaseInstanceId : Java.Lang.Object
	{
		static readonly object sync = new object();
		static FirebaseInstanceId instance;

		public const string TokenRefreshAction = "com.google.firebase.INSTANCE_ID_EVENT";

		public static FirebaseInstanceId Instance
		{
			get {
				lock (sync) {
					if (instance == null)
						instance = new FirebaseInstanceId();
					return instance;
				}
			}
		}

		/// <summary>This install's token; made and stored on first use, which tells the app's FirebaseInstanceIdService.</summary>
		public virtual string Token
		{
			get {
				bool created;
				string token;
				lock (sync) {
					string file = TokenFile;
					created = !File.Exists(file);
					if (created) {
						Directory.CreateDirectory(Path.GetDirectoryName(file));
						File.WriteAllText(file, Guid.NewGuid().ToString("N"));
					}
					token = File.ReadAllText(file).Trim();
				}
				if (created) {
					StandIn.Device.Log('I', "Firebase", "instance token created: " + token);
					StandIn.Services.Start(new Intent(TokenRefreshAction));
				}
				StandIn.PushRelay.Start(token);
				return token;
			}
		}

		internal static string TokenFile
		{
			get { return Path.Combine(StandIn.Device.Folder, "firebase", "token"); }
		}

		public virtual Android.Gms.Tasks.Task GetInstanceId()
		{
			return new Android.Gms.Tasks.WorkerTask(() => new InstanceIdResult(Token));
		}
	}

	/// <summary>The result of GetInstanceId; the app reads it through Java reflection (getToken).</summary>
	public partial class InstanceIdResult : Java.Lang.Object
	{
		readonly string token;

		internal InstanceIdResult(string token) { this.token = token; }

		public string Token { get { return token; } }

		public string GetToken() { return token; }
	}

	public partial class FirebaseInstanceIdService : Service
	{
		public override IBinder OnBind(Intent intent) { return null; }

		public virtual void OnTokenRefresh() { }

		public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
		{
			StandIn.ServiceWorker.Run(this, startId, () => OnTokenRefresh());
			return StartCommandResult.NotSticky;
		}
	}
}

namespace Firebase.Messaging
{
	public partial class RemoteMessage : Java.Lang.Object
	{
		readonly IDictionary<string, string> data;
		readonly long sentTime;

		internal RemoteMessage(IDictionary<string, string> data, long sentTime)
		{
			this.data = data;
			this.sentTime = sentTime;
		}

		public IDictionary<string, string> Data { get { return data; } }

		/// <summary>Null for a plain data message, as FCM gives it.</summary>
		public string MessageType { get { return null; } }

		public long SentTime { get { return sentTime; } }
	}

	public partial class FirebaseMessagingService : Service
	{
		public const string MessagingEventAction = "com.google.firebase.MESSAGING_EVENT";
		internal const string SentTimeExtra = "google.sent_time";

		public override IBinder OnBind(Intent intent) { return null; }

		public virtual void OnMessageReceived(RemoteMessage message) { }

		/// <summary>Each delivered message is handled on a worker thread; the service stops when it is done.</summary>
		public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
		{
			var data = new Dictionary<string, string>();
			long sentTime = 0;
			var extras = intent.Extras;
			if (extras != null) {
				foreach (var pair in extras.values) {
					if (pair.Key == SentTimeExtra)
						long.TryParse(pair.Value as string, out sentTime);
					else
						data[pair.Key] = pair.Value as string;
				}
			}
			var message = new RemoteMessage(data, sentTime);
			StandIn.ServiceWorker.Run(this, startId, () => OnMessageReceived(message));
			return StartCommandResult.NotSticky;
		}
	}
}

namespace StandIn
{
	using Firebase.Messaging;

	/// <summary>Fetches this install's messages from the push relay and delivers them to the app.</summary>
	public static partial class PushRelay
	{
		static readonly object sync = new object();
		static Thread thread;
		static string pollingToken;
		static int generation;

		/// <summary>Starts polling for the token (once per device run).</summary>
		internal static void Start(string token)
		{
			lock (sync) {
				if (thread != null && pollingToken == token)
					return;
				pollingToken = token;
				int mine = ++generation;
				thread = new Thread(() => Poll(token, mine));
				thread.IsBackground = true;
				thread.Name = "Firebase push relay";
				thread.Start();
			}
		}

		/// <summary>An install that already has its token gets its messages whether the app runs or not.</summary>
		internal static void StartInstalled()
		{
			string file = Firebase.Iid.FirebaseInstanceId.TokenFile;
			if (File.Exists(file))
				Start(File.ReadAllText(file).Trim());
		}

		/// <summary>Stops polling (device reset or shutdown).</summary>
		internal static void Stop()
		{
			Thread running;
			lock (sync) {
				generation++;
				running = thread;
				thread = null;
				pollingToken = null;
			}
			if (running != null && running != Thread.CurrentThread)
				running.Join(5000);
		}

		static bool Current(int mine)
		{
			lock (sync)
				return mine == generation;
		}

		static void Poll(string token, int mine)
		{
			string lastError = null;
			while (Current(mine)) {
				string relay = Device.Setting("push.url", "");
				if (relay.Length > 0) {
					try {
						foreach (var data in FetchMessages(relay, token))
							Deliver(data);
						lastError = null;
					}
					catch (Exception ex) {
						if (ex.Message != lastError)
							Device.Log('W', "Firebase", "push relay not reached: " + ex.Message);
						lastError = ex.Message;
					}
				}
				int interval;
				if (!int.TryParse(Device.Setting("push.interval", "1000"), out interval))
					interval = 1000;
				for (int waited = 0; waited < interval && Current(mine); waited += 100)
					Thread.Sleep(100);
			}
		}

		static List<Dictionary<string, string>> FetchMessages(string relay, string token)
		{
			if (!relay.EndsWith("/"))
				relay += "/";
			var request = (HttpWebRequest)WebRequest.Create(relay + "push/" + Uri.EscapeDataString(token));
			request.Timeout = 3000;
			request.Proxy = null;
			using (var response = (HttpWebResponse)request.GetResponse())
			using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
				return Json.ParseMessages(reader.ReadToEnd());
		}

		static void Deliver(Dictionary<string, string> data)
		{
			Device.Log('I', "Firebase", "message received: " + string.Join(", ", new List<string>(data.Keys).ConvertAll(k => k + "=" + data[k])));
			var intent = new Intent(FirebaseMessagingService.MessagingEventAction);
			foreach (var pair in data)
				intent.PutExtra(pair.Key, pair.Value);
			intent.PutExtra(FirebaseMessagingService.SentTimeExtra, ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds).ToString());
			Services.Start(intent);
		}

		/// <summary>Reads a JSON array of flat objects; values that are not strings are kept as their JSON text.</summary>
		static class Json
		{
			internal static List<Dictionary<string, string>> ParseMessages(string text)
			{
				int i = 0;
				var messages = new List<Dictionary<string, string>>();
				Expect(text, ref i, '[');
				if (Peek(text, ref i) == ']') {
					i++;
					return messages;
				}
				while (true) {
					messages.Add(ParseObject(text, ref i));
					char c = Peek(text, ref i);
					i++;
					if (c == ']')
						return messages;
					if (c != ',')
						throw new FormatException("',' or ']' expected at " + (i - 1));
				}
			}

			static Dictionary<string, string> ParseObject(string text, ref int i)
			{
				var data = new Dictionary<string, string>();
				Expect(text, ref i, '{');
				if (Peek(text, ref i) == '}') {
					i++;
					return data;
				}
				while (true) {
					Peek(text, ref i);
					string key = ParseString(text, ref i);
					Expect(text, ref i, ':');
					data[key] = Peek(text, ref i) == '"' ? ParseString(text, ref i) : ParseBare(text, ref i);
					char c = Peek(text, ref i);
					i++;
					if (c == '}')
						return data;
					if (c != ',')
						throw new FormatException("',' or '}' expected at " + (i - 1));
				}
			}

			static char Peek(string text, ref int i)
			{
				while (i < text.Length && char.IsWhiteSpace(text[i]))
					i++;
				if (i >= text.Length)
					throw new FormatException("unexpected end of JSON");
				return text[i];
			}

			static void Expect(string text, ref int i, char c)
			{
				if (Peek(text, ref i) != c)
					throw new FormatException("'" + c + "' expected at " + i);
				i++;
			}

			static string ParseBare(string text, ref int i)
			{
				int start = i;
				while (i < text.Length && text[i] != ',' && text[i] != '}' && !char.IsWhiteSpace(text[i]))
					i++;
				string bare = text.Substring(start, i - start);
				return bare == "null" ? null : bare;
			}

			static string ParseString(string text, ref int i)
			{
				Expect(text, ref i, '"');
				var sb = new StringBuilder();
				while (true) {
					if (i >= text.Length)
						throw new FormatException("unterminated string");
					char c = text[i++];
					if (c == '"')
						return sb.ToString();
					if (c != '\\') {
						sb.Append(c);
						continue;
					}
					char e = text[i++];
					switch (e) {
						case 'n': sb.Append('\n'); break;
						case 'r': sb.Append('\r'); break;
						case 't': sb.Append('\t'); break;
						case 'b': sb.Append('\b'); break;
						case 'f': sb.Append('\f'); break;
						case 'u': sb.Append((char)Convert.ToInt32(text.Substring(i, 4), 16)); i += 4; break;
						default: sb.Append(e); break;
					}
				}
			}
		}
	}
}
