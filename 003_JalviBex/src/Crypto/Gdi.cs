/*
 * Declares coredll GDI imports for drawing rounded rectangles, creating DIB sections, handling
 * memory device contexts and stock objects, and reading palette entries, plus the managed layouts
 * BitmapInfo and DibHeader. In GDI, SelectObject returns the object it replaces. That object is
 * selected back before DeleteDc, and objects the caller created are released with DeleteObject.
 */
namespace Crypto
{
	using System;
	using System.Drawing;
	using System.Runtime.InteropServices;

	/// <summary>
	/// Class for Video utilities.
	/// </summary>
	public class Gdi
	{
		/// <summary>
		/// Structure for Video utilities.
		/// </summary>
		public class BitmapInfo
		{
			/// <summary>
			/// Fields run in order: type, width, height, bytes per row, planes, bits per pixel, and
			/// a pointer to the pixel bits.
			/// </summary>
			public int Type;
			public int Width;
			public int Height;
			/// <summary>
			/// Bytes per scan line, e.g. a width of 8 pixels at 16 bits per pixel gives 16.
			/// </summary>
			public int WidthBytes;
			public short Planes;
			public short BitsPixel;
			public IntPtr Bits;
		}

		/// <summary>
		/// Structure for Video utilities.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public class DibHeader
		{
			/// <summary>
			/// Size must be set to this header's byte size before the header is passed to
			/// CreateDibSection. With these ten four-byte fields, that is 40.
			/// </summary>
			public uint Size;
			public int Width;
			/// <summary>
			/// A positive Height gives a bottom-up bitmap; a negative one gives a top-down bitmap.
			/// </summary>
			public int Height;
			/// <summary>
			/// Packs two 16-bit native fields into one uint, with planes in the low half and bit
			/// count in the high half. For example, 1 plane at 16 bits is 1 | (16 &lt;&lt; 16) =
			/// 0x00100001.
			/// </summary>
			public uint PlanesAndBitCount;
			public uint Compression;
			public uint SizeImage;
			public int XPelsPerMeter;
			public int YPelsPerMeter;
			public uint ColorsUsed;
			public uint ColorsImportant;
		}

		/// <summary>
		/// A stock object index for GetStockObject. The handle it returns can be given to
		/// GetPaletteEntries.
		/// </summary>
		public const int DefaultPalette = 15;

		// http://msdn.microsoft.com/library/en-us/wcedcpl/html/cerfroundrect.asp
		[DllImport("coredll", EntryPoint = "RoundRect")] public static extern bool RoundRect(IntPtr hdc, int left, int top, int right, int bottom, int width, int height);

		// http://msdn.microsoft.com/library/en-us/wcedcpl/html/cerfCreateDIBSection.asp
		[DllImport("coredll", EntryPoint = "CreateDIBSection")] public static extern IntPtr CreateDibSection(IntPtr hdc, DibHeader header, uint usage, out IntPtr bits, IntPtr section, uint offset);

		// http://msdn.microsoft.com/library/en-us/wcedcpl/html/cerfcreatecompatibledc.asp
		[DllImport("coredll", EntryPoint = "CreateCompatibleDC")] public static extern IntPtr CreateCompatibleDc(IntPtr hdc);

		// http://msdn.microsoft.com/library/en-us/wcedcpl/html/cerfselectobject.asp
		[DllImport("coredll", EntryPoint = "SelectObject")] public static extern IntPtr SelectObject(IntPtr hdc, IntPtr graphicsObject);

		// http://msdn.microsoft.com/library/en-us/wcedcpl/html/cerfgetstockobject.asp
		[DllImport("coredll", EntryPoint = "GetStockObject")] public static extern IntPtr GetStockObject(int index);

		// http://msdn.microsoft.com/library/en-us/wcedcpl/html/cerfdeleteobject.asp
		[DllImport("coredll", EntryPoint = "DeleteObject")] public static extern bool DeleteObject(IntPtr graphicsObject);

		// http://msdn.microsoft.com/library/en-us/wcedcpl/html/cerfdeletedc.asp
		[DllImport("coredll", EntryPoint = "DeleteDC")] public static extern bool DeleteDc(IntPtr hdc);

		//http://msdn.microsoft.com/library/en-us/wcedcpl/html/cerfgetpaletteentries.asp
		[DllImport("coredll", EntryPoint = "GetPaletteEntries")] public static extern uint GetPaletteEntries(IntPtr palette, uint start, uint count, int[] entries);

		private Gdi()
		{
		}
	}
}
