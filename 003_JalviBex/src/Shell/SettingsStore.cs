using System;
using System.Globalization;
using System.Collections;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;

namespace Shell
{
	/// <summary>
	/// Encrypted settings file.
	/// </summary>
	public class SettingsStore
	{
		/// <summary>
		/// Registry root.
		/// </summary>
		private const string RegistryRoot = @"Software\F-Secure\Anti-Virus";

		/// <summary>
		/// The registry key that the program and the updater share.
		/// </summary>
		internal static string RegistryPath { get { return RegistryRoot; } }

		/// <summary>
		/// Changed event handler.
		/// </summary>
		private EventHandler changedHandler;
	
		/// <summary>
		/// Settings file path.
		/// </summary>
		private string filePath;

		/// <summary>
		/// Key for encryption.
		/// </summary>
		private string cryptKey;

		/// <summary>
		/// Every value is kept as a string under a ConfigKeys name; typed properties parse on read
		/// and format on write. Capacity 16 matches the sixteen keys.
		/// </summary>
		private Hashtable values = new Hashtable(16);

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="path">settings file path.</param>
		public SettingsStore(string path)
		{
			filePath = path;
		}

	
		/// <summary>
		/// Constants for hashtable
		/// </summary>
		private class ConfigKeys
		{
			/// <summary>
			/// These names are the keys written to the file. Renaming one makes existing files lose
			/// that value, which then reads as the property's fallback.
			/// </summary>
			internal const string FileVersionKey="fileversion";
			internal const string SubscriptionKey="status.subscription";
			internal const string LastUpdateKey="status.lastupdate";
			internal const string KnownInfectionsKey="status.knowninfections";
			internal const string ServiceStateKey="update.servicestate";
			internal const string UpdateServerKey="update.server";
			internal const string UpdateContractKey="update.contract";
			internal const string CurrentKeyKey="update.currentkey";
			internal const string LastKeyKey="update.lastkey";
			internal const string SubscriptionNumberKey="update.subscriptionnumber";
			internal const string ServiceWarningKey="update.servicewarningnotification";
			internal const string ServiceCriticalWarningKey="update.servicecriticalwarningnotification";
			internal const string UpdateWarningKey="update.updatewarningnotification";
			internal const string UpdateCriticalWarningKey="update.updatecriticalwarningnotification";
			internal const string RealtimeScanKey="settings.realtimescan";
			internal const string AutomaticUpdateKey="settings.automaticupdate";
		}

		/// <summary>
		/// Adds a handler that is called when settings are loaded or saved.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public void AddChangedHandler(EventHandler value)
		{
			changedHandler+=value;
		}

		/// <summary>
		/// Removes a handler added with AddChangedHandler.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public void RemoveChangedHandler(EventHandler value)
		{	
			changedHandler-=value;
		}



		/// <summary>
		/// Read data from filesystem. If the file does not exist defaults are loaded.
		/// </summary>
		/// <returns>True if exiting file was read. False if default data was loaded</returns>
		public bool ValidateStore()
		{
			// A missing file, a missing registry id or a failed load all reset to defaults, which
			// also rewrite the file.
			bool reset = false;
			
			if(!File.Exists(filePath))
			{
				reset = true;
			}

			// Runs before any load or save, both of which use cryptKey.
			cryptKey = ReadKeyId(ref reset);

			if(reset)
			{
				LoadDefaults();
			}
			else
			{
				if(!Load())
				{			
					reset = true;
					LoadDefaults();
				}
			}

			RaiseChanged();

			// A defaults reset returns false even though it writes version 1.0.
			return !reset && FileVersion=="1.0";
		}

		/// <summary>
		/// Write data to filesystem.
		/// </summary>
		public void Flush()
		{
			Save();
			
			RaiseChanged();
		}

		/// <summary>
		/// File version (read , write)
		/// ini - fileversion
		/// </summary>
		public string FileVersion
		{
			get
			{
				return GetValue(ConfigKeys.FileVersionKey);
			}
			set
			{
				values[ConfigKeys.FileVersionKey]=value;
			}
		}

	
		/// <summary>
		/// Subscription end (read , write)
		/// ini - status.subscription
		/// </summary>
		public DateTime SubscriptionExpiry
		{
			get
			{
				try
				{	
					// Empty or unparsable text reads as DateTime(0), the value the setter stores
					// as empty.
					if(GetValue(ConfigKeys.SubscriptionKey)=="") return new DateTime(0);
					return DateTime.Parse(GetValue(ConfigKeys.SubscriptionKey), CultureInfo.InvariantCulture);
				}
				catch
				{
					return new DateTime(0);
				}
			}
			set
			{
				// Any other value is stored in invariant culture as the last second of its day,
				// e.g. 08:30 becomes 23:59:59 of the same date.
				if(value==new DateTime(0)) values[ConfigKeys.SubscriptionKey]="";
                else values[ConfigKeys.SubscriptionKey]=value.Date.AddDays(1).AddSeconds(-1).ToString(CultureInfo.InvariantCulture);
			}
		}

		
		/// <summary>
		/// Last update (read , write)
		/// ini - status.lastupdate
		/// </summary>
		public DateTime LastUpdate
		{
			get
			{
				try
				{
					if(GetValue(ConfigKeys.LastUpdateKey)=="") return new DateTime(0);
					return DateTime.Parse(GetValue(ConfigKeys.LastUpdateKey), CultureInfo.InvariantCulture).ToLocalTime();
				}
				catch
				{
					return new DateTime(0);
				}
			}
			set
			{
				// Stored in UTC and converted back to local time on read.
				if(value==new DateTime(0)) values[ConfigKeys.LastUpdateKey]="";
				else values[ConfigKeys.LastUpdateKey]=value.ToUniversalTime().ToString(CultureInfo.InvariantCulture);
			}
		}

	
	
		/// <summary>
		/// Known infections (read , write)
		/// ini - status.knowninfections
		/// </summary>
		public bool KnownInfections
		{
			get
			{
				try
				{
					// Parses the True or False the setter writes; anything else reads as false.
					return bool.Parse(GetValue(ConfigKeys.KnownInfectionsKey));
				}
				catch
				{
					return false;
				}
			}
			set
			{
                values[ConfigKeys.KnownInfectionsKey]=value.ToString();
			}
		}

		/// <summary>
		/// Service state (read , write)
		/// ini - update.servicestate
		/// </summary>
		public int ServiceState
		{
			get
			{
				try
				{
					return int.Parse(GetValue(ConfigKeys.ServiceStateKey));
				}
				catch
				{
					return 0;
				}
			}
			set
			{
                values[ConfigKeys.ServiceStateKey]=value.ToString();
			}
		}

		/// <summary>
		/// Update server url (read , write)
		/// ini - update.server
		/// </summary>
		public string UpdateServer
		{
			get
			{
				return GetValue(ConfigKeys.UpdateServerKey);
			}
			set
			{
				values[ConfigKeys.UpdateServerKey]=value;
			}
		}

		/// <summary>
		/// Update server contract number (read , write)
		/// ini - update.contract
		/// </summary>
		public string UpdateContract
		{
			get
			{
				return GetValue(ConfigKeys.UpdateContractKey);
			}
			set
			{
				values[ConfigKeys.UpdateContractKey]=value;
			}
		}

		/// <summary>
		/// Current Update key (read , write)
		/// ini - update.currentkey
		/// </summary>
		public string CurrentKey
		{
			get
			{
				return GetValue(ConfigKeys.CurrentKeyKey);
			}
			set
			{
				values[ConfigKeys.CurrentKeyKey]=value;
			}
		}

		/// <summary>
		/// Last update key (read , write)
		/// ini - update.lastkey
		/// </summary>
		public string LastKey
		{
			get
			{
				return GetValue(ConfigKeys.LastKeyKey);
			}
			set
			{
				values[ConfigKeys.LastKeyKey]=value;
			}
		}

		/// <summary>
		/// Subscription number (read , write)
		/// ini - update.subscriptionnumber
		/// </summary>
		public string SubscriptionNumber
		{
			get
			{
				return GetValue(ConfigKeys.SubscriptionNumberKey);
			}
			set
			{
				values[ConfigKeys.SubscriptionNumberKey]=value;
			}
		}

		/// <summary>
		/// Service warning notification (read , write)
		/// ini - update.servicewarningnotification
		/// </summary>
		public uint ServiceWarningNotification
		{
			get
			{
				try
				{
					// Unparsable text falls back to the same number LoadDefaults writes.
					return uint.Parse(GetValue(ConfigKeys.ServiceWarningKey));
				}
				catch
				{
					return 10;
				}
			}
			set
			{
                values[ConfigKeys.ServiceWarningKey]=value.ToString();
			}
		}

		/// <summary>
		/// Service critical warning notification (read , write)
		/// ini - update.servicecriticalwarningnotification
		/// </summary>
		public uint ServiceCriticalWarningNotification
		{
			get
			{
				try
				{
					return uint.Parse(GetValue(ConfigKeys.ServiceCriticalWarningKey));
				}
				catch
				{
					return 5;
				}
			}
			set
			{
                values[ConfigKeys.ServiceCriticalWarningKey]=value.ToString();
			}
		}
	
		/// <summary>
		/// Update warning notification (read , write)
		/// ini - update.updatewarningnotification
		/// </summary>
		public uint UpdateWarningNotification
		{
			get
			{
				try
				{
					return uint.Parse(GetValue(ConfigKeys.UpdateWarningKey));
				}
				catch
				{
					return 3;
				}
			}
			set
			{
                values[ConfigKeys.UpdateWarningKey]=value.ToString();
			}
		}

		/// <summary>
		/// Update critical warning notification (read , write)
		/// ini - update.updatecriticalwarningnotification
		/// </summary>
		public uint UpdateCriticalWarningNotification
		{
			get
			{
				try
				{
					return uint.Parse(GetValue(ConfigKeys.UpdateCriticalWarningKey));
				}
				catch
				{
					return 7;
				}
			}
			set
			{
                values[ConfigKeys.UpdateCriticalWarningKey]=value.ToString();
			}
		}
	
		/// <summary>
		/// Realtime scanning (read , write)
		/// ini - settings.realtimescan
		/// </summary>
		public bool RealtimeScan
		{
			get
			{
				// Only exactly 1 reads as true, so a missing key reads false although defaults
				// write true.
				if(GetValue(ConfigKeys.RealtimeScanKey)!="1")
				{
					return false;
				}
				else 
				{
					return true;
				}
			}
			set
			{
                values[ConfigKeys.RealtimeScanKey]=value?"1":"0";
			}
		}
		
		/// <summary>
		/// Virus auto updates (read , write)
		/// ini - settings.automaticupdate
		/// </summary>
		public bool AutomaticUpdate
		{
			get
			{
				if(GetValue(ConfigKeys.AutomaticUpdateKey)!="1")
				{
					return false;
				}
				else 
				{
					return true;
				}
			}
			set
			{
                values[ConfigKeys.AutomaticUpdateKey]=value?"1":"0";
			}
		}


		/// <summary>
		/// Reads plain key
		/// </summary>
		private string ReadKeyId(ref bool reset)
		{
			// Returns the registry id, creating a new one when reset is already set or no id is
			// stored, and sets reset in the latter case, as a file encrypted under another id
			// cannot be read with a new one. Any registry failure returns FALLBACK_KEY_ID instead.
			string i = "";

			try
			{
				if(!reset)
				{
					if(!Controls.RegistryHelper.ReadString(Controls.RegistryHelper.HkeyLocalMachine,"Software\\F-Secure\\Anti-Virus","id",ref i))
					{
						reset = true;
					}
				}
				
				if(reset)
				{
					if(!Controls.RegistryHelper.CreateKey(Controls.RegistryHelper.HkeyLocalMachine,"Software\\F-Secure\\Anti-Virus"))
					{
						//failed to open registry for write		
						return "FALLBACK_KEY_ID";
					}				
					
					i = NewKeyId();

					if(!Controls.RegistryHelper.WriteString(Controls.RegistryHelper.HkeyLocalMachine,"Software\\F-Secure\\Anti-Virus","id",i))
					{
						//failed to write
						return "FALLBACK_KEY_ID";
					}

					// The id is flushed so it persists before a file is encrypted under it.
					Controls.RegistryHelper.FlushKey(Controls.RegistryHelper.HkeyLocalMachine);
				}
								
				return i;
			}
			catch(Exception)
			{
				return "FALLBACK_KEY_ID";
			}
		}

		/// <summary>
		/// Creates a new random key id of twelve digits.
		/// </summary>
		private static string NewKeyId()
		{
			// Each random byte modulo 10 gives one digit, e.g. byte 203 gives 3.
			byte[] bytes = new byte[12];
			new System.Security.Cryptography.RNGCryptoServiceProvider().GetBytes(bytes);
			StringBuilder id = new StringBuilder(12);
			foreach(byte value in bytes)
				id.Append((char)('0' + value % 10));
			return id.ToString();
		}

		/// <summary>
		/// Calls the changed handlers
		/// </summary>
		private void RaiseChanged()
		{
			if(changedHandler!=null)
				changedHandler(this,EventArgs.Empty);
		}

	

		/// <summary>
		/// Sets default data
		/// </summary>
		private void LoadDefaults()
		{
			// Saves at once, so a reset overwrites an unreadable file with these defaults under
			// the current key.
			FileVersion = "1.0";
			SubscriptionExpiry = new DateTime(0);
			LastUpdate = new DateTime(0);
			KnownInfections = false;
			ServiceState = 0;
			UpdateServer = "";
			UpdateContract = "";
			CurrentKey = "";
			LastKey = "";
			SubscriptionNumber = "";
			ServiceWarningNotification = 10;
			ServiceCriticalWarningNotification = 5;
			UpdateWarningNotification = 3;
			UpdateCriticalWarningNotification = 7;
			RealtimeScan = true;
			AutomaticUpdate = true;
			
			Save();
		}


		/// <summary>
		/// Gets value for specified name (Empty string if not found).
		/// </summary>
		private string GetValue(string name)
		{
			if(values.ContainsKey(name))
				return values[name].ToString();
			else return "";
		}
	
		/// <summary>
		/// Decrypts the file and loads data from tagged filestream.
		/// </summary>
		private bool Load()
		{
			// File layout: two tag bytes, then ciphertext whose plaintext is a UTF-8 BOM followed
			// by name=value lines.
			Stream s=null;
			try
			{
				// On a false return the caller reloads defaults over whatever was read.
				values.Clear();

				s= new FileStream(filePath,FileMode.Open,FileAccess.Read,FileShare.Read);
				
				//read buid number
				s.ReadByte();
				s.ReadByte();

				//decrypt from buid number
				MemoryStream dec = new MemoryStream();
				
				Hosting.LegacyFileCipher.DecryptStream(s,dec,cryptKey);

				// Fewer than 3 bytes cannot hold the BOM, so the file counts as unreadable.
				if(dec.Length<3)
				{
					dec.Close();
					return false;
				}

				// The first 3 bytes are the UTF-8 byte order mark that Save's writer puts first.
				string res = Encoding.UTF8.GetString(dec.GetBuffer(),3,(int)dec.Length-3);

				dec.Close();

				StringReader sr = new StringReader(res);

				string tmp;

				while((tmp=sr.ReadLine())!=null)
				{
					int loc = tmp.IndexOf('=');

					// Lines without '=' or with an empty name are skipped. The split is at the
					// first '=', so a=b=c stores b=c under a, and a repeated name keeps its last
					// value.
					if(loc>=1)
					{
						string name = tmp.Substring(0,loc);
						if(loc+1 < tmp.Length)
							values[name]=tmp.Substring(loc+1);
						else
							values[name]="";
					}
				}
				sr.Close();
			}
			catch(Exception)
			{
				return false;
			}
			finally
			{
				if(s!=null)
					s.Close();
			}
			return true;
		}

		/// <summary>
		/// Saves to the file encrypted with tagged build number.
		/// </summary>
		private bool Save()
		{
			//the file where to save to
			FileStream fs=null;
			try
			{
				// FileMode.Create truncates the existing file as soon as it opens.
				fs = new FileStream(filePath,FileMode.Create,FileAccess.Write,FileShare.None);

				//save all items to a memorystream
				MemoryStream orig=new MemoryStream();
				
				// The UTF-8 writer puts the 3-byte BOM first, which Load skips.
				StreamWriter sw = new StreamWriter(orig,Encoding.UTF8);

				foreach(string key in values.Keys)
				{
					sw.WriteLine(key + '=' + values[key]);
				}

				// Flush pushes buffered lines into orig before it is encrypted.
				sw.Flush();

				//write tag
				fs.WriteByte(0x01);
				// The tag is 0x01 then 0x00; Load skips exactly these two bytes.
				fs.WriteByte(0x00);
				
				//crypt and save
				Cipher.FileCipher.EncryptStream(orig,fs,cryptKey);

				sw.Close();
			}			
			catch(Exception)
			{
				return false;
			}
			finally
			{
				if(fs!=null)
					fs.Close();
			}
			return true;
		}
	}

}
