// Replacement of an ONVIF client library that cannot be had: a small ONVIF client speaking SOAP 1.2 over HTTP
// to a camera's device and media services, with a WS-Security UsernameToken (PasswordDigest).
namespace Onvif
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

	/// <summary>An ONVIF camera reached at http://ip:port/onvif/device_service.</summary>
	public class OnvifCamera : IDisposable
	{
		private const string SoapNs = "http://www.w3.org/2003/05/soap-envelope";
		private const string DeviceNs = "http://www.onvif.org/ver10/device/wsdl";
		private const string MediaNs = "http://www.onvif.org/ver10/media/wsdl";
		private const string SchemaNs = "http://www.onvif.org/ver10/schema";
		private const string WsseNs = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";
		private const string WsuNs = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd";
		private const string PasswordDigestType = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-username-token-profile-1.0#PasswordDigest";
		private const string Base64Type = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary";
		private const int TimeoutMilliseconds = 10000;

		private readonly string deviceServiceUrl;
		private readonly Credentials credentials;
		private string mediaServiceUrl;

		/// <summary>Creates the client of the camera at the given address; <see cref="Connect"/> opens it.</summary>
		/// <param name="ip">The camera's IP address or host name.</param>
		/// <param name="port">The camera's HTTP port.</param>
		/// <param name="credentials">The user and password; null for none.</param>
		public OnvifCamera(string ip, int port, Credentials credentials)
		{
			deviceServiceUrl = string.Format(CultureInfo.InvariantCulture, "http://{0}:{1}/onvif/device_service", ip, port);
			this.credentials = credentials ?? new Credentials();
		}

		/// <summary>Gets <see cref="ErrorType.NotAuthorized"/> when the camera refused the credentials of the last request; otherwise <see cref="ErrorType.None"/>.</summary>
		public ErrorType LastError { get; private set; }

		/// <summary>Asks the device service for its capabilities and remembers the media service address.</summary>
		/// <returns>true when the camera reported a media service.</returns>
		public bool Connect()
		{
			XmlNamespaceManager ns;
			var answer = Call(deviceServiceUrl, DeviceNs + "/GetCapabilities", "<tds:GetCapabilities><tds:Category>Media</tds:Category></tds:GetCapabilities>", false, out ns);
			var address = answer?.SelectSingleNode("tds:Capabilities/tt:Media/tt:XAddr", ns)?.InnerText.Trim();
			mediaServiceUrl = string.IsNullOrEmpty(address) ? null : address;
			return mediaServiceUrl != null;
		}

		/// <summary>Gets the stream URI of the camera's first media profile (RTP-Unicast over HTTP).</summary>
		/// <returns>The URI, or null (<see cref="LastError"/> tells whether the credentials were refused).</returns>
		public string GetImageUrl()
		{
			if (mediaServiceUrl == null && !Connect())
			{
				return null;
			}

			XmlNamespaceManager ns;
			var profiles = Call(mediaServiceUrl, MediaNs + "/GetProfiles", "<trt:GetProfiles />", true, out ns);
			var profile = profiles?.SelectSingleNode("trt:Profiles", ns) as XmlElement;
			if (profile == null)
			{
				return null;
			}

			var answer = Call(
				mediaServiceUrl,
				MediaNs + "/GetStreamUri",
				"<trt:GetStreamUri><trt:StreamSetup><tt:Stream>RTP-Unicast</tt:Stream><tt:Transport><tt:Protocol>HTTP</tt:Protocol></tt:Transport></trt:StreamSetup>"
					+ "<trt:ProfileToken>" + SecurityElement.Escape(profile.GetAttribute("token")) + "</trt:ProfileToken></trt:GetStreamUri>",
				true,
				out ns);
			var uri = answer?.SelectSingleNode("trt:MediaUri/tt:Uri", ns)?.InnerText.Trim();
			return string.IsNullOrEmpty(uri) ? null : uri;
		}

		/// <summary>Sets the resolution of the camera's first video encoder configuration.</summary>
		/// <param name="resolution">The new width and height.</param>
		/// <returns>true when the camera accepted the configuration; otherwise false.</returns>
		public bool SetVideoResolution(Size resolution)
		{
			if (mediaServiceUrl == null && !Connect())
			{
				return false;
			}

			XmlNamespaceManager ns;
			var answer = Call(mediaServiceUrl, MediaNs + "/GetVideoEncoderConfigurations", "<trt:GetVideoEncoderConfigurations />", true, out ns);
			var configuration = answer?.SelectSingleNode("trt:Configurations", ns) as XmlElement;
			var width = configuration?.SelectSingleNode("tt:Resolution/tt:Width", ns);
			var height = configuration?.SelectSingleNode("tt:Resolution/tt:Height", ns);
			if (width == null || height == null)
			{
				return false;
			}

			width.InnerText = resolution.Width.ToString(CultureInfo.InvariantCulture);
			height.InnerText = resolution.Height.ToString(CultureInfo.InvariantCulture);

			// The configuration as read, with the new resolution, under the name the Set request gives it.
			var request = new XmlDocument();
			request.LoadXml("<trt:SetVideoEncoderConfiguration xmlns:trt=\"" + MediaNs + "\" xmlns:tt=\"" + SchemaNs + "\">"
				+ "<trt:Configuration /><trt:ForcePersistence>true</trt:ForcePersistence></trt:SetVideoEncoderConfiguration>");
			var target = (XmlElement)request.DocumentElement.FirstChild;
			foreach (XmlAttribute attribute in configuration.Attributes)
			{
				target.Attributes.Append((XmlAttribute)request.ImportNode(attribute, true));
			}

			foreach (XmlNode child in configuration.ChildNodes)
			{
				target.AppendChild(request.ImportNode(child, true));
			}

			return Call(mediaServiceUrl, MediaNs + "/SetVideoEncoderConfiguration", request.DocumentElement.OuterXml, true, out ns) != null;
		}

		/// <summary>Releases the client; it holds no open connection between requests.</summary>
		public void Dispose()
		{
			mediaServiceUrl = null;
		}

		/// <summary>Posts one SOAP 1.2 request and gives the answer's operation element, or null (<see cref="LastError"/> set when the credentials were refused).</summary>
		/// <param name="url">The service address.</param>
		/// <param name="action">The SOAP action.</param>
		/// <param name="body">The operation element of the request.</param>
		/// <param name="secured">Whether to send a UsernameToken (when a user name is set).</param>
		/// <param name="ns">The namespaces of the answer: s, tds, trt, tt.</param>
		private XmlElement Call(string url, string action, string body, bool secured, out XmlNamespaceManager ns)
		{
			ns = null;
			LastError = ErrorType.None;
			string envelope = "<?xml version=\"1.0\" encoding=\"utf-8\"?><s:Envelope xmlns:s=\"" + SoapNs + "\" xmlns:tds=\"" + DeviceNs
				+ "\" xmlns:trt=\"" + MediaNs + "\" xmlns:tt=\"" + SchemaNs + "\">"
				+ (secured && !string.IsNullOrEmpty(credentials.UserName) ? SecurityHeader() : "")
				+ "<s:Body>" + body + "</s:Body></s:Envelope>";
			byte[] data = Encoding.UTF8.GetBytes(envelope);
			HttpWebResponse response;
			try
			{
				var request = (HttpWebRequest)WebRequest.Create(url);
				request.Method = "POST";
				request.ContentType = "application/soap+xml; charset=utf-8; action=\"" + action + "\"";
				request.Timeout = TimeoutMilliseconds;
				request.ReadWriteTimeout = TimeoutMilliseconds;
				request.ServicePoint.Expect100Continue = false;
				request.ContentLength = data.Length;
				using (var stream = request.GetRequestStream())
				{
					stream.Write(data, 0, data.Length);
				}

				response = (HttpWebResponse)request.GetResponse();
			}
			catch (WebException e) when (e.Response is HttpWebResponse)
			{
				response = (HttpWebResponse)e.Response;
			}
			catch (Exception e) when (e is WebException || e is IOException || e is UriFormatException || e is NotSupportedException)
			{
				return null;
			}

			var document = new XmlDocument();
			using (response)
			{
				if (response.StatusCode == HttpStatusCode.Unauthorized)
				{
					LastError = ErrorType.NotAuthorized;
					return null;
				}

				try
				{
					using (var stream = response.GetResponseStream())
					{
						document.Load(stream);
					}
				}
				catch (Exception e) when (e is XmlException || e is IOException || e is WebException)
				{
					return null;
				}
			}

			ns = new XmlNamespaceManager(document.NameTable);
			ns.AddNamespace("s", SoapNs);
			ns.AddNamespace("tds", DeviceNs);
			ns.AddNamespace("trt", MediaNs);
			ns.AddNamespace("tt", SchemaNs);
			var fault = document.SelectSingleNode("/s:Envelope/s:Body/s:Fault", ns);
			var answer = document.SelectSingleNode("/s:Envelope/s:Body/*", ns) as XmlElement;
			if (fault != null)
			{
				bool notAuthorized = fault.SelectNodes("s:Code//s:Subcode/s:Value", ns).Cast<XmlNode>()
					.Any(value => value.InnerText.Trim().Split(':').Last() == "NotAuthorized");
				LastError = notAuthorized ? ErrorType.NotAuthorized : ErrorType.None;
				return null;
			}

			if (answer == null || (int)response.StatusCode >= 300)
			{
				return null;
			}

			return answer;
		}

		/// <summary>Makes the WS-Security header: a UsernameToken with Base64(SHA1(nonce + created + password)).</summary>
		private string SecurityHeader()
		{
			var nonce = new byte[16];
			using (var random = RandomNumberGenerator.Create())
			{
				random.GetBytes(nonce);
			}

			string created = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture);
			string digest;
			using (var sha1 = SHA1.Create())
			{
				digest = Convert.ToBase64String(sha1.ComputeHash(nonce.Concat(Encoding.UTF8.GetBytes(created + (credentials.Password ?? ""))).ToArray()));
			}

			return "<s:Header><wsse:Security s:mustUnderstand=\"1\" xmlns:wsse=\"" + WsseNs + "\" xmlns:wsu=\"" + WsuNs + "\"><wsse:UsernameToken>"
				+ "<wsse:Username>" + SecurityElement.Escape(credentials.UserName) + "</wsse:Username>"
				+ "<wsse:Password Type=\"" + PasswordDigestType + "\">" + digest + "</wsse:Password>"
				+ "<wsse:Nonce EncodingType=\"" + Base64Type + "\">" + Convert.ToBase64String(nonce) + "</wsse:Nonce>"
				+ "<wsu:Created>" + created + "</wsu:Created></wsse:UsernameToken></wsse:Security></s:Header>";
		}
	}
}
