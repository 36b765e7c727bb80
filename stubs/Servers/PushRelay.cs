// Stand-in for Firebase Cloud Messaging's delivery to devices: the services queue data messages for a device
// token, and the device's Firebase stand-in fetches them with GET push/<token>, which answers them as a JSON
// array of string-to-string objects (each a message's data) and removes them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Newtonsoft.Json;

namespace Servers
{
	public class PushRelay : IService
	{
		const string PushPath = "/push/";
		readonly Dictionary<string, List<Dictionary<string, string>>> queues = new Dictionary<string, List<Dictionary<string, string>>>();

		public void Queue(string token, Dictionary<string, string> data)
		{
			lock (this)
			{
				if (!queues.TryGetValue(token, out var queue))
					queues[token] = queue = new List<Dictionary<string, string>>();
				queue.Add(data);
			}
		}

		public bool Handle(HttpListenerContext context)
		{
			string path = context.Request.Url.AbsolutePath;
			if (context.Request.HttpMethod != "GET" || !path.StartsWith(PushPath))
				return false;
			string token = Uri.UnescapeDataString(path.Substring(PushPath.Length));
			queues.TryGetValue(token, out var messages);
			queues.Remove(token);
			StandInServer.Reply(context, 200, "application/json", JsonConvert.SerializeObject(messages ?? new List<Dictionary<string, string>>()));
			return true;
		}

		public bool Command(string[] words, TextWriter output) => false;
	}
}
