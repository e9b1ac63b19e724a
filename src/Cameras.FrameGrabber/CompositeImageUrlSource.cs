using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Cameras.FrameGrabber.RetrieverFactories;
using Cameras.Settings;
using Cameras.Settings.IPCameraModels;


namespace Cameras.FrameGrabber
{
    /// <summary>
    /// Enables to create a composite URL source - a source that allows to create the correct URL
    /// for a camera using several camera models
    /// We expect not to have much methods to compare (just several), but we can have many cam models to choose a corrent set of commands.
    /// For example, axis models - AXIS 1, AXIS 2, ... is a single command set.
    /// </summary>
    public sealed class CompositeImageUrlSource : IImageUrlSource, IDisposable
    {
        #region Private Fields

        private readonly ICameraModelReader _cameraModelReader;
        private IIPCameraCaptureSettings _captureSettings;
        private List<IImageCommand> _imageCommands;

        private IImageUrlSource _currentImageUrlSource;
        private bool _isDone;
        private bool _isDisposed;

        #endregion

        #region Ctor

        /// <summary>
        /// Initializes a new instance of the <see cref="CompositeImageUrlSource"/> class.
        /// </summary>
        public CompositeImageUrlSource()
        {
            _imageCommands = new List<IImageCommand>();
            // Model definitions are read from the settings folder under the application's startup
            // directory, once per instance.
            _cameraModelReader = SettingsFactory.Instance.CreateIPCameraModelReader(
                Path.Combine(Application.StartupPath, ConstStrings.SettingsFolder, ConstStrings.CamerasFile),
                Path.Combine(Application.StartupPath, ConstStrings.SettingsFolder));
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Gets the image URL for the current brand from the settings.
        /// </summary>
        /// <param name="ipCameraCaptureSettings">The capture settings.</param>
        public IEnumerable<IImageCommand> GetImageUrls(IIPCameraCaptureSettings ipCameraCaptureSettings)
        {
            if (ipCameraCaptureSettings == null)
                throw new ArgumentNullException(@"ipCameraCaptureSettings");

            // The caller's settings are kept as given. Each model works on a clone of them.
            _captureSettings = ipCameraCaptureSettings;

            // Resetting here means an earlier stop cannot cancel this run and earlier results are
            // not mixed in.
            _isDone = false;
            _imageCommands.Clear();
            
            RunImageRetrievalForAllModels();

            // Returns a new list. _imageCommands is reused and cleared on the next call.
            return GetModifiedCommands();
        }

        /// <summary>
        /// Stops the image retrieval.
        /// </summary>
        public void StopImageRetrieval()
        {
            // The flag ends the model loop before its next model, and the current source is
            // stopped at once.
            _isDone = true;
            StopCurrentImageRetrieval();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Orders commands as MjpegSimple, JpegSimple, MjpegAdvanced, JpegAdvanced. Commands in any
        /// other format are left out.
        /// </summary>
        private IEnumerable<IImageCommand> GetModifiedCommands()
        {
            // such a mess right now...
            var resultList = _imageCommands.Where(c => c.VideoFormat == VideoFormats.MjpegSimple).ToList();
            resultList.AddRange(_imageCommands.Where(c => c.VideoFormat == VideoFormats.JpegSimple).ToList());
            resultList.AddRange(_imageCommands.Where(c => c.VideoFormat == VideoFormats.MjpegAdvanced).ToList());
            resultList.AddRange(_imageCommands.Where(c => c.VideoFormat == VideoFormats.JpegAdvanced).ToList());
            return resultList;
        }

        /// <summary>
        /// Runs the images retrieval for all models.
        /// </summary>
        private void RunImageRetrievalForAllModels()
        {
            // Disposes any source left over from an earlier call before the loop starts.
            StopCurrentImageRetrieval();
            // TakeWhile re-reads _isDone before each model name, so a stop takes effect between
            // models.
            foreach (var modelName in _cameraModelReader.GetAllModelNames(_captureSettings.BrandName).TakeWhile(modelName => !_isDone))
            {
                RunImageRetrieval(modelName);
            }
        }

        /// <summary>
        /// Runs the image retrieval.
        /// </summary>
        /// <param name="modelName">Name of the model.</param>
        private void RunImageRetrieval(string modelName)
        {
            // Works on a clone, so changing ModelName never reaches the caller's settings.
            var currentCaptureSettings = CreateCaptureSettingsWithUpdatedModelName(modelName);
            // releasing the previous model's url retriever, then creating appropriate url retriever
            StopCurrentImageRetrieval();
            // The retriever is chosen from the model name and the model's stream info command. It
            // is kept in _currentImageUrlSource so a stop can reach it.
            _currentImageUrlSource = DefaultRetrieverFactory.GetInstance().CreateImageUrlRetriever(currentCaptureSettings.ModelName,
                currentCaptureSettings.Model.StreamInfoRetrievalCmd);

            // Until some model has produced commands, each model's list is taken whole. After
            // that, only commands whose Command text is new are added.
            if (_imageCommands.Count == 0)
            {
                // Add all urls for the model if there are no urls yet.
                AddAllUrls(currentCaptureSettings);
            }
            else
            {
                // otherwise, add only new commands that don't already exist
                AddOnlyNewCommands(currentCaptureSettings);
            }
        }

        /// <summary>
        /// Creates the capture settings with updated model name
        /// </summary>
        /// <param name="modelName">Name of the model.</param>
        /// <returns></returns>
        private IIPCameraCaptureSettings CreateCaptureSettingsWithUpdatedModelName(string modelName)
        {
            var result = (IIPCameraCaptureSettings)_captureSettings.Clone();
            result.ModelName = modelName;
            return result;
        }

        /// <summary>
        /// Several model names may share the same complete set of commands for obtaining image urls.
        /// For example, axis cameras.
        /// Other models may use different sets of image urls, but some commands may be common.
        /// Since we don't want to duplicate commands, we have to add only those commands
        /// that don't already exist
        /// </summary>
        /// <param name="captureSettings"></param>
        private void AddOnlyNewCommands(IIPCameraCaptureSettings captureSettings)
        {
            var imgCommands = _currentImageUrlSource.GetImageUrls(captureSettings);
            if (imgCommands == null)
                return;
            // For each incoming command, Exists stops at the first existing command with equal
            // Command text and adds this model to that command's SupportingModels. An incoming
            // command that matches none is added, already carrying this model.
            _imageCommands.AddRange(imgCommands
                                    .Where(imgcommand => !_imageCommands.Exists(
                                        existingCommand => DoCommandsMatch(captureSettings.ModelName, imgcommand, existingCommand))));
        }

        /// <summary>
        /// Adds all urls for the model if there are no urls yet
        /// </summary>
        /// <param name="captureSettings">The capture settings with updated ModelName.</param>
        private void AddAllUrls(IIPCameraCaptureSettings captureSettings)
        {
            var imgCommands = _currentImageUrlSource.GetImageUrls(captureSettings);
            // A null result from the source adds nothing for this model.
            if(imgCommands == null)
                return;
            foreach(var img in imgCommands)
                img.SupportingModels.Add(captureSettings.ModelName);
            _imageCommands.AddRange(imgCommands);
        }

        /// <summary>
        /// If the command is present, adds the model name as supporting model
        /// If not present, adds the command
        /// </summary>
        /// <param name="modelName">Name of the model.</param>
        /// <param name="imageCommand">The image command.</param>
        /// <param name="existingCommand">The existing command.</param>
        /// <returns>true if commands match</returns>
        private static bool DoCommandsMatch(string modelName, IImageCommand imageCommand, IImageCommand existingCommand)
        {
            var result = false;
            // Matching is by Command alone. The video format is not compared.
            if (existingCommand.Command.Equals(imageCommand.Command))
            {
                result = true;
                if (!existingCommand.SupportingModels.Contains(modelName))
                {
                    existingCommand.SupportingModels.Add(modelName);
                }
            }
            else
            {
                // When there is no match yet, the model is recorded on the incoming command so it
                // is in place if that command gets added. The Contains check stops it being added
                // once per compared command.
                if (!imageCommand.SupportingModels.Contains(modelName))
                {
                    imageCommand.SupportingModels.Add(modelName);
                }
            }

            return result;
        }

        /// <summary>
        /// Stops the current image retrieval.
        /// </summary>
        private void StopCurrentImageRetrieval()
        {
            // With no current source this does nothing, so it can be called any number of times.
            if (_currentImageUrlSource == null)
                return;

            // Stopped before it is disposed, then cleared so no later call reaches a disposed
            // source.
            _currentImageUrlSource.StopImageRetrieval();
            _currentImageUrlSource.Dispose();
            _currentImageUrlSource = null;
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Destructor of the object.
        /// </summary>
        ~CompositeImageUrlSource()
        {
            // Dispose(false) returns at once, so only an explicit Dispose releases the current
            // source.
            Dispose(false);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing">true release both managed and unmanaged resources; false releases only unmanaged resources</param>
        private void Dispose(bool disposing)
        {
            // Only the first explicit Dispose does any work. A finalizer call does nothing.
            if (!disposing || _isDisposed)
                return;

            _isDisposed = true;

            StopImageRetrieval();

            _imageCommands.Clear();
            // After Dispose the command list is null, so GetImageUrls can no longer be used.
            _imageCommands = null;
        }
        #endregion
    }
}
