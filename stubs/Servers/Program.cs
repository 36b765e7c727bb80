// Stand-in for the servers PelmeRia talks to (portal, callout service, push relay, logging service,
// REST app service): one HTTP server on 127.0.0.1, its starting data in data.json beside it, and
// operator commands on standard input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace Servers
{
	/// <summary>One service of the stand-in: answers the requests it knows, and its operator commands.</summary>
	public interface IService
	{
		/// <summary>Handles the request and returns true, or returns false when it is not this service's.</summary>
		bool Handle(HttpListenerContext context);
		/// <summary>Runs an operator command and returns true, or returns false when it is not this service's.</summary>
		bool Command(string[] words, TextWriter output);
	}

	public class StandInServer : IDisposable
	{
		public const int DefaultPort = 8780;
		readonly HttpListener listener = new HttpListener();
		readonly Thread thread;
		public int Port { get; }
		/// <summary>The address every service answers under, ending in "/".</summary>
		public string BaseUrl => "http://127.0.0.1:" + Port + "/";
		public JObject Data { get; }
		public List<IService> Services { get; } = new List<IService>();

		public StandInServer(int port = DefaultPort, string dataFile = null)
		{
			Port = port;
			Data = JObject.Parse(File.ReadAllText(dataFile ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json")));
			listener.Prefixes.Add(BaseUrl);
			thread = new Thread(Serve) { IsBackground = true, Name = "servers" };
		}

		/// <summary>Finds a service by its type, for the services that hand on to each other.</summary>
		public T Get<T>() where T : IService => Services.OfType<T>().FirstOrDefault();

		public StandInServer Start()
		{
			listener.Start();
			thread.Start();
			return this;
		}

		void Serve()
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try { context = listener.GetContext(); }
				catch (Exception) { return; }
				ThreadPool.QueueUserWorkItem(_ => Dispatch(context));
			}
		}

		void Dispatch(HttpListenerContext context)
		{
			try
			{
				bool handled = false;
				foreach (var service in Services)
				{
					lock (service)
						handled = service.Handle(context);
					if (handled)
						break;
				}
				if (!handled)
					Reply(context, 404, "text/plain", "Not found: " + context.Request.Url);
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e);
				try { Reply(context, 500, "text/plain", e.Message); } catch (Exception) { }
			}
		}

		public static string ReadBody(HttpListenerRequest request)
		{
			using (var reader = new StreamReader(request.InputStream, request.ContentEncoding ?? Encoding.UTF8))
				return reader.ReadToEnd();
		}

		public static void Reply(HttpListenerContext context, int status, string contentType, string body)
			=> Reply(context, status, contentType, Encoding.UTF8.GetBytes(body ?? ""));

		public static void Reply(HttpListenerContext context, int status, string contentType, byte[] body)
		{
			context.Response.StatusCode = status;
			context.Response.ContentType = contentType;
			context.Response.ContentLength64 = body.Length;
			context.Response.OutputStream.Write(body, 0, body.Length);
			context.Response.OutputStream.Close();
		}

		/// <summary>Runs one operator command line; says so when no service knows it.</summary>
		public void Command(string line, TextWriter output)
		{
			var words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0)
				return;
			foreach (var service in Services)
			{
				bool done;
				lock (service)
					done = service.Command(words, output);
				if (done)
					return;
			}
			output.WriteLine("unknown command: " + line);
		}

		public void Dispose()
		{
			listener.Close();
		}

		static void Main(string[] args)
		{
			int port = args.Length > 0 ? int.Parse(args[0]) : DefaultPort;
			using (var server = Create(port).Start())
			{
				Console.WriteLine("Servers stand-in on " + server.BaseUrl);
				string line;
				while ((line = Console.ReadLine()) != null)
					server.Command(line, Console.Out);
				Thread.Sleep(Timeout.Infinite);
			}
		}

		/// <summary>The stand-in with all its services; each service reads its part of data.json.</summary>
		public static StandInServer Create(int port = DefaultPort, string dataFile = null)
		{
			var server = new StandInServer(port, dataFile);
			// Services register here: server.Services.Add(new XxxService(server));
			server.Services.Add(new PortalService(server));
			server.Services.Add(new CalloutService(server));
			server.Services.Add(new PushRelay());
			server.Services.Add(new LoggingServiceStandIn(server));
			server.Services.Add(new RestAppService(server));
			return server;
		}
	}
}
