/*
 * Turns a native icon handle, or the shell icon of a file, into a System.Drawing.Icon. LoadIcon
 * draws the icon into two DIB sections, an 8-bit color image and a 1-bit mask. It then writes them
 * as an in-memory ICO file with one entry, which the Icon(Stream) constructor can read.
 */
namespace Common
{
  using System;
  using System.IO;
  using System.Runtime.InteropServices;

  using Cipher;
  using Controls;
  using Hosting;
  using WindowsCeApi = JalviBex.Common.PInvokeLibrary.Winuser;
  using GdiNative = Crypto.Gdi;

  /// <summary>
  /// Loads icons from icon handles and icon files.
  /// </summary>
  public class IconLoader
  {
    public static System.Drawing.Icon LoadIconFromHandle(IntPtr icon, bool large)
    {
      return new System.Drawing.Icon(new System.IO.MemoryStream(LoadIcon(icon, large)));
    }


    public static System.Drawing.Icon LoadIconFromFile(string filename, bool large)
    {
      byte[] image = new byte[692];
      uint type = JalviBex.Common.PInvokeLibrary.Shellapi.SHGFI_ICON;
      if (!large)
        type |= JalviBex.Common.PInvokeLibrary.Shellapi.SHGFI_SMALLICON;

      // A return of zero means no icon, and the method returns null.
      if (JalviBex.Common.PInvokeLibrary.Shellapi.SHGetFileInfo(filename, 0, image, (uint)image.Length, type) == 0)
        return null;

      // The first four bytes SHGetFileInfo filled in are read as the icon handle.
      IntPtr handle = new IntPtr(BitConverter.ToInt32(image, 0));
      System.Drawing.Icon icon = null;

      try 
      {
        icon = new System.Drawing.Icon(new System.IO.MemoryStream(LoadIcon(handle, large)));          
      }
      catch
      {
        return null;
      }
      finally
      {
        // Runs on success and on failure, so the shell-supplied icon handle is always destroyed
        // here. The returned Icon holds its own data.
        WindowsCeApi.DestroyIcon(handle);
      }

      return icon;
    }

    /// <summary>Return a byte array which contains an icon that can be loaded by 
    /// constructor System.Drawing.Icon(Stream). This function may also be used for converting 
    /// icons to a little different type.
    /// </summary>
    private static byte [] LoadIcon(IntPtr icon, bool large)
    {
      System.IO.MemoryStream ms = new System.IO.MemoryStream();
      System.IO.BinaryWriter wri = new System.IO.BinaryWriter(ms);

      IntPtr dc  = WindowsCeApi.GetDC(IntPtr.Zero);

      // Only two sizes are produced: 32x32 for large and 16x16 otherwise.
      int width  = large == true ? 32 : 16;
      int height = large == true ? 32 : 16;

      GdiNative.DibHeader bmih = new GdiNative.DibHeader();
      bmih.Compression       = 0;
      bmih.Height            = height;
      bmih.Width             = width;
      bmih.Size              = (uint) Marshal.SizeOf(typeof(GdiNative.DibHeader));
      bmih.PlanesAndBitCount = 0x00080001; // 1 plane, 8 bits per pixel
      // Rows are padded to 4-byte multiples. A width of 32 gives (256+31 & ~31)>>3 = 32 bytes per
      // row, 1024 bytes in all. A width of 16 gives 16 bytes per row, 256 bytes in all.
      bmih.SizeImage         = (uint) (((width*8+31 & ~31)>>3) * height);
      bmih.XPelsPerMeter     = 2834;
      bmih.YPelsPerMeter     = 2834;

      IntPtr bits;
      IntPtr hbmXOR = GdiNative.CreateDibSection(dc, bmih, 1, out bits, IntPtr.Zero, 0);

      IntPtr memDC = GdiNative.CreateCompatibleDc(dc);

      IntPtr hbmOld = GdiNative.SelectObject(memDC, hbmXOR);

      // Draws only the color image of the icon into the 8-bit section through the memory DC.
      WindowsCeApi.DrawIconEx(memDC, 0, 0, icon, 0, 0, 0, 0, WindowsCeApi.DI_Flags.DI_IMAGE);
      GdiNative.SelectObject(memDC, hbmOld);

      // construct a header for our fake icon
      // from the bitmap we have drawn of it
      // write the ICONDIR structure
      wri.Write((short)0);    // idReserved = 0
      wri.Write((short)1);    // idType     = 1
      wri.Write((short)1);    // idCount    = 1
      wri.Write((byte)width);  // bWidth
      wri.Write((byte)height); // bHeight
      wri.Write((byte)0);    // bColorCount
      wri.Write((byte)0);    // bReserved
      wri.Write((ushort)1);    // wPlanes
      wri.Write((ushort)8);    // biBitCount

      //Keep current absolute position of the stream
      int an_absolute_position = (int) ms.Position;

      int iImageOffset = Marshal.SizeOf(typeof(GdiNative.DibHeader)) ;

      //Leave space for iBytesInRes and iImageOffset
      wri.Write(0);
      // 14 + 8 = 22, the stream offset where the bitmap header begins, right after the directory
      // entry.
      wri.Write(an_absolute_position+8);


      int [] colors = new int[256];
      IntPtr palette = GdiNative.GetStockObject(GdiNative.DefaultPalette);
      uint colors_in_winpal = GdiNative.GetPaletteEntries(palette, 0, 256, colors);

      // The total is accumulated from here on: header size, four bytes per palette entry, then
      // both masks. It is written back to the first placeholder at the end.
      iImageOffset += (int) colors_in_winpal*4;

      wri.Write(bmih.Size);
      wri.Write(bmih.Width);
      // ICO bitmap headers give twice the image height, because the color rows are followed by the
      // mask rows.
      wri.Write(bmih.Height*2);
      wri.Write(bmih.PlanesAndBitCount);
      wri.Write(bmih.Compression);
      wri.Write(bmih.SizeImage);
      wri.Write(bmih.XPelsPerMeter);
      wri.Write(bmih.YPelsPerMeter);
      wri.Write(colors_in_winpal);
      wri.Write(0);

      int count = 0;
      while (count<colors_in_winpal)
      {
        // The bytes go out as bits 16–23, 8–15, 0–7 and then zero. With the palette entry's red in
        // its low byte, this is the blue, green, red, reserved order of a DIB color table.
        wri.Write((byte) ( (colors[count]>>16) & 0xFF));
        wri.Write((byte) ( (colors[count]>>8) & 0xFF));
        wri.Write((byte) ( colors[count] & 0xFF));
        wri.Write((byte) 0);
        ++count;
      }

      byte [] buffer = new byte[bmih.SizeImage];
      Marshal.Copy(bits, buffer, 0, (int) bmih.SizeImage);
      wri.Write(buffer, 0, (int) bmih.SizeImage);

      iImageOffset += (int) bmih.SizeImage;

      //Init for AND-mask
      bmih.PlanesAndBitCount = 0x00010001; // 1 plane, 1 bit per pixel
      // The mask uses 1 bit per pixel, padded to 4 bytes per row. That gives 4 bytes per row for
      // both 16 and 32 px widths, so 64 or 128 bytes.
      bmih.SizeImage         = (uint) (((width+31 & ~31)>>3) * height);

      IntPtr hbmAND = GdiNative.CreateDibSection(dc, bmih, 0, out bits, IntPtr.Zero, 0);
      hbmOld = GdiNative.SelectObject(memDC, hbmAND);

      WindowsCeApi.DrawIconEx(memDC, 0, 0, icon, 0, 0, 0, 0, WindowsCeApi.DI_Flags.DI_MASK);
      GdiNative.SelectObject(memDC, hbmOld);

      buffer = new byte[bmih.SizeImage];
      Marshal.Copy(bits, buffer, 0, (int) bmih.SizeImage);
      wri.Write(buffer,0, (int) bmih.SizeImage);
      iImageOffset += (int) bmih.SizeImage;

      // Seeks back to the first placeholder and overwrites it with the accumulated size.
      wri.BaseStream.Position = an_absolute_position;
      wri.Write(iImageOffset);

      GdiNative.DeleteObject(hbmXOR);
      GdiNative.DeleteObject(hbmAND);
      GdiNative.DeleteDc(memDC);

      WindowsCeApi.ReleaseDC(IntPtr.Zero, dc);

      return ms.ToArray();
    }
  }
}
