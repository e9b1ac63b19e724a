namespace Cameras.FrameGrabber.RetrieverFactories
{
    using System;
    using Cameras.FrameGrabber;
    using Cameras.FrameGrabber.ImageUrlReaders;
    using IpCameraUrls;

    /// <summary>
    /// Factory to help classes get their url retrievers.
    /// </summary>
    internal sealed class DefaultRetrieverFactory : IImageUrlRetrieverFactory
    {
        /// <summary>
        /// Lazy in its default mode builds exactly one factory, on the first GetInstance call, even
        /// when several threads call it at once.
        /// </summary>
        private static readonly Lazy<IImageUrlRetrieverFactory> Lazy = new Lazy<IImageUrlRetrieverFactory>(() => new DefaultRetrieverFactory());

        private DefaultRetrieverFactory()
        {
        }

        public static IImageUrlRetrieverFactory GetInstance()
        {
            return Lazy.Value;
        }

        /// <inheritdoc />
        public IImageUrlSource CreateImageUrlRetriever(string brandName, string modelName)
        {
            // No camera model given means that no media urls could be retrieved earlier
            if (string.IsNullOrEmpty(brandName))
            {
                return new CompositeImageUrlSource();
            }

            // No xml file was found with that camera camera brand on it
            if (string.IsNullOrEmpty(modelName))
            {
                return CreateDefaultRetriever();
            }
            
            // Only reached when both brand and model name are non-empty.
            return new IpCameraUrlSource();
        }

        private static IImageUrlSource CreateDefaultRetriever()
        {
            return new XmlImageUrlSource(new DefaultImageUrlReader(),
                new CustomResolutionImageUrlReader(),
                new CustomCameraNumberImageUrlReader(),
                new CustomCameraNumberAndResolutionImageUrlReader());
        }
    }
}
