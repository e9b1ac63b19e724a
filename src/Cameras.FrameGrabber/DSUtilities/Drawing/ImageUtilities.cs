using System.Drawing;

namespace DSUtilities.Drawing
{
	/// <summary>
	/// Helpers for images.
	/// </summary>
	internal static class ImageUtilities
	{
		/// <summary>
		/// Creates a copy of an image that shares no memory with it, so the original can be disposed.
		/// </summary>
		/// <param name="image">The image to copy.</param>
		/// <returns>The copy, or null for no image.</returns>
		public static Image CreateDeepCopy(Image image)
		{
			// The copy is always a Bitmap, whatever Image subclass was passed in.
			return image == null ? null : new Bitmap(image);
		}
	}
}
