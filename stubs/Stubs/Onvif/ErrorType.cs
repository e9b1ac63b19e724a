// Replacement of an ONVIF client library that cannot be had: the kinds of failure of an ONVIF request.
namespace Onvif
{
	/// <summary>Whether the last ONVIF request of an <see cref="OnvifCamera"/> was refused for its credentials.</summary>
	public enum ErrorType
	{
		/// <summary>The credentials were not refused (the request succeeded or failed otherwise).</summary>
		None = 0,

		/// <summary>The camera refused the credentials (a NotAuthorized SOAP fault or HTTP 401).</summary>
		NotAuthorized
	}
}
