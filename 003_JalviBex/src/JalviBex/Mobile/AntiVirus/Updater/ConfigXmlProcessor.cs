using System;
using System.Runtime.InteropServices;

namespace JalviBex.Mobile.AntiVirus.Updater
{
	/// <summary>
	/// Passes provisioning documents to the device management framework.
	/// </summary>
	public class ConfigXmlProcessor
	{
		[DllImport("aygshell.dll", EntryPoint="DMProcessConfigXML", SetLastError=true,CharSet=CharSet.Unicode)]
		private static extern uint DMProcessConfigXML( string pwszConfigXML, uint dwFlags, out IntPtr pwszResultXML);

		[DllImport("coredll.dll", EntryPoint="LocalFree", SetLastError=true,CharSet=CharSet.Unicode)]
		private static extern IntPtr LocalFree(IntPtr hMem);

		// Sends an XML document to the device management framework. 
		public static string ProcessConfigXml(string s)
		{
			return ProcessConfigXml(s, UpdateFlags.Primary);
		}

		// Sends an XML document to the device management framework. 
		public static string ProcessConfigXml(string s, UpdateFlags d)
		{
			IntPtr ppsz = IntPtr.Zero;
			string result;
			long flag;
			try
			{
				flag = DMProcessConfigXML(s, (uint)d, out ppsz);
				result = Marshal.PtrToStringUni(ppsz);
			}
			finally
			{
				if (ppsz != IntPtr.Zero)
					LocalFree(ppsz);
			}
			if (flag != 0)
			{
				throw new ArgumentException(string.Format("DMProcessConfigXML returned error code {0}", flag), s);
			}
			return result;
		}

	}
}
