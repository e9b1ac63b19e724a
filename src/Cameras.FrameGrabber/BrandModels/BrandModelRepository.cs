using Authenticators;
using HttpRequestConfiguration;

namespace BrandModels
{
    /// <summary>
    /// Knows which brands and models need their requests configured.
    /// </summary>
    internal sealed class BrandModelRepository
    {
        /// <summary>
        /// The one instance.
        /// </summary>
        private static readonly BrandModelRepository Instance = new BrandModelRepository();

        /// <summary>
        /// Gets the one instance.
        /// </summary>
        internal static BrandModelRepository GetInstance()
        {
            return Instance;
        }

        /// <summary>
        /// Gets the request configurator of a brand and model.
        /// </summary>
        /// <param name="brand">Brand name</param>
        /// <param name="model">Model name</param>
        /// <returns>The configurator, or null when the brand and model need none.</returns>
        internal IWebRequestAuthenticator GetAuthenticator(string brand, string model)
        {
            // A null brand or model never reaches HasAllowedValue. Both that and an unlisted pair
            // return null, meaning no configuration.
            if (brand == null || model == null || !HttpRequestConfigurator.HasAllowedValue(brand, model))
            {
                return null;
            }

            // Each call returns a new configurator; none is shared between callers.
            return new HttpRequestConfigurator();
        }
    }
}
