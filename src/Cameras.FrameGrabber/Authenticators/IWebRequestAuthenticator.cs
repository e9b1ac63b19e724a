/*
 * Describes an object that holds user name, password and domain name credentials and applies them
 * to an HttpWebRequest it returns.
 */
using System.Net;

namespace Authenticators
{
	internal interface IWebRequestAuthenticator
	{
		string UserName { get; set; }

		string Password { get; set; }

		string DomainName { get; set; }

		HttpWebRequest AuthenticateRequest(HttpWebRequest httpWebRequest);
	}
}
