// Stand-in for DirectShowLib, the .NET wrapper of Windows' DirectShow device API, which
// is not served for this build. It holds only the types and members that DirectShowCapture,
// SampleGrabberCallback and DeviceMonikerBinder use. There is no DirectShow here: the graph
// objects' constructors throw COMException 0x80040154 (class not registered), as Windows
// does where DirectShow is missing. On Windows the real DirectShowLib package takes its place.
using System;
using System.Runtime.InteropServices;

namespace DirectShowLib
{
	/// <summary>
	/// Throws the error of a COM class that is not registered.
	/// </summary>
	internal static class NotRegistered
	{
		/// <summary>
		/// REGDB_E_CLASSNOTREG.
		/// </summary>
		public const int ClassNotRegistered = unchecked((int)0x80040154);

		/// <summary>
		/// Creates the exception of a class that is not registered.
		/// </summary>
		public static COMException Create(string className)
		{
			return new COMException(className + ": class not registered (no DirectShow on this system).", ClassNotRegistered);
		}
	}

	/// <summary>
	/// The DirectShow filter graph manager.
	/// </summary>
	public class FilterGraph
	{
		/// <summary>
		/// Throws: no DirectShow on this system.
		/// </summary>
		public FilterGraph()
		{
			throw NotRegistered.Create("FilterGraph");
		}
	}

	/// <summary>
	/// The DirectShow sample grabber filter.
	/// </summary>
	public class SampleGrabber
	{
		/// <summary>
		/// Throws: no DirectShow on this system.
		/// </summary>
		public SampleGrabber()
		{
			throw NotRegistered.Create("SampleGrabber");
		}
	}

	/// <summary>
	/// The DirectShow capture graph builder.
	/// </summary>
	public class CaptureGraphBuilder2
	{
		/// <summary>
		/// Throws: no DirectShow on this system.
		/// </summary>
		public CaptureGraphBuilder2()
		{
			throw NotRegistered.Create("CaptureGraphBuilder2");
		}
	}

	/// <summary>A DirectShow filter.</summary>
	public interface IBaseFilter
	{
	}

	/// <summary>A filter's pin.</summary>
	public interface IPin
	{
	}

	/// <summary>A media sample.</summary>
	public interface IMediaSample
	{
	}

	/// <summary>The direction of a pin.</summary>
	public enum PinDirection
	{
		/// <summary>Input pin.</summary>
		Input,
		/// <summary>Output pin.</summary>
		Output
	}

	/// <summary>Builds a filter graph.</summary>
	public interface IGraphBuilder
	{
		/// <summary>Adds a filter to the graph.</summary>
		int AddFilter(IBaseFilter filter, string name);

		/// <summary>Connects two pins.</summary>
		int Connect(IPin output, IPin input);
	}

	/// <summary>Runs and stops a filter graph.</summary>
	public interface IMediaControl
	{
		/// <summary>Runs the graph.</summary>
		int Run();

		/// <summary>Stops the graph.</summary>
		int Stop();
	}

	/// <summary>Builds capture graphs.</summary>
	public interface ICaptureGraphBuilder2
	{
		/// <summary>Sets the graph to build.</summary>
		int SetFiltergraph(IGraphBuilder graph);

		/// <summary>Finds an interface on a filter or pin.</summary>
		int FindInterface(Guid category, Guid type, IBaseFilter filter, Guid riid, out object result);
	}

	/// <summary>The callback of the sample grabber.</summary>
	public interface ISampleGrabberCB
	{
		/// <summary>Receives a sample.</summary>
		int SampleCB(double sampleTime, IMediaSample sample);

		/// <summary>Receives a copy of a sample's buffer.</summary>
		int BufferCB(double sampleTime, IntPtr buffer, int bufferLength);
	}

	/// <summary>The sample grabber.</summary>
	public interface ISampleGrabber
	{
		/// <summary>Sets the media type to grab.</summary>
		int SetMediaType(AMMediaType mediaType);

		/// <summary>Sets whether samples are buffered.</summary>
		int SetBufferSamples(bool bufferThem);

		/// <summary>Sets whether the grabber stops after one sample.</summary>
		int SetOneShot(bool oneShot);

		/// <summary>Sets the callback.</summary>
		int SetCallback(ISampleGrabberCB callback, int whichMethodToCallback);
	}

	/// <summary>The stream configuration of a capture pin.</summary>
	public interface IAMStreamConfig
	{
		/// <summary>Gets the number of format capabilities.</summary>
		int GetNumberOfCapabilities(out int count, out int size);

		/// <summary>Gets a format capability.</summary>
		int GetStreamCaps(int index, out AMMediaType mediaType, IntPtr streamConfigCaps);

		/// <summary>Sets the output format.</summary>
		int SetFormat(AMMediaType mediaType);

		/// <summary>Gets the output format.</summary>
		int GetFormat(out AMMediaType mediaType);
	}

	/// <summary>A media type.</summary>
	[StructLayout(LayoutKind.Sequential)]
	public class AMMediaType
	{
		/// <summary>The major type.</summary>
		public Guid majorType;

		/// <summary>The sub type.</summary>
		public Guid subType;

		/// <summary>The format block.</summary>
		public IntPtr formatPtr;
	}

	/// <summary>The bitmap header of a video format.</summary>
	[StructLayout(LayoutKind.Sequential)]
	public class BitmapInfoHeader
	{
		/// <summary>The width.</summary>
		public int Width;

		/// <summary>The height.</summary>
		public int Height;
	}

	/// <summary>A video format.</summary>
	[StructLayout(LayoutKind.Sequential)]
	public class VideoInfoHeader
	{
		/// <summary>The bitmap header.</summary>
		public BitmapInfoHeader BmiHeader = new BitmapInfoHeader();
	}

	/// <summary>Major media types.</summary>
	public static class MediaType
	{
		/// <summary>Video.</summary>
		public static readonly Guid Video = new Guid("73646976-0000-0010-8000-00aa00389b71");
	}

	/// <summary>Media sub types.</summary>
	public static class MediaSubType
	{
		/// <summary>RGB, 24 bits a pixel.</summary>
		public static readonly Guid RGB24 = new Guid("e436eb7d-524f-11ce-9f53-0020af0ba770");
	}

	/// <summary>Pin categories.</summary>
	public static class PinCategory
	{
		/// <summary>Capture pin.</summary>
		public static readonly Guid Capture = new Guid("fb6c4281-0353-11d1-905f-0000c0cc16ba");
	}

	/// <summary>Turns HRESULTs into exceptions.</summary>
	public static class DsError
	{
		/// <summary>Throws the exception of a failed HRESULT.</summary>
		public static void ThrowExceptionForHR(int hr)
		{
			if (hr < 0)
			{
				Marshal.ThrowExceptionForHR(hr);
			}
		}
	}

	/// <summary>Media type helpers.</summary>
	public static class DsUtils
	{
		/// <summary>Frees a media type's format block.</summary>
		public static void FreeAMMediaType(AMMediaType mediaType)
		{
			if (mediaType != null && mediaType.formatPtr != IntPtr.Zero)
			{
				Marshal.FreeCoTaskMem(mediaType.formatPtr);
				mediaType.formatPtr = IntPtr.Zero;
			}
		}
	}

	/// <summary>Finds the pins of a filter.</summary>
	public static class DsFindPin
	{
		/// <summary>Finds a pin by category: a filter here has none.</summary>
		public static IPin ByCategory(IBaseFilter filter, Guid category, int index)
		{
			return null;
		}

		/// <summary>Finds a pin by direction: a filter here has none.</summary>
		public static IPin ByDirection(IBaseFilter filter, PinDirection direction, int index)
		{
			return null;
		}
	}
}
