// Replacement of an ONVIF client library that cannot be had: the credentials of an ONVIF camera.
namespace Onvif
{
	/// <summary>The user name and password sent in the WS-Security UsernameToken of ONVIF requests.</summary>
	public class Credentials
	{
		/// <summary>Gets or sets the user name; null or empty sends no UsernameToken.</summary>
		public string UserName { get; set; }

		/// <summary>Gets or sets the password.</summary>
		public string Password { get; set; }
	}
}
