using Controls;
using Controls2;
using Crypto;
using JalviBex.Common.PInvokeLibrary;

namespace JalviBex.Mobile.AntiVirus
{
    /// <summary>
    /// Contains the application directory structure information.
    /// </summary>
    public class AppPaths
    {
        private readonly static string appDataPath;

        /// <summary>
        /// Gets the application folder.
        /// </summary>
        public static string GetAppDataPath()
        {
            return appDataPath;
        }

        private readonly static string programFilesPath;

        /// <summary>
        /// Gets the program files folder.
        /// </summary>
        public static string GetProgramFilesPath()
        {
            return programFilesPath;
        }

        private readonly static string tempPath;

        /// <summary>
        /// Gets the main Anti-Virus folder (%ProgramFiles%\\F-Secure\\Anti-Virus").
        /// </summary>
        public static string GetInstallPath()
        {
            return programFilesPath + @"\F-Secure\Anti-Virus";
        }

        /// <summary>
        /// Gets the resource temporary folder (MainAntiVirusFolder\CurrentCulture").
        /// </summary>
        public static string GetLocalizedInstallPath()
        {
            string lc = System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            return GetInstallPath() + @"\" + lc;
        }

        private readonly static string dataPath;

        /// <summary>
        /// Gets the Updater temporary folder (\"%Temp%\\fsav"), creating it when missing.
        /// </summary>
        public static string GetDataPath()
        {
            // The folder is created on first use, since the temp folder can be emptied between
            // runs.
            if (!System.IO.Directory.Exists(dataPath))
            {
                System.IO.Directory.CreateDirectory(dataPath);
            }
            return dataPath;
        }

        /// <summary>
        /// Gets the MainAV application file name ("MainAntiVirusFolder\\Anti-Virus.exe").
        /// </summary>
        public static string GetExecutablePath()
        {
            return GetInstallPath() + @"\Anti-Virus.exe";
        }
	
        /// <summary>
        /// Gets the resource DLL ("AntiVirusResources.dll").
        /// </summary>
        public static string GetResourcesDllName()
        {
            return "AntiVirusResources.dll";
        }

    
        /// <summary>
        /// Gets the resource DLL maintenance file name ("AntiVirusResourcesTemp.dll").
        /// </summary>
        public static string GetTempResourcesDllName()
        {
            return "AntiVirusResourcesTemp.dll";
        }

        /// <summary>
        /// Gets the pre-registration settings file name ("AppFolderPath()\\fsav.ini").
        /// </summary>
        public static string GetIniPath()
        {
            // The settings file lives in the application data folder, while the key and data files
            // live in the install folder.
            return appDataPath + @"\fsav.ini";
        }

        /// <summary>
        /// Gets the encryption key file name ("MainAntiVirusFolder\\fsavkey.bin").
        /// </summary>
        public static string GetKeyPath()
        {
            return GetInstallPath() + @"\fsavkey.bin";
        }

        /// <summary>
        /// Gets the detections file name ("MainAntiVirusFolder\\fsavppc_new.dat").
        /// </summary>
        public static string GetPpcDataPath()
        {
            return GetInstallPath() + @"\fsavppc_new.dat";
        }

        /// <summary>
        /// Gets the threat information update cabinet file name.
        /// </summary>
        public static string GetCabPath()
        {
            return dataPath + @"\Anti-Virus.cab";
        }


        /// <summary>
        /// Gets the spl file importer dll file name ("MainAntiVirusFolder\\fsavspl.dll").
        /// </summary>
        public static string GetSplPath()
        {
			return GetInstallPath() + @"\fsavspl.dll";
        }

		/// <summary>
		/// Gets the Help file name ("fsav-xx.htm", or "fsav.htm" when no localized one exists). (backup help)
		/// </summary>
		public static string GetHelpPage()
		{
			string lc = System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
			string helpFileName = "fsav-" + lc + ".htm";
			// Falls back to the language-neutral page when no page exists for the current UI
			// language; only a file name is returned, not a full path.
			if (!System.IO.File.Exists(GetAppDataPath() + @"\" + helpFileName))
			{
				helpFileName = "fsav.htm";
			}
			return helpFileName;
		}
		
		/// <summary>
		/// Gets the Help file name ("F-Secure Mobile Anti-Virus.lnk"). (Pocket PC 2002/2003 help)
		/// </summary>
		public static string GetHelpShortcutPath()
		{
			return GetAppDataPath() + @"\Help\F-Secure Mobile Anti-Virus.lnk";
		}

		/// <summary>
		/// Gets the disclaimer file name ("Disclaimer.txt").
		/// </summary>
		public static string GetDisclaimerFileName()
		{
			return "Disclaimer.txt";
		}

        static AppPaths()
        {
            // The buffer holds 260 chars, the usual Windows path limit; each call overwrites it
            // before ToString takes a copy.
            System.Text.StringBuilder buffer = new System.Text.StringBuilder(260);
            Shellapi.SHGetSpecialFolderPath((System.IntPtr)0, buffer, Shellapi.CSIDL_WINDOWS, false);
            appDataPath = buffer.ToString();

            Shellapi.SHGetSpecialFolderPath((System.IntPtr)0, buffer, Shellapi.CSIDL_PROGRAM_FILES, false);
            programFilesPath = buffer.ToString();

            Kernel.GetTempPath(0x104, buffer);
            tempPath = buffer.ToString();

            // The trailing backslash that GetTempPath returns is removed so that appending
            // @"\fsav" does not give a double separator.
            if (tempPath.EndsWith("\\"))
            {
                tempPath = tempPath.Substring(0, tempPath.Length - 1);
            }

            dataPath = tempPath + @"\fsav";
        }

        private AppPaths()
        {
        }
    }
}
