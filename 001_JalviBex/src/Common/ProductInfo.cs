/*
 * Reads device details. Version and UI language come from GetVersionEx and the current culture.
 * Device name and description come from TAPI: initialize, negotiate a version, open a line and
 * query general info. Each step runs only if the previous one returned zero, and finally closes
 * the line and shuts down TAPI if they were obtained. The properties return the stored strings and
 * stay empty until ReadDeviceInfo succeeds.
 */
namespace Common
{
  using System;
  using System.IO;
  using System.Text;
  using System.Globalization;
  using System.Runtime.InteropServices;
  using Controls2;
  using Crypto;
  using Drawing;

  /// <summary>Device and version information.</summary>
  public class ProductInfo
  {
    public string DeviceName { get { return m_strDeviceName; } }
    public string DeviceDescription { get { return m_strDeviceDescription; } }
    public string Revision { get { return m_strRevision; } }
    public string Version { get { return m_strVersion; } }
    public string Architecture { get { return m_strArchitecture; } }
    public string Language { get { return m_strLanguage; } }
    public string Region { get { return m_strRegion; } }

    string m_strDeviceName = "";
    string m_strDeviceDescription = "";
    string m_strRevision = "";
    string m_strVersion = "";
    string m_strArchitecture = "";
    string m_strRegion = "";
    string m_strLanguage = "";

    public ProductInfo()
    {
    }

    public bool ReadDeviceInfo()
    {
      // These three are set only to a dash here and are not read from the device.
      m_strRevision = "-";
      m_strArchitecture = "-";
      m_strRegion = "-";

      byte[] incoming = new byte[148];
      MemoryStream ms = new MemoryStream(incoming, 0, incoming.Length, true, true);
      // Writes the buffer length into its first four bytes through a stream over that same array,
      // before GetVersionEx fills the rest.
      ms.Write(BitConverter.GetBytes(incoming.Length), 0, 4);

      Kernel.GetVersionEx(incoming);

      uint major            = BitConverter.ToUInt32(incoming, 4);
      uint minor            = BitConverter.ToUInt32(incoming, 8);
      uint build            = BitConverter.ToUInt32(incoming, 12);

      // For example, major 5, minor 2 and build 100 give "5.2.100".
      m_strVersion = major.ToString() + '.' + minor.ToString() + '.' + build.ToString();

      // Version and language are set before the telephony steps, so they keep their values even
      // when this method returns false.
      m_strLanguage = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;

      IntPtr hinst = IntPtr.Zero;

      IntPtr hrs = IntPtr.Zero;

      try
      {
        Telephony.LineInitializeParams openParams = new Telephony.LineInitializeParams();
        openParams.TotalSize = (uint) Marshal.SizeOf(typeof(Telephony.LineInitializeParams));
        openParams.Options = 2;

        uint handle = 0;
        uint version = 0x00020002;
        int err = 0;

        err = Telephony.InitializeLine(ref hinst, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, ref handle, ref version, ref openParams);

        uint deviceId = 0;
        Telephony.LineVersionInfo query = new Telephony.LineVersionInfo();

        if (err == 0)
          err = Telephony.NegotiateApiVersion(hinst, 0, 0, uint.MaxValue, ref deviceId, ref query);

        Telephony.LineOpenParams deviceParams = new Telephony.LineOpenParams();
        deviceParams.TotalSize = (uint) Marshal.SizeOf(typeof(Telephony.LineOpenParams));

        if (err == 0)
          err = Telephony.OpenLine(hinst, 0, ref hrs, deviceId, 0, 0, 1, 0, ref deviceParams);

        if (err == 0)
        {
          byte[] info = new byte[52];
          MemoryStream infoStream = new MemoryStream(info, 0, info.Length, true, true);
          // The first four bytes hold the buffer's total size, as in the version buffer above.
          infoStream.Write(BitConverter.GetBytes(info.Length), 0, 4);

          while (true)
          {
            err = Telephony.GetGeneralInfo(hrs, info);
            if (err != 0)
              return false;

            // Bytes 4–7 are read as the size needed. If it is larger, the buffer is grown to that
            // size and the query repeated. A failing call returns false, and finally still closes
            // the line.
            uint required = BitConverter.ToUInt32(info, 4);
            if (required <= info.Length)
              break;

            info = new byte[required];
            infoStream = new MemoryStream(info, 0, info.Length, true, true);
            infoStream.Write(BitConverter.GetBytes(info.Length), 0, 4);
          }

          uint nameSize = BitConverter.ToUInt32(info, 36);
          uint nameOffset = BitConverter.ToUInt32(info, 40);
          // Name and description are read as UTF-16 text at the size and offset pairs at bytes
          // 36/40 and 44/48, then cut to 15 characters.
          m_strDeviceName = System.Text.Encoding.Unicode.GetString(info, (int) nameOffset, (int) nameSize);

          if (m_strDeviceName.Length > 15)
            m_strDeviceName = m_strDeviceName.Substring(0, 15);

          uint descSize = BitConverter.ToUInt32(info, 44);
          uint descOffset = BitConverter.ToUInt32(info, 48);

          m_strDeviceDescription = System.Text.Encoding.Unicode.GetString(info, (int) descOffset, (int) descSize);

          if (m_strDeviceDescription.Length > 15)
            m_strDeviceDescription = m_strDeviceDescription.Substring(0, 15);
        }
        else
          return false;
      }
      finally
      {
        if (hrs != IntPtr.Zero) 
        {
          Telephony.CloseLine(hrs);
        }

        if (hinst != IntPtr.Zero) 
        {
          Telephony.ShutdownLine(hinst);
        }

      }
      return true;
    }
  }
}
