namespace CaptureFilters
{
	using System;
	using System.IO;
	using System.Runtime.InteropServices;
	using System.Runtime.InteropServices.ComTypes;
	using System.Security.Permissions;
	using CaptureSettingsConverters;
	using Cameras.Settings;
	using DirectShowLib;
	using NativeInterop;

	/// <summary>
	/// Binds capture devices from their device monikers.
	/// </summary>
	internal sealed class DeviceMonikerBinder : ICaptureSettingsConverter
	{
		/// <summary>
		/// The instance is lazy-initialized.
		/// </summary>
		private static readonly Lazy<DeviceMonikerBinder> SingletonBinder = new Lazy<DeviceMonikerBinder>(() => new DeviceMonikerBinder());

		/// <summary>
		/// Prevents a default instance of the <see cref="DeviceMonikerBinder"/> class 
		/// from being created.
		/// </summary>
		private DeviceMonikerBinder()
		{
		}

		/// <summary>
		/// Gets the instance.
		/// </summary>
		/// <returns>
		/// The <see cref="DeviceMonikerBinder"/>.
		/// </returns>
		public static DeviceMonikerBinder GetInstance()
		{
			// Lazy uses its default thread-safe mode, so concurrent first calls still share one
			// binder.
			return SingletonBinder.Value;
		}

		/// <summary>
		/// Retrieves an instance of the appropriate camera object using the 
		/// specified capture settings.
		/// </summary>
		/// <param name="captureSettings">
		/// The capture Settings.
		/// </param>
		/// <returns>
		/// The <see cref="IBaseFilter"/>.
		/// </returns>
		public object ConvertSettings(IUsbCameraCaptureSettings captureSettings)
		{
			// Both overloads go through GetCameraObject. The result is an IBaseFilter or null,
			// typed as object, so callers must cast it.
			return GetCameraObject(captureSettings.VideoDeviceMoniker);
		}

		/// <summary>
		/// Retrieves an instance of the appropriate camera object using the 
		/// specified camera moniker.
		/// </summary>
		/// <param name="cameraMoniker">
		/// The camera Moniker.
		/// </param>
		/// <returns>
		/// The <see cref="IBaseFilter"/>.
		/// </returns>
		public object ConvertSettings(string cameraMoniker)
		{
			return GetCameraObject(cameraMoniker);
		}

		/// <summary>
		/// Retrieves an instance of the appropriate camera object using the 
		/// identifier supplied.
		/// </summary>
		/// <param name="cameraIdentifier">
		/// The camera Identifier.
		/// </param>
		/// <returns>
		/// The <see cref="object"/>.
		/// </returns>
		[EnvironmentPermission(SecurityAction.Demand, Unrestricted = true)]
		private static object GetCameraObject(string cameraIdentifier)
		{
			// create the bind context & set the options if necessary
			IBindCtx context;
			// A nonzero HRESULT means no bind context exists yet, so there is nothing to release
			// before returning null.
			if (NativeMethods.CreateBindCtx(0, out context) != 0)
			{
				return null;
			}

			// does moniker exist?
			int eaten = 0;
			// On failure the context is released before returning null. eaten receives how many
			// characters of the name were parsed and is not used further.
			if (NativeMethods.MkParseDisplayName(context, cameraIdentifier, ref eaten, out IMoniker moniker) != 0)
			{
				SafeRelease(ref context);
				return null;
			}

			// attempt to get object associated with moniker
			object camera = CreateCameraObject(moniker);

			// clean-up: release moniker & bind context
			SafeRelease(ref moniker);
			// Both are released even when binding failed and camera is null. The moniker goes
			// first, then the context it was parsed with.
			SafeRelease(ref context);

			return camera;
		}

		/// <summary>
		/// Creates an instance of a camera using the provided moniker DirectShow uses this 
		/// mechanism to identify all of the capture devices & codecs installed on a system.
		/// </summary>
		/// <param name="moniker">
		/// The moniker.
		/// </param>
		/// <returns>
		/// The <see cref="object"/>.
		/// </returns>
		[EnvironmentPermission(SecurityAction.Demand, Unrestricted = true)]
		private static object CreateCameraObject(IMoniker moniker)
		{
			try
			{
				var filterId = typeof(IBaseFilter).GUID;
				// Asks for the filter interface by its IID, so the bound object can be used as an
				// IBaseFilter.
				moniker.BindToObject(null, null, ref filterId, out object c);
				return c;
			}
			catch (DirectoryNotFoundException)
			{
				return null;
			}
			catch (FileNotFoundException)
			{
				return null;
			}
			catch (Exception)
			{
				// Every exception ends as null, so a device that is unplugged and one that cannot
				// bind look the same to callers.
				return null;
			}
		}

		/// <summary>
		/// This method is responsible to release COM objects.
		/// </summary>
		/// <typeparam name="T">
		/// COM object type.
		/// </typeparam>
		/// <param name="comObject">
		/// COM object to be released reference.
		/// </param>
		[EnvironmentPermission(SecurityAction.Demand, Unrestricted = true)]
		private static void SafeRelease<T>(ref T comObject) where T : class
		{
			// Null references are skipped, so callers can release without checking first.
			if (comObject == null)
			{
				return;
			}

			// release the reference
			int hr = Marshal.FinalReleaseComObject(comObject);
			Marshal.ThrowExceptionForHR(hr);
			// Clearing the caller's variable makes a repeated SafeRelease on it a no-op.
			comObject = null;
		}
	}
}
