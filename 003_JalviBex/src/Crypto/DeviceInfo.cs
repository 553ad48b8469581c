namespace Crypto
{
	using System;
	using System.Globalization;
	using System.Runtime.InteropServices;
	using System.Text;
	using Drawing;
	using Interop;

	/// <summary>
	/// Identity of the device sent with the update requests: the phone line's general information
	/// (TAPI), the OS version and the HAL device id.
	/// </summary>
	public class DeviceInfo
	{
		private string imei = "";
		private string imsi = "";
		private string vendor = "";
		private string firmware = "";
		private string osVersion = "";
		private string deviceId = "";

		/// <summary>
		/// Reads the values; false when the phone line cannot be queried.
		/// </summary>
		public bool Load()
		{
			IntPtr lineApp = IntPtr.Zero;
			IntPtr line = IntPtr.Zero;
			try
			{
				Telephony.LineInitializeParams init = new Telephony.LineInitializeParams();
				init.TotalSize = (uint)Marshal.SizeOf(init);
				init.Options = Telephony.InitializeUseEvent;
				uint devices = 0;
				uint version = Telephony.TapiCurrentVersion;
				if (Telephony.InitializeLine(ref lineApp, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, ref devices, ref version, ref init) != 0)
					return false;

				Telephony.LineVersionInfo extension = new Telephony.LineVersionInfo();
				uint apiVersion = 0;
				if (Telephony.NegotiateApiVersion(lineApp, 0, Telephony.TapiCurrentVersion, Telephony.TapiCurrentVersion, ref apiVersion, ref extension) != 0)
					return false;

				Telephony.LineOpenParams open = new Telephony.LineOpenParams();
				open.TotalSize = (uint)Marshal.SizeOf(open);
				if (Telephony.OpenLine(lineApp, 0, ref line, apiVersion, 0, 0, Telephony.CallPrivilegeNone, Telephony.MediaModeDataModem, ref open) != 0)
					return false;

				// LINEGENERALINFO: total, needed and used size, then size/offset pairs of the
				// manufacturer, model, revision, serial number (IMEI) and subscriber number (IMSI).
				byte[] info = new byte[512];
				while (true)
				{
					BitConverter.GetBytes(info.Length).CopyTo(info, 0);
					if (Telephony.GetGeneralInfo(line, info) != 0)
						return false;
					uint needed = BitConverter.ToUInt32(info, 4);
					if (needed <= info.Length)
						break;
					info = new byte[needed];
				}
				vendor = InfoString(info, 12);
				firmware = InfoString(info, 28);
				imei = InfoString(info, 36);
				imsi = InfoString(info, 44);
			}
			finally
			{
				if (line != IntPtr.Zero)
					Telephony.CloseLine(line);
				if (lineApp != IntPtr.Zero)
					Telephony.ShutdownLine(lineApp);
			}

			// OSVERSIONINFO: size, major, minor, build, platform, then the service pack text.
			byte[] versionInfo = new byte[276];
			BitConverter.GetBytes(versionInfo.Length).CopyTo(versionInfo, 0);
			if (Kernel.GetVersionEx(versionInfo))
				osVersion = BitConverter.ToUInt32(versionInfo, 4) + "." + BitConverter.ToUInt32(versionInfo, 8) + "." + BitConverter.ToUInt32(versionInfo, 12);

			// DEVICE_ID from IOCTL_HAL_GET_DEVICEID (function 21): size, then offset/length of the
			// preset id and of the platform id; both are sent as hex.
			IntPtr buffer = Marshal.AllocHGlobal(256);
			try
			{
				Marshal.WriteInt32(buffer, 0, 256);
				if (KernelIo.KernelIoControl((KernelIo.IoctlBase << 16) | (21 << 2), IntPtr.Zero, 0, buffer, 256, IntPtr.Zero))
				{
					byte[] id = new byte[256];
					Marshal.Copy(buffer, id, 0, id.Length);
					StringBuilder hex = new StringBuilder();
					for (int field = 4; field <= 12; field += 8)
					{
						int offset = BitConverter.ToInt32(id, field);
						int length = BitConverter.ToInt32(id, field + 4);
						for (int i = 0; i < length && offset + i < id.Length; i++)
							hex.Append(id[offset + i].ToString("X2"));
					}
					deviceId = hex.ToString();
				}
			}
			finally
			{
				Marshal.FreeHGlobal(buffer);
			}
			return true;
		}

		private static string InfoString(byte[] info, int field)
		{
			int size = BitConverter.ToInt32(info, field);
			int offset = BitConverter.ToInt32(info, field + 4);
			if (size <= 0 || offset + size > info.Length)
				return "";
			return Encoding.Unicode.GetString(info, offset, size).TrimEnd('\0');
		}

		public string Imei() { return imei; }

		public string Imsi() { return imsi; }

		public string DeviceId() { return deviceId; }

		public string OsVersion() { return osVersion; }

		public string Firmware() { return firmware; }

		public string Vendor() { return vendor; }

		/// <summary>
		/// Two-letter language of the user interface; also the name of the language folder.
		/// </summary>
		public string Language() { return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName; }
	}
}
