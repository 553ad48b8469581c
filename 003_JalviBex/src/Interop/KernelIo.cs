/*
 * Builds the control code passed to KernelIoControl.
 */
namespace Interop
{
	using System;
	using System.Runtime.InteropServices;

	/// <summary>
	/// Class for the kernel.
	/// </summary>
	public class KernelIo
	{
		public static int IoctlBase = 0x101;
		public static int IoctlFlags = 0;
		public static int IoctlMode = 0;
		/// <summary>
		/// Evaluates to (0x101 &lt;&lt; 16) | (0 &lt;&lt; 16) | 60 | 0 = 0x0101003C. Static fields
		/// are initialized in order, so this line sees the values above it.
		/// </summary>
		public static int IoctlCode = (IoctlBase << 16) | (IoctlFlags << 16) | 60 | IoctlMode;

		// http://msdn.microsoft.com/library/en-us/wcedcpl/html/_wcesdk_KernelIoControl.asp
		[DllImport("coredll", EntryPoint = "KernelIoControl")] public static extern bool KernelIoControl(int ioControlCode, IntPtr inBuffer, int inBufferSize, IntPtr outBuffer, int outBufferSize, IntPtr bytesReturned);

		private KernelIo()
		{
		}
	}
}
