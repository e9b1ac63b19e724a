// Replacement of an ONVIF client library that cannot be had: the kinds of failure of an ONVIF request.
namespace Onvif
{
	/// <summary>Why the last ONVIF request of an <see cref="OnvifCamera"/> failed.</summary>
	public enum ErrorType
	{
		/// <summary>No failure.</summary>
		None = 0,

		/// <summary>The camera refused the credentials (a NotAuthorized SOAP fault or HTTP 401).</summary>
		NotAuthorized,

		/// <summary>The camera could not be reached or did not answer in time.</summary>
		ConnectionFailed,

		/// <summary>The camera answered with another SOAP fault, another HTTP error or an answer that could not be read.</summary>
		InvalidResponse
	}
}
