using System;
using Cameras.FrameGrabber;
using System.Collections.Generic;
using Cameras.Settings;

namespace Cameras.FrameGrabber
{
    /// <summary>
    /// Represents the type capable of retrieving a working image url from a given url set for an IP Camera.
    /// </summary>
    public class WorkingImageUrlRetriever : IWorkingImageUrlRetriever
    {
        /// <summary>
        /// Gets the Capture Failure Reason.
        /// </summary>
        public CaptureFailureReason FailureReason { get; private set; }

        /// <summary>
        /// Gets the Failure Description.
        /// </summary>
        public string FailureDescription { get; private set; }

        /// <summary>
        /// Gets or sets the Request timeout.
        /// </summary>
        public TimeSpan RequestTimeout { get; set; }

        /// <summary>
        /// Creates a new instance of the WorkingImageUrlRetriever class.
        /// </summary>
        public WorkingImageUrlRetriever(IImageUrlSourceFactory imageUrlSourceFactory, IImageUrlTesterFactory imageUrlTesterFactory)
        {
            this.imageUrlSourceFactory = imageUrlSourceFactory;
            this.imageUrlTesterFactory = imageUrlTesterFactory;

            Initialize();
        }

        /// <summary>
        /// Initializes all configuration/fields.
        /// </summary>
        private void Initialize()
        {
            // Default per-request timeout for url testers, used until a caller sets
            // RequestTimeout.
            RequestTimeout = TimeSpan.FromSeconds(100);
        }
        
        /// <summary>
        /// Probes and checks whether available image command urls are working or not.
        /// </summary>
        /// <param name="captureSettings">The Camera capture settings.</param>
        /// <returns>A working image command url. If non is found null is returned.</returns>
        public IImageCommand GetWorkingImageUrl(IIPCameraCaptureSettings captureSettings)
        {
            // State is reset on every call. Otherwise a Stop or an access denied result from an
            // earlier probe would end this search before its first candidate, and an old reason
            // would be reported.
            isStopped = false;
            FailureReason = CaptureFailureReason.None;
            FailureDescription = null;

            // ONVIF cameras skip the url candidate list and use the image url the camera reports.
            if (captureSettings.IsOnvifCamera)
            {
                // The using block disposes the camera on every return path.
                using (Onvif.OnvifCamera camera = CreateOnvifCamera(captureSettings))
                {
                    if (!camera.Connect())
                    {
                        // A failed connect returns null and leaves FailureReason as None.
                        return null;
                    }

                    string getImageUrl = camera.GetImageUrl();

                    if (getImageUrl != null)
                    {
                        return new ImageCommand(getImageUrl, Cameras.Settings.VideoFormats.Onvif);
                    }

                    // Only NotAuthorized sets a reason. Any other error returns null with
                    // FailureReason still None.
                    if (camera.LastError == Onvif.ErrorType.NotAuthorized)
                    {
                        FailureReason = CaptureFailureReason.AccessDenied;
                    }
                }

                return null;
            }

            IImageUrlSource imageUrlSource = CreateImageUrlSource(captureSettings);
            IEnumerable<IImageCommand> imageUrls = imageUrlSource.GetImageUrls(captureSettings);

            return FindWorkingImageCommand(imageUrls, captureSettings);
        }

        /// <summary>
        /// Creates the ONVIF camera for the given capture settings.
        /// </summary>
        /// <param name="captureSettings">The Camera capture settings.</param>
        /// <returns>The ONVIF camera.</returns>
        private static Onvif.OnvifCamera CreateOnvifCamera(IIPCameraCaptureSettings captureSettings)
        {
            var credentials = new Onvif.Credentials
            {
                UserName = captureSettings.UserName,
                Password = captureSettings.Password
            };

            return new Onvif.OnvifCamera(captureSettings.IPAddress, captureSettings.HttpPort, credentials);
        }

        /// <summary>
        /// Creates the image url source for the camera's brand and model.
        /// </summary>
        /// <param name="captureSettings">The Camera capture settings.</param>
        /// <returns>The image url source.</returns>
        private IImageUrlSource CreateImageUrlSource(IIPCameraCaptureSettings captureSettings)
        {
            return imageUrlSourceFactory.CreateImageUrlSource(captureSettings.BrandName, 
                                                              captureSettings.ModelName, 
                                                              GetStreamInfoRetrievalCommand(captureSettings));
        }

        /// <summary>
        /// Gets the stream info retrieval command of the camera model.
        /// </summary>
        /// <param name="captureSettings">The Camera capture settings.</param>
        /// <returns>The command, or null if no model is set.</returns>
        private static string GetStreamInfoRetrievalCommand(IIPCameraCaptureSettings captureSettings)
        {
            // Model is read only when a model name is set. Without one, the factory receives a
            // null stream info command.
            if (captureSettings.ModelName == null)
            {
                return null;
            }

            return captureSettings.Model.StreamInfoRetrievalCmd;
        }

        /// <summary>
        /// Returns the first working image command of the given ones.
        /// </summary>
        /// <param name="imageCommands">The image commands to check.</param>
        /// <param name="captureSettings">The Capture settings used to build the image commands.</param>
        /// <returns>The working image command, or null if none is working.</returns>
        private IImageCommand FindWorkingImageCommand(IEnumerable<IImageCommand> imageCommands, IIPCameraCaptureSettings captureSettings)
        {
            foreach (IImageCommand imageCommand in imageCommands)
            {
                // This is checked before each candidate. A Stop call or an access denied result
                // recorded by the previous tester ends the search with null, and the remaining
                // urls are never tried.
                if (isStopped || IsAccessDenied())
                {
                    break;
                }

                // Credential tags are filled in before testing, so the command that is returned
                // already carries the user name and password.
                imageCommand.ReplaceUserNameTag(captureSettings.UserName);
                imageCommand.ReplacePasswordTag(captureSettings.Password);

                if (IsImageCommandWorking(imageCommand, captureSettings))
                {
                    return imageCommand;
                }
            }

            return null;
        }

        /// <summary>
        /// Determines whether the Access Denied (due to missing credentails or wrong credentials) has occured.
        /// </summary>
        /// <returns>True if acccess denied has occured</returns>
        private Boolean IsAccessDenied()
        {
            return FailureReason == CaptureFailureReason.AccessDenied;
        }

        /// <summary>
        /// Determines whether the given ImageCommand is working.
        /// </summary>
        /// <param name="imageCommand">The image command to check.</param>
        /// <param name="captureSettings">The Capture settings used to build the image command.</param>
        /// <returns>True if the image command is working.</returns>
        private Boolean IsImageCommandWorking(IImageCommand imageCommand, IIPCameraCaptureSettings captureSettings)
        {
            // The current tester is kept in a field so that Stop can abort the probe in progress.
            imageUrlTester = CreateImageUrlTester(imageCommand, captureSettings);

            try
            {
                // The handler is attached only around the test. OnImageUrlFailed records the
                // failure, which IsAccessDenied reads before the next candidate.
                imageUrlTester.ImageUrlFailed += OnImageUrlFailed;

                Boolean result = imageUrlTester.IsImageUrlWorking(
                                imageCommand.Command, 
                                captureSettings.IPAddress, 
                                DeterminePort(imageCommand, captureSettings),
                                captureSettings.UserName, 
                                captureSettings.Password
                                );

                imageUrlTester.ImageUrlFailed -= OnImageUrlFailed;

                return result;
            }
            catch (Exception)
            {
            }

            // This is reached only when the tester threw. The url counts as not working, and the
            // search moves on to the next candidate.
            return false;
        }

        /// <summary>
        /// Method creates the image url tester.
        /// </summary>
        /// <param name="imageCommand">The image command to check.</param>
        /// <param name="captureSettings">The Capture settings used to build the image command.</param>
        /// <returns>The image url tester.</returns>
        private IImageUrlTester CreateImageUrlTester(IImageCommand imageCommand, IIPCameraCaptureSettings captureSettings)
        {
            IImageUrlTester imageUrlTester = imageUrlTesterFactory.CreateImageUrlTester(imageCommand, 
                                                                                    captureSettings.BrandName, 
                                                                                    captureSettings.ModelName);

            if (imageUrlTester == null)
            {
                return null;
            }

            // Every tester inherits the retriever's timeout, which is 100 seconds unless set
            // otherwise.
            imageUrlTester.RequestTimeout = RequestTimeout;

            return imageUrlTester;
        }
        
        /// <summary>
        /// Event: Url failed.
        /// </summary>
        private void OnImageUrlFailed(object sender, ImageUrlFailedEventArgs e)
        {
            FailureReason = e.FailureReason;
            FailureDescription = e.Description;
        }
        
        /// <summary>
        /// Method determines the appropriate port to be used.
        /// </summary>
        /// <param name="imageCommand">The image command: It may override the port to be used.</param>
        /// <param name="captureSettings">The capture settings which contains ports to use.</param>
        /// <returns>The appropriate port.</returns>
        private static Int32 DeterminePort(IImageCommand imageCommand, IIPCameraCaptureSettings captureSettings)
        {
            // The command chooses between the HTTP and RTSP port of the settings.
            return imageCommand.DeterminePortToUse(captureSettings.HttpPort, captureSettings.RtspPort);
        }

        /// <summary>
        /// Stops the work.
        /// </summary>
        public void Stop()
        {
            StopWork();
        }
        
        /// <summary>
        /// Stops the work.
        /// </summary>
        private void StopWork()
        {
            // The flag is set before stopping the tester, so the search loop stops before the next
            // candidate once the current probe returns.
            isStopped = true;

            // Before the first probe no tester exists, so only the flag is set.
            if (HasImageUrlTester())
            {
                imageUrlTester.Stop();
            }
        }

        /// <summary>
        /// Determines whether an image url tester has been created.
        /// </summary>
        private Boolean HasImageUrlTester()
        {
            return imageUrlTester != null;
        }

        private readonly IImageUrlSourceFactory imageUrlSourceFactory;
        private readonly IImageUrlTesterFactory imageUrlTesterFactory;

        private IImageUrlTester imageUrlTester;
        private Boolean isStopped;
    }
}
