/*
 * Declares the coredll registry imports, together with the value types, access flags and
 * predefined root handles they take. Each call returns 0 on success and an error code otherwise,
 * and RegistryHelper tests for that 0. Keys obtained from CreateKey or OpenKey are released with
 * CloseKey.
 */
namespace Crypto
{
	using System;
	using System.Text;
	using System.Runtime.InteropServices;

	/// <summary>
	/// Class for the registery.
	/// </summary>
	public class Registry
	{
		/// <summary>
		/// Native type codes: String is a null-terminated string, Binary is raw bytes, and DWord is
		/// a 32-bit number.
		/// </summary>
		public enum RegValueType:uint
		{
			None = 0,
			String = 0x1,
			Binary = 0x3,
			DWord = 0x4,
		}

		/// <summary>
		/// Access bits that can be OR-ed together; None is zero.
		/// </summary>
		public enum RegAccess:uint
		{
			None = 0x00000000,
			QueryValue = 0x00000001,
			SetValue = 0x00000002,
			CreateSubKey = 0x00000004,
			EnumerateSubKeys = 0x00000008,
			Notify = 0x00000010,
			CreateLink = 0x00000020,
		}

		public const int MaxValueLength = 0;

		/// <summary>
		/// Predefined root handles are values with the high bit set; UserRootKey is the current
		/// user's root.
		/// </summary>
		public static UIntPtr ClassesRootKey = new UIntPtr((0x80000000));
		/// <summary>
		/// These are plain static fields, so they can be reassigned at run time.
		/// </summary>
		public static UIntPtr UserRootKey = new UIntPtr((0x80000001));
		public static UIntPtr LocalMachineKey = new UIntPtr((0x80000002));
		/// <summary>
		/// Evaluates to 0x80000000 + 4 = 0x80000004.
		/// </summary>
		public static UIntPtr OpenKeyHandle = new UIntPtr((0x80000000 + 4));

		// http://msdn.microsoft.com/library/en-us/wcedcpl/html/cerfregcreatekeyex.asp
		[DllImport("coredll.dll", EntryPoint = "RegCreateKeyEx", SetLastError=true)] public static extern int CreateKey(UIntPtr key, string subKey, uint reserved, StringBuilder className, uint options, RegAccess access, IntPtr securityAttributes, ref UIntPtr result, ref uint disposition);

		// http://msdn.microsoft.com/library/en-us/wcedcpl/html/cerfregopenkeyex.asp
		[DllImport("coredll.dll", EntryPoint = "RegOpenKeyEx", SetLastError=true)] public static extern int OpenKey(UIntPtr key, string subKey, uint options, RegAccess access, ref UIntPtr result);
		
		// http://msdn.microsoft.com/library/en-us/wcedcpl/html/cerfregqueryvalueex.asp
		[DllImport("coredll.dll", EntryPoint = "RegQueryValueEx", SetLastError=true)] public static extern int QueryValue(UIntPtr key, string valueName, IntPtr reserved, ref RegValueType type, byte[] data, ref uint dataSize);
		
		// http://msdn.microsoft.com/library/en-us/wcedcpl/html/cerfregsetvalueex.asp
		[DllImport("coredll.dll", EntryPoint = "RegSetValueEx", SetLastError=true)] public static extern int SetValue(UIntPtr key, string valueName, uint reserved, RegValueType type, byte[] data, uint dataSize);
		
		// http://msdn.microsoft.com/library/en-us/wcedcpl/html/cerfregdeletekey.asp
		[DllImport("coredll.dll", EntryPoint = "RegDeleteKey", SetLastError=true)] public static extern int DeleteKey(UIntPtr key, string subKey);
		
		// http://msdn.microsoft.com/library/en-us/wcedcpl/html/cerfregdeletevalue.asp
		[DllImport("coredll.dll", EntryPoint = "RegDeleteValue", SetLastError=true)] public static extern int DeleteValue(UIntPtr key, string valueName);
		
		// http://msdn.microsoft.com/library/en-us/wcedcpl/html/cerfregflushkey.asp
		[DllImport("coredll.dll", EntryPoint = "RegFlushKey", SetLastError=true)] public static extern int FlushKey(UIntPtr key);
		
		// http://msdn.microsoft.com/library/en-us/wcedcpl/html/cerfregclosekey.asp
		[DllImport("coredll.dll", EntryPoint = "RegCloseKey", SetLastError=true)] public static extern int CloseKey(UIntPtr key);

		private Registry()
		{
		}
	}
}
