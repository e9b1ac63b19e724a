// Stand-in for a device: the ONVIF device and media services of the stand-in IP camera (SOAP 1.2 over HTTP,
// WS-Security UsernameToken with PasswordDigest), only the operations a client needs to find the stream and set the resolution.
namespace StandInCamera
{
	using System;
	using System.Drawing;
	using System.Globalization;
	using System.IO;
	using System.Linq;
	using System.Net;
	using System.Security;
	using System.Security.Cryptography;
	using System.Text;
	using System.Xml;

	/// <summary>The ONVIF services of the stand-in camera.</summary>
	public sealed partial class StandInCamera
	{
		private const string SoapNs = "http://www.w3.org/2003/05/soap-envelope";
		private const string WsseNs = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";
		private const string WsuNs = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd";
		private const string SchemaNs = "http://www.onvif.org/ver10/schema";
		private const string MediaNs = "http://www.onvif.org/ver10/media/wsdl";
		private const string EncoderToken = "encoder1";

		/// <summary>Answers one SOAP request of the device service or of the media service.</summary>
		private void ServeOnvif(HttpListenerRequest request, HttpListenerResponse response, bool media)
		{
			var document = new XmlDocument();
			try
			{
				using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
				{
					document.LoadXml(reader.ReadToEnd());
				}
			}
			catch (XmlException)
			{
				SoapReply(request, response, 400, Fault("Sender", "ter:WellFormed", "The request is not well-formed XML"));
				return;
			}

			var ns = new XmlNamespaceManager(document.NameTable);
			ns.AddNamespace("s", SoapNs);
			ns.AddNamespace("wsse", WsseNs);
			ns.AddNamespace("wsu", WsuNs);
			ns.AddNamespace("tt", SchemaNs);
			ns.AddNamespace("trt", MediaNs);
			var operation = document.SelectSingleNode("/s:Envelope/s:Body/*", ns);
			var token = document.SelectSingleNode("/s:Envelope/s:Header/wsse:Security/wsse:UsernameToken", ns);
			if (userName.Length > 0 && (media || token != null) && !IsValidToken(token, ns))
			{
				SoapReply(request, response, 400, Fault("Sender", "ter:NotAuthorized", "Sender not authorized"));
				return;
			}

			string host = string.Format(CultureInfo.InvariantCulture, "http://127.0.0.1:{0}", port);
			switch ((media ? "media " : "device ") + (operation == null ? "" : operation.NamespaceURI + " " + operation.LocalName))
			{
				// Ignores the requested Category and always reports only Media capabilities, where
				// a device returns the category asked for.
				case "device http://www.onvif.org/ver10/device/wsdl GetCapabilities":
					SoapReply(request, response, 200, "<tds:GetCapabilitiesResponse><tds:Capabilities><tt:Media><tt:XAddr>" + host
						+ "/onvif/media_service</tt:XAddr><tt:StreamingCapabilities><tt:RTPMulticast>false</tt:RTPMulticast><tt:RTP_TCP>false</tt:RTP_TCP>"
						+ "<tt:RTP_RTSP_TCP>false</tt:RTP_RTSP_TCP></tt:StreamingCapabilities></tt:Media></tds:Capabilities></tds:GetCapabilitiesResponse>");
					break;
				case "media " + MediaNs + " GetProfiles":
					SoapReply(request, response, 200, "<trt:GetProfilesResponse><trt:Profiles token=\"profile1\" fixed=\"true\"><tt:Name>profile1</tt:Name>"
						+ EncoderConfiguration("tt:VideoEncoderConfiguration") + "</trt:Profiles></trt:GetProfilesResponse>");
					break;
				case "media " + MediaNs + " GetStreamUri":
					// Ignores the request's ProfileToken and StreamSetup and always gives the same
					// HTTP MJPEG URL, where a device answers for the requested profile and
					// transport.
					SoapReply(request, response, 200, "<trt:GetStreamUriResponse><trt:MediaUri><tt:Uri>" + host + "/video.mjpg</tt:Uri>"
						+ "<tt:InvalidAfterConnect>false</tt:InvalidAfterConnect><tt:InvalidAfterReboot>false</tt:InvalidAfterReboot>"
						+ "<tt:Timeout>PT0S</tt:Timeout></trt:MediaUri></trt:GetStreamUriResponse>");
					break;
				case "media " + MediaNs + " GetVideoEncoderConfigurations":
					SoapReply(request, response, 200, "<trt:GetVideoEncoderConfigurationsResponse>" + EncoderConfiguration("trt:Configurations")
						+ "</trt:GetVideoEncoderConfigurationsResponse>");
					break;
				// Only the resolution of the configuration is applied; encoding, quality, rate
				// control and ForcePersistence in the request are ignored, unlike on a device,
				// which applies them.
				case "media " + MediaNs + " SetVideoEncoderConfiguration":
					var configuration = operation.SelectSingleNode("trt:Configuration", ns) as XmlElement;
					int width, height;
					if (configuration == null || configuration.GetAttribute("token") != EncoderToken)
					{
						SoapReply(request, response, 400, Fault("Sender", "ter:NoConfig", "No such configuration"));
					}
					else if (!int.TryParse(configuration.SelectSingleNode("tt:Resolution/tt:Width", ns)?.InnerText, NumberStyles.None, CultureInfo.InvariantCulture, out width)
						|| !int.TryParse(configuration.SelectSingleNode("tt:Resolution/tt:Height", ns)?.InnerText, NumberStyles.None, CultureInfo.InvariantCulture, out height)
						|| width < 16 || height < 16 || width > 4096 || height > 4096)
					{
						SoapReply(request, response, 400, Fault("Sender", "ter:ConfigModify", "The resolution is not supported"));
					}
					else
					{
						Resolution = new Size(width, height);
						SoapReply(request, response, 200, "<trt:SetVideoEncoderConfigurationResponse />");
					}

					break;
				default:
					// A Receiver fault goes out with status 400 here, while the SOAP 1.2 HTTP
					// binding gives 500 to every fault that is not a Sender fault.
					SoapReply(request, response, 400, Fault("Receiver", "ter:ActionNotSupported", "The operation is not supported"));
					break;
			}
		}

		/// <summary>Checks a UsernameToken: the camera's user, and Base64(SHA1(nonce + created + password)) as the password digest.</summary>
		private bool IsValidToken(XmlNode token, XmlNamespaceManager ns)
		{
			string user = token?.SelectSingleNode("wsse:Username", ns)?.InnerText;
			string digest = token?.SelectSingleNode("wsse:Password", ns)?.InnerText;
			string nonce = token?.SelectSingleNode("wsse:Nonce", ns)?.InnerText;
			string created = token?.SelectSingleNode("wsu:Created", ns)?.InnerText;
			if (user != userName || digest == null || nonce == null || created == null)
			{
				return false;
			}

			try
			{
				byte[] input = Convert.FromBase64String(nonce.Trim()).Concat(Encoding.UTF8.GetBytes(created + password)).ToArray();
				using (var sha1 = SHA1.Create())
				{
					return Convert.ToBase64String(sha1.ComputeHash(input)) == digest.Trim();
				}
			}
			catch (FormatException)
			{
				return false;
			}
		}

		private string EncoderConfiguration(string element)
		{
			Size size = Resolution;
			return string.Format(
				CultureInfo.InvariantCulture,
				"<{0} token=\"{1}\"><tt:Name>{1}</tt:Name><tt:UseCount>1</tt:UseCount><tt:Encoding>JPEG</tt:Encoding>"
				+ "<tt:Resolution><tt:Width>{2}</tt:Width><tt:Height>{3}</tt:Height></tt:Resolution><tt:Quality>5</tt:Quality>"
				+ "<tt:RateControl><tt:FrameRateLimit>10</tt:FrameRateLimit><tt:EncodingInterval>1</tt:EncodingInterval><tt:BitrateLimit>4096</tt:BitrateLimit></tt:RateControl>"
				+ "<tt:SessionTimeout>PT60S</tt:SessionTimeout></{0}>",
				element,
				EncoderToken,
				size.Width,
				size.Height);
		}

		private static string Fault(string code, string subcode, string reason)
		{
			return "<s:Fault><s:Code><s:Value>s:" + code + "</s:Value><s:Subcode><s:Value>" + subcode + "</s:Value></s:Subcode></s:Code>"
				+ "<s:Reason><s:Text xml:lang=\"en\">" + SecurityElement.Escape(reason) + "</s:Text></s:Reason></s:Fault>";
		}

		private void SoapReply(HttpListenerRequest request, HttpListenerResponse response, int status, string body)
		{
			Reply(request, response, status, "application/soap+xml", "<?xml version=\"1.0\" encoding=\"utf-8\"?><s:Envelope xmlns:s=\"" + SoapNs
				+ "\" xmlns:tt=\"" + SchemaNs + "\" xmlns:tds=\"http://www.onvif.org/ver10/device/wsdl\" xmlns:trt=\"" + MediaNs
				+ "\" xmlns:ter=\"http://www.onvif.org/ver10/error\"><s:Body>" + body + "</s:Body></s:Envelope>");
		}
	}
}
