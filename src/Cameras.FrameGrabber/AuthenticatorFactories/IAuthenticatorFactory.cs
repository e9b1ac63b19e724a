/*
 * Declares a factory that picks a request authenticator from a camera's brand and model names.
 */
using Authenticators;

namespace AuthenticatorFactories
{
	internal interface IAuthenticatorFactory
	{
		IWebRequestAuthenticator CreateAuthenticator(string brandName, string modelName);
	}
}
