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
		public static string ProcessConfigXml(string configXml)
		{
			return ProcessConfigXml(configXml, UpdateFlags.Primary);
		}

		// Sends an XML document to the device management framework. 
		public static string ProcessConfigXml(string configXml, UpdateFlags flags)
		{
			IntPtr ppsz = IntPtr.Zero;
			string result;
			long error;
			try
			{
				error = DMProcessConfigXML(configXml, (uint)flags, out ppsz);
				result = Marshal.PtrToStringUni(ppsz);
			}
			finally
			{
				// The result buffer is freed even when the call or the string conversion throws,
				// and before the error check, so a failing call does not leak it.
				if (ppsz != IntPtr.Zero)
					LocalFree(ppsz);
			}
			// Any nonzero code throws, and the result text is discarded.
			if (error != 0)
			{
				throw new ArgumentException(string.Format("DMProcessConfigXML returned error code {0}", error), configXml);
			}
			return result;
		}

	}
}
