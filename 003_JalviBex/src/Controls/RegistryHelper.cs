/*
 * Wraps the Crypto.Registry imports in calls that take a root handle and a subkey path. Most of
 * them open a key, do one operation, and close the key in a finally block. A method returns true
 * only when its deciding native call returned 0. Strings are stored as UTF-16 bytes and DWORDs as
 * the four BitConverter bytes. ReadString queries twice: first with no buffer to learn the size,
 * then to fetch the data.
 */
namespace Controls
{
	using System;
	using System.Text;
	using System.Runtime.InteropServices;

	/// <summary>
	/// Class for the registery.
	/// </summary>
	public class RegistryHelper
	{
		/// <summary>
		/// Creates subKey under root, or opens it if it exists, with access None. The resulting key
		/// is closed even if the call throws.
		/// </summary>
		public static bool CreateKey(UIntPtr root,string subKey)
		{
			UIntPtr key = UIntPtr.Zero;
			uint disposition = 0;
			try 
			{
				// disposition is discarded, so a caller cannot tell a new key from an existing
				// one.
				return Crypto.Registry.CreateKey(root,subKey,0,null,0,Crypto.Registry.RegAccess.None,IntPtr.Zero,ref key,ref disposition)==0;
			} 
			finally 
			{
				// key stays UIntPtr.Zero when the native call opened nothing, which is how finally
				// knows there is nothing to close.
				if(key!=UIntPtr.Zero) 
				{
					Crypto.Registry.CloseKey(key);
				}
			}
		}

		/// <summary>
		/// Deletes subKey directly under root. No key is opened, so nothing needs closing.
		/// </summary>
		public static bool DeleteKey(UIntPtr root,string subKey) {return Crypto.Registry.DeleteKey(root,subKey)==0;}

		/// <summary>
		/// Writes into an existing subKey; if OpenKey fails, false is returned and no key is
		/// created.
		/// </summary>
		public static bool WriteString(UIntPtr root,string subKey,string name,string value)
		{
			UIntPtr key = UIntPtr.Zero;
			try 
			{
				int result = Crypto.Registry.OpenKey(root,subKey,0,Crypto.Registry.RegAccess.None,ref key);
				if(result!=0) return false;
				// Encoding.Unicode gives two bytes per character and adds no terminator, e.g. "ab"
				// becomes 4 bytes.
				byte[] data = System.Text.Encoding.Unicode.GetBytes(value);
				return Crypto.Registry.SetValue(key,name,0,Crypto.Registry.RegValueType.String,data,(uint)data.Length)==0;
			} 
			finally 
			{
				if(key!=UIntPtr.Zero) 
				{
					Crypto.Registry.CloseKey(key);
				}
			}
		}

		/// <summary>
		/// Stores the value as a DWORD in the subKey, which must already exist.
		/// </summary>
		public static bool WriteDword(UIntPtr root,string subKey,string name,uint value)
		{
			UIntPtr key = UIntPtr.Zero;
			try 
			{
				int result = Crypto.Registry.OpenKey(root,subKey,0,Crypto.Registry.RegAccess.None,ref key);
				if(result!=0) return false;
				// BitConverter uses the machine's byte order, e.g. 1 becomes 01 00 00 00 on a
				// little-endian device.
				byte[] data = System.BitConverter.GetBytes(value);
				return Crypto.Registry.SetValue(key,name,0,Crypto.Registry.RegValueType.DWord,data,(uint)data.Length)==0;
			} 
			finally 
			{
				if(key!=UIntPtr.Zero) 
				{
					Crypto.Registry.CloseKey(key);
				}
			}
		}

		/// <summary>
		/// value must not be null, because its Length is read to size the write.
		/// </summary>
		public static bool WriteBinary(UIntPtr root,string subKey,string name,byte[] value)
		{
			UIntPtr key = UIntPtr.Zero;
			try 
			{
				int result = Crypto.Registry.OpenKey(root,subKey,0,Crypto.Registry.RegAccess.None,ref key);
				if(result!=0) return false;
				return Crypto.Registry.SetValue(key,name,0,Crypto.Registry.RegValueType.Binary,value,(uint)value.Length)==0;
			} 
			finally 
			{
				if(key!=UIntPtr.Zero) 
				{
					Crypto.Registry.CloseKey(key);
				}
			}
		}

		/// <summary>
		/// On any failure false is returned and value keeps what the caller passed in.
		/// </summary>
		public static bool ReadString(UIntPtr root,string subKey,string name,ref string value)
		{
			UIntPtr key = UIntPtr.Zero;
			try 
			{
				int result = Crypto.Registry.OpenKey(root,subKey,0,Crypto.Registry.RegAccess.None,ref key);
				if(result!=0) return false;
				byte[] data = null;
				uint size = 0;
				Crypto.Registry.RegValueType type = Crypto.Registry.RegValueType.None;
				// With a null buffer, this call only reports the needed byte count into size.
				result = Crypto.Registry.QueryValue(key,name,IntPtr.Zero,ref type,null,ref size);
				if(result!=0) return false;
				// type is passed by ref and was overwritten by the first query, so it is reset
				// before the second.
				type = Crypto.Registry.RegValueType.None;
				data = new byte[size];
				result = Crypto.Registry.QueryValue(key,name,IntPtr.Zero,ref type,data,ref size);
				if(result!=0) return false;
				// A stored terminating null is not part of the string.
				value = System.Text.Encoding.Unicode.GetString(data,0,data.Length).TrimEnd('\0');
				return true;
			} 
			finally 
			{
				if(key!=UIntPtr.Zero) 
				{
					Crypto.Registry.CloseKey(key);
				}
			}
		}

		/// <summary>
		/// Reads a DWORD into value. On failure value keeps its old contents.
		/// </summary>
		public static bool ReadDword(UIntPtr root,string subKey,string name,ref uint value)
		{
			UIntPtr key = UIntPtr.Zero;
			try 
			{
				int result = Crypto.Registry.OpenKey(root,subKey,0,Crypto.Registry.RegAccess.None,ref key);
				if(result!=0) return false;
				byte[] data = null;
				uint size = 0;
				Crypto.Registry.RegValueType type = Crypto.Registry.RegValueType.None;
				result = Crypto.Registry.QueryValue(key,name,IntPtr.Zero,ref type,null,ref size);
				// The size from the first query is replaced by a fixed 4-byte buffer, so only the
				// second query's result decides success.
				data = new byte[Marshal.SizeOf(typeof(uint))];
				size = (uint)data.Length;
				type = Crypto.Registry.RegValueType.None;
				result = Crypto.Registry.QueryValue(key,name,IntPtr.Zero,ref type,data,ref size);
				if(result!=0) return false;
				// The four bytes are decoded in machine byte order, which mirrors WriteDword.
				value = System.BitConverter.ToUInt32(data,0);
				return true;
			} 
			finally 
			{
				if(key!=UIntPtr.Zero) 
				{
					Crypto.Registry.CloseKey(key);
				}
			}
		}

		/// <summary>
		/// Removes the value name from an existing subKey and reports whether the native delete
		/// returned 0.
		/// </summary>
		public static bool DeleteValue(UIntPtr root,string subKey,string name)
		{
			UIntPtr key = UIntPtr.Zero;
			try 
			{
				int result = Crypto.Registry.OpenKey(root,subKey,0,Crypto.Registry.RegAccess.None,ref key);
				if(result!=0) return false;
				return Crypto.Registry.DeleteValue(key,name)==0;
			} 
			finally 
			{
				if(key!=UIntPtr.Zero) 
				{
					Crypto.Registry.CloseKey(key);
				}
			}
		}

		/// <summary>
		/// Returns the native code unchanged, where 0 means success as in the other methods.
		/// </summary>
		public static int FlushKey(UIntPtr key) {return Crypto.Registry.FlushKey(key);}

		/// <summary>
		/// The predefined roots HKEY_CLASSES_ROOT, HKEY_CURRENT_USER and HKEY_LOCAL_MACHINE.
		/// </summary>
		public static UIntPtr HkeyClassesRoot = Crypto.Registry.ClassesRootKey;
		/// <summary>
		/// These copy Crypto.Registry's handles when this class's static fields are initialized.
		/// </summary>
		public static UIntPtr HkeyCurrentUser = Crypto.Registry.UserRootKey;
		public static UIntPtr HkeyLocalMachine = Crypto.Registry.LocalMachineKey;
	}
}
