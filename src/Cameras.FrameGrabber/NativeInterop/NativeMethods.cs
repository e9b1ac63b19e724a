/*
 * Declares Win32 imports: COM display name parsing and bind context creation from ole32, and the C
 * runtime memcpy from msvcrt.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace NativeInterop
{
	internal static class NativeMethods
	{
		[DllImport("ole32.dll", CharSet = CharSet.Unicode)]
		internal static extern int MkParseDisplayName(IBindCtx bindContext, string displayName, ref int charsEaten, out IMoniker moniker);

		[DllImport("ole32.dll")]
		internal static extern int CreateBindCtx(int grfFlags, out IBindCtx ppbc);

		/// <summary>
		/// Cdecl matches the C runtime calling convention, and count is a byte count.
		/// </summary>
		[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern IntPtr memcpy(IntPtr dest, IntPtr src, UIntPtr count);
	}
}
