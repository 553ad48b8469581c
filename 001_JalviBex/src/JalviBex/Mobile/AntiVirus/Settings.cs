/*
 * Keeps the application's preferences as string key/value pairs in a Hashtable and persists them
 * to an encrypted file. TryLoad derives the cipher key from a registry id, creating one on first
 * start. It then decrypts and parses the file, or writes defaults when the file, the id or a
 * readable content is missing, and finally notifies listeners. Typed getters parse the stored
 * strings and fall back to fixed values on bad or missing entries. Setters change memory only, so
 * Save (write and notify) or SaveFullScanRequired (write only) must follow. The file holds two
 * plain header bytes followed by the encrypted UTF-8 text of key=value lines.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.CompilerServices;
using Common;
using Cipher;
using Hosting;
using Controls;

namespace JalviBex.Mobile.AntiVirus
{

    /// <summary>
    /// Interface to user preferences.
    /// </summary>
    public class Settings
    {

        /// <summary>
        /// These names are used both as Hashtable keys and as the text before '=' in the file, so
        /// renaming one loses its stored value on the next load.
        /// </summary>
        private class SettingKeys
        {
            internal const String FileVersion = "fileversion";
            internal const String SubscriptionStatus = "status.subscription";
            internal const String LastUpdateStatus = "status.lastupdate";
            internal const String KnownInfectionsStatus = "status.knowninfections";
            internal const String ServiceState = "update.servicestate";
            internal const String UpdateServer = "update.server";
            internal const String UpdateContract = "update.contract";
            internal const String CurrentKey = "update.currentkey";
            internal const String LastKey = "update.lastkey";
            internal const String SubscriptionNumber = "update.subscriptionnumber";
            internal const String ServiceWarning = "update.servicewarningnotification";
            internal const String ServiceCriticalWarning = "update.servicecriticalwarningnotification";
            internal const String UpdateWarning = "update.updatewarningnotification";
            internal const String UpdateCriticalWarning = "update.updatecriticalwarningnotification";
            internal const String RealTimeScan = "settings.realtimescan";
            internal const String AutomaticUpdate = "settings.automaticupdate";
            internal const String FullScanRequired = "status.fullscanrequired";
        }

        /// <summary>
        /// This application key also holds the id value that InitializeKey turns into the file's
        /// cipher key.
        /// </summary>
        private const String RegistryKeyPath = "Software\\F-Secure\\Anti-Virus";
        /// <summary>
        /// Invoked by Publish, which only TryLoad and Save call.
        /// </summary>
        private System.EventHandler m_SettingsChanged;
        private String m_SettingsPath;
        /// <summary>
        /// Only TryLoad sets this key, so TryLoad must run before Save or SaveFullScanRequired
        /// writes the file.
        /// </summary>
        private String m_Key;
        /// <summary>
        /// Every value is kept as a string. A key absent from the table reads as an empty string
        /// through Getdata.
        /// </summary>
        private Hashtable m_Settings=new Hashtable(16);

        public Settings(String settingsPath)
        {
            m_SettingsPath = settingsPath;
        }

        /// <summary>
        /// Adds a handler that is called when the settings are modified
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddChanged(System.EventHandler value)
        {
            m_SettingsChanged += value;
        }

        /// <summary>
        /// Removes a handler added with AddChanged
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RemoveChanged(System.EventHandler value)
        {
            m_SettingsChanged -= value;
        }

        /// <summary>
        /// Reads the settings objects from the settings file.
        /// </summary>
        /// <returns>True if the settings loaded or false if default values inserted.</returns>
        public bool TryLoad()
        {
            bool isFirstStartup = false;
            if (!System.IO.File.Exists(m_SettingsPath))
            {
                isFirstStartup = true;
            }
            // InitializeKey also turns a normal start into a first start when the registry id
            // cannot be read, and a missing settings file always gets a newly made id. Either way
            // the file is then overwritten with defaults.
            m_Key = InitializeKey(ref isFirstStartup);
            if (isFirstStartup)
            {
                // No preferences file in "filestore", use "default" values
                this.InitialSetting();
            }
            else
            {
                // A file that fails to open, decrypt or parse is replaced with defaults, as on a
                // first start.
                if (!this.Unpack())
                {
                    isFirstStartup = true;
                    this.InitialSetting();
                }
            }
            // Listeners are notified on every load, whether the values came from the file or from
            // defaults.
            this.Publish();
            // Returns true only when an existing file was read and its fileversion is exactly
            // "1.0". A loaded file lacking that key reads as "" and returns false, though its
            // values are kept.
            return (!isFirstStartup && GetFileVersion() == "1.0");
        }
        /// <summary>
        /// Writes the settings objects to the settings file.
        /// </summary>
        public void Save()
        {
            // Pack's boolean result is not checked, so listeners are notified even when writing
            // fails.
            this.Pack();
            this.Publish();
        }


        /// <summary>
        /// Version of the settings file.
        /// </summary>
        public String GetFileVersion()
        {
            return this.Getdata(SettingKeys.FileVersion);
        }

        public void SetFileVersion(String value)
        {
            m_Settings[SettingKeys.FileVersion] = value;
        }


        /// <summary>
        /// Date of the latest subscription expiration.
        /// </summary>
        public System.DateTime GetSubscriptionExpiry()
        {
            try
            {
                // An empty value and unparsable text both read as DateTime(0), the same value the
                // setter stores as an empty string.
                if (this.Getdata(SettingKeys.SubscriptionStatus) == "")
                {
                    return new System.DateTime(0);
                }
                return System.DateTime.Parse(this.Getdata(SettingKeys.SubscriptionStatus), System.Globalization.CultureInfo.InvariantCulture);
            }
            catch
            {
                return new System.DateTime(0);
            }
        }

        public void SetSubscriptionExpiry(System.DateTime value)
        {
            if (value == new System.DateTime(0))
            {
                m_Settings[SettingKeys.SubscriptionStatus] = "";
                return;
            }
            // Stores the last second of the given day, so any time such as 10:30 becomes 23:59:59
            // of that same day. It is written in invariant culture so the Parse above reads it
            // back regardless of the device's locale.
            System.DateTime theExpDate = value.Date.AddDays(1).AddSeconds(-1);
            m_Settings[SettingKeys.SubscriptionStatus] = theExpDate.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }


        public System.DateTime GetLastUpdate()
        {
            try
            {
                if (this.Getdata(SettingKeys.LastUpdateStatus) == "")
                {
                    return new System.DateTime(0);
                }
                // ToLocalTime undoes the UTC conversion made by SetLastUpdate.
                return System.DateTime.Parse(this.Getdata(SettingKeys.LastUpdateStatus), System.Globalization.CultureInfo.InvariantCulture).ToLocalTime();
            }
            catch
            {
                return new System.DateTime(0);
            }
        }

        public void SetLastUpdate(System.DateTime value)
        {
            if (value == new System.DateTime(0))
            {
                m_Settings[SettingKeys.LastUpdateStatus] = "";
                return;
            }
            // DateTime(0) is checked before the UTC conversion and means never; it is stored as an
            // empty string, and any other value is stored in UTC.
            m_Settings[SettingKeys.LastUpdateStatus] = value.ToUniversalTime().ToString(System.Globalization.CultureInfo.InvariantCulture);
        }


        public bool GetKnownInfections()
        {
            try
            {
                // bool.Parse accepts the "True" or "False" text written by the setter, ignoring
                // case. A missing entry or any other text reads as false.
                return bool.Parse(this.Getdata(SettingKeys.KnownInfectionsStatus));
            }
            catch
            {
                return false;
            }
        }

        public void SetKnownInfections(bool value)
        {
            m_Settings[SettingKeys.KnownInfectionsStatus] = value.ToString();
        }


        public int GetServiceState()
        {
            try
            {
                // Missing or non-numeric text reads as 0, the same value InitialSetting writes.
                return int.Parse(this.Getdata(SettingKeys.ServiceState));
            }
            catch
            {
                return 0;
            }
        }

        public void SetServiceState(int value)
        {
            m_Settings[SettingKeys.ServiceState] = value.ToString();
        }


        public String GetUpdateServer()
        {
            return this.Getdata(SettingKeys.UpdateServer);
        }

        public void SetUpdateServer(String value)
        {
            m_Settings[SettingKeys.UpdateServer] = value;
        }


        public String GetUpdateContract()
        {
            return this.Getdata(SettingKeys.UpdateContract);
        }

        public void SetUpdateContract(String value)
        {
            m_Settings[SettingKeys.UpdateContract] = value;
        }


        public String GetCurrentKey()
        {
            return this.Getdata(SettingKeys.CurrentKey);
        }

        public void SetCurrentKey(String value)
        {
            m_Settings[SettingKeys.CurrentKey] = value;
        }


        public String GetLastKey()
        {
            return this.Getdata(SettingKeys.LastKey);
        }

        public void SetLastKey(String value)
        {
            m_Settings[SettingKeys.LastKey] = value;
        }


        public String GetSubscriptionNumber()
        {
            return this.Getdata(SettingKeys.SubscriptionNumber);
        }

        public void SetSubscriptionNumber(String value)
        {
            m_Settings[SettingKeys.SubscriptionNumber] = value;
        }


        public uint GetServiceWarningNotification()
        {
            try
            {
                // The fallbacks 10, 5, 3 and 7 in these four getters equal the defaults
                // InitialSetting writes, so a missing or corrupt entry behaves like a fresh start.
                return uint.Parse(this.Getdata(SettingKeys.ServiceWarning));
            }
            catch
            {
                return 10;
            }
        }

        public void SetServiceWarningNotification(uint value)
        {
            m_Settings[SettingKeys.ServiceWarning] = value.ToString();
        }


        public uint GetServiceCriticalWarning()
        {
            try
            {
                return uint.Parse(this.Getdata(SettingKeys.ServiceCriticalWarning));
            }
            catch
            {
                return 5;
            }
        }

        public void SetServiceCriticalWarning(uint value)
        {
            m_Settings[SettingKeys.ServiceCriticalWarning] = value.ToString();
        }


        public uint GetUpdateWarning()
        {
            try
            {
                return uint.Parse(this.Getdata(SettingKeys.UpdateWarning));
            }
            catch
            {
                return 3;
            }
        }

        public void SetUpdateWarning(uint value)
        {
            m_Settings[SettingKeys.UpdateWarning] = value.ToString();
        }


        public uint GetUpdateCriticalWarning()
        {
            try
            {
                return uint.Parse(this.Getdata(SettingKeys.UpdateCriticalWarning));
            }
            catch
            {
                return 7;
            }
        }

        public void SetUpdateCriticalWarning(uint value)
        {
            m_Settings[SettingKeys.UpdateCriticalWarning] = value.ToString();
        }


        public bool GetRealTimeScanEnabled()
        {
            // Only the exact text "1" counts as enabled. A missing key reads as "" and is false,
            // so a loaded file lacking this key turns real-time scanning off.
            return (this.Getdata(SettingKeys.RealTimeScan) == "1");
        }

        public void SetRealTimeScanEnabled(bool value)
        {
            m_Settings[SettingKeys.RealTimeScan] = (value?"1":"0");
        }

        public bool GetAutomaticUpdate()
        {
            return (this.Getdata(SettingKeys.AutomaticUpdate) == "1");
        }

        public void SetAutomaticUpdate(bool value)
        {
            m_Settings[SettingKeys.AutomaticUpdate] = (value?"1":"0");
        }

        public bool IsFullScanRequired()
        {
            // InitialSetting does not write this key, so it reads as false until
            // SetFullScanRequired(true) is written to the file.
            return (this.Getdata(SettingKeys.FullScanRequired) == "1");
        }

        public void SetFullScanRequired(bool value)
        {
            m_Settings[SettingKeys.FullScanRequired] = (value?"1":"0");
        }

        /// <summary>
        /// Writes the settings file without telling the listeners.
        /// </summary>
        public void SaveFullScanRequired()
        {
            this.Pack();
        }

        // Internal

        /// <summary>
        /// Bootstraps the settings with proper defaults..
        /// </summary>
        private void InitialSetting()
        {
            //writing directly into settings here...
            this.SetFileVersion("1.0");
            this.SetSubscriptionExpiry(new System.DateTime(0));
            this.SetLastUpdate(new System.DateTime(0));
            this.SetKnownInfections(false);
            this.SetServiceState(0);
            this.SetUpdateServer("");
            this.SetUpdateContract("");
            this.SetCurrentKey("");
            this.SetLastKey("");
            this.SetSubscriptionNumber("");
            this.SetServiceWarningNotification(10);
            this.SetServiceCriticalWarning(5);
            this.SetUpdateWarning(3);
            this.SetUpdateCriticalWarning(7);
            this.SetRealTimeScanEnabled(true);
            this.SetAutomaticUpdate(true);
            // Pack writes the defaults to disk immediately, so a first start leaves a file even if
            // Save is never called.
            this.Pack();
        }

        private String InitializeKey(ref bool isFirstStartup)
        {
            /* Software\F-Secure\Anti-Virus\id
             * If the id key already exists, we don't touch it.
             * If there is none, we create a new one based on present time.
             */
            String id = "";
            try
            {
                // Existing key check
                if (!isFirstStartup && !RegistryHelper.ReadString(RegistryHelper.HkeyLocalMachine, Settings.RegistryKeyPath, "id", ref id))
                {
                    isFirstStartup = true;
                }
                if (isFirstStartup)
                {
                    if (!RegistryHelper.CreateKey(RegistryHelper.HkeyLocalMachine, Settings.RegistryKeyPath))
                    {
                        // When the registry key cannot be created or written, a fixed fallback
                        // string becomes the cipher key, and no id is stored. Any exception below
                        // takes the same path.
                        return "SETTINGS_KEY_PLACEHOLDER";
                    }
                    // Builds a 12-digit id from the current time in the order minutes, month,
                    // seconds, day, 12-hour hour, year. For example, 14:05:09 on day 3 of month 7
                    // gives 0507090302 followed by the two-digit year.
                    id = System.DateTime.Now.ToString("mmMMssddhhyy");
                    if (!RegistryHelper.WriteString(RegistryHelper.HkeyLocalMachine, Settings.RegistryKeyPath, "id", id))
                    {
                        return "SETTINGS_KEY_PLACEHOLDER";
                    }
                    // Flushes so the new id is stored before the settings file encrypted with it
                    // is written.
                    RegistryHelper.FlushKey(RegistryHelper.HkeyLocalMachine);
                }
                return id;
            }
            catch (Exception)
            {
                return "SETTINGS_KEY_PLACEHOLDER";
            }
        }

        private void Publish()
        {
            if (m_SettingsChanged!= null)
            {
                m_SettingsChanged(this, System.EventArgs.Empty);
            }
        }


        private String Getdata(String keyname)
        {
            // Every getter reads through here, so a missing key yields an empty string rather than
            // null.
            if (m_Settings.ContainsKey(keyname))
            {
                return m_Settings[keyname].ToString();
            }
            return "";
        }


        /// <summary>
        /// Get values from "filestore" where packed as key=value pairs (one per line) 
        /// </summary>
        private bool Unpack()
        {
            Stream readStream=null;
            try
            {
                // The table is cleared before the file is opened, so after any failure it is empty
                // until TryLoad's InitialSetting refills it.
                m_Settings.Clear();
                readStream = new System.IO.FileStream(m_SettingsPath, 
                                                System.IO.FileMode.Open, 
                                                System.IO.FileAccess.Read,
                                                System.IO.FileShare.Read);
                readStream.ReadByte(); // read away 2 bytes...
                readStream.ReadByte(); //digital version number. Not relevant for this storage format

                Stream decryptionContainer=new MemoryStream();
                LegacyFileCipher.DecryptStream(readStream, decryptionContainer, m_Key);

                // Fewer than 3 decrypted bytes cannot even hold the byte order mark, so the file
                // counts as unreadable.
                if(decryptionContainer.Length<3)
                {
                    decryptionContainer.Close();
                    return false;
                }
                const int ACCESS_CONST=3;
                // The first 3 decrypted bytes, the UTF-8 byte order mark that Pack's writer puts
                // first, are skipped, and only Length bytes of GetBuffer are used, because the
                // buffer can be larger than the data.
                String data=System.Text.Encoding.UTF8.GetString(((MemoryStream)decryptionContainer).GetBuffer(), ACCESS_CONST, (int)decryptionContainer.Length-ACCESS_CONST);
                
                decryptionContainer.Close();
                StringReader reader=new StringReader(data);
                String str, key;
                int eqIndex;
                while((str=reader.ReadLine())!=null)
                {
                    eqIndex=str.IndexOf('=');
                    // A line needs a key of at least one character before its first '='. Lines
                    // without '=' or starting with it are skipped. Only the first '=' splits, so
                    // "a=b=c" stores key "a" with value "b=c", and "a=" stores an empty value.
                    if(eqIndex>=1)
                    {
                        key=str.Substring(0,eqIndex);
                        if(eqIndex+1<str.Length)
                        {
                            m_Settings[key]=str.Substring(eqIndex+1);
                        }
                        else
                        {
                            m_Settings[key]="";
                        }
                    }
                }
                reader.Close();
            } 
            catch (System.Exception)
            {
                return false;
            }
            finally
            {
                if (readStream != null)
                {
                    readStream.Close();
                }
            }
            return true;
        }
        

        private bool Pack()
        {
            FileStream fs=null;
            MemoryStream ms;
            StreamWriter writer;
            try
            {
                // FileMode.Create truncates an existing settings file as soon as it is opened,
                // before any data is written.
                fs=new System.IO.FileStream(m_SettingsPath,
                                            System.IO.FileMode.Create,
                                            System.IO.FileAccess.Write,
                                            System.IO.FileShare.None);
                ms=new System.IO.MemoryStream();
                writer=new System.IO.StreamWriter(ms, System.Text.Encoding.UTF8);
            
                foreach(String key in m_Settings.Keys)
                {
                    // Lines follow the Hashtable's enumeration order, which is unspecified; Unpack
                    // does not depend on line order.
                    writer.WriteLine(key+'='+m_Settings[key]);
                }
                // StreamWriter buffers text, so without this Flush the memory stream could lack
                // the last lines when it is encrypted.
                writer.Flush();

                // These two header bytes are written unencrypted ahead of the cipher output;
                // Unpack reads and discards them.
                fs.WriteByte(0x01);
                fs.WriteByte(0x00);
                FileCipher.EncryptStream(ms, fs, m_Key);

                writer.Close();
            } 
            catch (System.Exception)
            {
                // Any I/O or cipher error is reported only as false, and the file stream is closed
                // either way.
                return false;
            }
            finally
            {
                if (fs != null) fs.Close();
            }
            return true;
        }
    }
}
