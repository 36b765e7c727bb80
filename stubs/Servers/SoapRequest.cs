// Part of the servers stand-in: one SOAP 1.1 request (document/literal, wrapped, as the app's wsdl proxies send
// it) to the portal or the callout service, and its answer.
using System.Linq;
using System.Net;
using System.Xml;
using System.Xml.Linq;

namespace Servers
{
	public class SoapRequest
	{
		public static readonly XNamespace Envelope = "http://schemas.xmlsoap.org/soap/envelope/";
		public static readonly XNamespace Tempuri = "http://tempuri.org/";
		static readonly XNamespace Xsi = "http://www.w3.org/2001/XMLSchema-instance";

		readonly XElement call;
		/// <summary>The operation, named by the wrapper element in the body.</summary>
		public string Operation { get; }

		public SoapRequest(HttpListenerRequest request)
		{
			call = XDocument.Parse(StandInServer.ReadBody(request)).Root.Element(Envelope + "Body").Elements().First();
			Operation = call.Name.LocalName;
		}

		/// <summary>A parameter's text; null when it is nil or was not sent.</summary>
		public string Text(string name)
		{
			var element = call.Element(Tempuri + name);
			return element == null || (bool?)element.Attribute(Xsi + "nil") == true ? null : element.Value;
		}

		/// <summary>A value-type parameter; its default when the proxy did not mark it as specified.</summary>
		public int Int(string name) => XmlConvert.ToInt32(Text(name) ?? "0");

		public bool Bool(string name) => XmlConvert.ToBoolean(Text(name) ?? "false");

		/// <summary>Answers with the operation's result element holding the given elements.</summary>
		public void Reply(HttpListenerContext context, params object[] result)
		{
			var envelope = new XElement(Envelope + "Envelope", new XElement(Envelope + "Body",
				new XElement(Tempuri + (Operation + "Response"), new XElement(Tempuri + (Operation + "Result"), result))));
			StandInServer.Reply(context, 200, "text/xml; charset=utf-8", envelope.ToString(SaveOptions.DisableFormatting));
		}

		/// <summary>An element with the value, or a nil one for null.</summary>
		public static XElement Element(XName name, object value)
			=> value == null ? new XElement(name, new XAttribute(Xsi + "nil", true)) : new XElement(name, value);
	}
}
