/*
 * Gathers the image commands offered by every model of a brand into one merged, ordered list.
 * GetImageUrls clones the settings and asks the model reader for the brand's model names. For each
 * name it sets ModelName on the clone and creates a per-model source through the factory. It then
 * takes that source's commands. Commands with identical Command text become one entry whose
 * SupportingModels names the models that offered it. The result is then ordered by video format.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cameras.Settings;
using Cameras.Settings.IPCameraModels;

namespace Cameras.FrameGrabber
{
    public class CompositeImageUrlSource2 : IImageUrlSource, IDisposable
    {
        private readonly ICameraModelReader _cameraModelReader;
        private readonly IImageUrlSourceFactory _imageUrlSourceFactory;

        public CompositeImageUrlSource2(ICameraModelReader cameraModelReader, IImageUrlSourceFactory imageUrlSourceFactory)
        {
            _cameraModelReader = cameraModelReader;
            _imageUrlSourceFactory = imageUrlSourceFactory;
        }

        public IEnumerable<IImageCommand> GetImageUrls(IIPCameraCaptureSettings captureSettingsWithoutModelName)
        {
            // ModelName is overwritten for each model on the clone, not on the settings object
            // passed in.
            var ipCameraCaptureSettings = (IIPCameraCaptureSettings)captureSettingsWithoutModelName.Clone();
            var modelNameList = _cameraModelReader.GetAllModelNames(ipCameraCaptureSettings.BrandName);
            var commands = GetCommands(modelNameList, ipCameraCaptureSettings);
            return SortCommands(commands);
        }

        private List<IImageCommand> GetCommands(IEnumerable<string> modelNameList, IIPCameraCaptureSettings captureSettings)
        {
            var resultList = new List<IImageCommand>();

            foreach (var modelName in modelNameList)
            {
                captureSettings.ModelName = modelName;
                var commands = GetImageUrlsForModelName(captureSettings);
                foreach (var command in commands)
                {
                    foreach (var existingCommand in resultList)
                    {
                        // A command already in the list gains this model as a supporter instead of
                        // being added a second time.
                        if (existingCommand.Command == command.Command)
                        {
                            existingCommand.SupportingModels.Add(modelName);
                            break;
                        }
                    }
                    // Example: if model A yields X and model B yields X and Y, the result holds X
                    // supported by A and B, then Y supported by B.
                    if (resultList.All(existingCommand => existingCommand.Command != command.Command))
                    {
                        command.SupportingModels.Add(modelName);
                        resultList.Add(command);
                    }
                }
            }

            return resultList;
        }

        private IEnumerable<IImageCommand> GetImageUrlsForModelName(IIPCameraCaptureSettings captureSettings)
        {
            using (IImageUrlSource imageUrlSource = CreateImageUrlSource(captureSettings))
            {
                // ToList runs the enumeration before the using block disposes the per-model
                // source, so no results are read from a disposed source.
                return imageUrlSource.GetImageUrls(captureSettings).ToList();
            }
        }

        private static IEnumerable<IImageCommand> SortCommands(List<IImageCommand> commands)
        {
            // such a mess right now...
            var resultList = commands.Where(c => c.VideoFormat == VideoFormats.MjpegSimple).ToList();
            // The order is MjpegSimple, JpegSimple, MjpegAdvanced, JpegAdvanced; commands with any
            // other format are not in the result.
            resultList.AddRange(commands.Where(c => c.VideoFormat == VideoFormats.JpegSimple).ToList());
            resultList.AddRange(commands.Where(c => c.VideoFormat == VideoFormats.MjpegAdvanced).ToList());
            resultList.AddRange(commands.Where(c => c.VideoFormat == VideoFormats.JpegAdvanced).ToList());
            return resultList;
        }

        private IImageUrlSource CreateImageUrlSource(IIPCameraCaptureSettings captureSettings)
        {
            return _imageUrlSourceFactory.CreateImageUrlSource(captureSettings.BrandName, captureSettings.ModelName,
                                                        captureSettings.Model.StreamInfoRetrievalCmd);
        }

        /// <summary>
        /// Each per-model source is created and disposed inside a single GetImageUrls call, so this
        /// class holds nothing between calls to stop or release.
        /// </summary>
        public void StopImageRetrieval()
        {
        }

        public void Dispose()
        {
        }
    }
}
