using System;
using System.Globalization;
using System.IO;
using System.Text;
using Microsoft.WindowsCE.Forms;

namespace Shell
{
	/// <summary>
	/// common paths
	/// </summary>
	public class AppPaths
	{
		private static readonly string windowsFolder;
		private static readonly string programFilesFolder;
		private static readonly string tempFolder;
		private static readonly string workFolder;


		static AppPaths()
		{
			// One builder serves all lookups; each result is copied to a string before the next
			// call refills it.
			StringBuilder path = new StringBuilder(AsyncSupport.WindowLimits.MaxPath);

			AsyncSupport.ShellApi.GetSpecialFolderPath(IntPtr.Zero, path, AsyncSupport.ShellApi.FolderWindows, false);
			windowsFolder = path.ToString();
			AsyncSupport.ShellApi.GetSpecialFolderPath(IntPtr.Zero, path, AsyncSupport.ShellApi.FolderProgramFiles, false);
			programFilesFolder = path.ToString();
			
			
			Crypto.Kernel.GetTempPath(MAX_PATH, path);
			tempFolder = path.ToString();

			// A trailing backslash is dropped so paths join with one separator, e.g. \Temp\ gives
			// a work folder of \Temp\fsav.
			if(tempFolder.EndsWith("\\"))
				tempFolder = tempFolder.Substring(0, tempFolder.Length-1);

			workFolder = tempFolder+"\\fsav";
		}

		private AppPaths()
		{
		}

		/// <summary>
		/// Gets \Windows
		/// </summary>
		public static string WindowsFolder
		{
			get
			{
				return windowsFolder;
			}
		}
		/// <summary>
		/// Gets \Program Files
		/// </summary>
		public static string ProgramFilesFolder
		{
			get
			{
				return programFilesFolder;
			}
		}
		/// <summary>
		/// Gets the Anti-Virus installation folder under \Program Files
		/// </summary>
		public static string AntiVirusFolder
		{
			get
			{
				return programFilesFolder+"\\F-Secure\\Anti-Virus";
			}
		}

		/// <summary>
		/// Gets the folder of the current UI language.
		/// </summary>
		public static string LocaleFolder
		{
			get
			{
				// Uses the UI culture's two-letter code, e.g. de gives the de folder under the
				// Anti-Virus folder.
				string lang = System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
				return AntiVirusFolder+"\\"+lang;
			}
		}

		/// <summary>
		/// Gets path to directory where temporary files are created.
		/// </summary>
		public static string EnsureDataFolder
		{
			get
			{
				// Every read creates the work folder if it is missing.
				if(!System.IO.Directory.Exists(workFolder))
					System.IO.Directory.CreateDirectory(workFolder);

				return workFolder;
			}
		}

		/// <summary>
		/// Gets the path of Anti-Virus.exe
		/// </summary>
		public static string AntiVirusExePath
		{
			get
			{
				return AntiVirusFolder+"\\Anti-Virus.exe";
			}
		}

		/// <summary>
		/// Gets AntiVirusResources.dll
		/// </summary>
		public static string ResourcesDllName
		{
			get
			{
				return "AntiVirusResources.dll";
			}
		}

		/// <summary>
		/// Gets AntiVirusResourcesTemp.dll
		/// </summary>
		public static string ResourcesTempDllName
		{
			get
			{
				return "AntiVirusResourcesTemp.dll";
			}
		}

		/// <summary>
		/// Gets \Windows\fsav.ini
		/// </summary>
		public static string IniPath
		{
			get
			{
				return windowsFolder+"\\fsav.ini";
			}
		}

		/// <summary>
		/// Gets the path of fsavkey.bin
		/// </summary>
		public static string KeyFilePath
		{
			get
			{
				return AntiVirusFolder+"\\fsavkey.bin";
			}
		}

		/// <summary>
		/// Gets the path of the new database file
		/// </summary>
		public static string NewDatabasePath
		{
			get
			{
				return AntiVirusFolder+"\\fsavppc_new.dat";
			}
		}

		/// <summary>
		/// Gets the path of the downloaded installation package
		/// </summary>
		public static string CabPath
		{
			get
			{
				// Does not create the work folder; only EnsureDataFolder does.
				return workFolder + "\\Anti-Virus.cab";
			}
		}

		/// <summary>
		/// Gets the path of fsavspl.dll
		/// </summary>
		public static string SplPath
		{
			get
			{
				return AntiVirusFolder+"\\fsavspl.dll";
			}
		}

		/// <summary>
		/// Gets help page file name
		/// </summary>
		public static string HelpPagePath
		{
			get
			{
				string lang = System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
				string ret = "fsav-"+lang+".htm";
				// Falls back to fsav.htm when no page for the UI language exists in the Windows
				// folder. The result is a file name, not a path.
				if(!System.IO.File.Exists(WindowsFolder + "\\" + ret))
				{
					ret = "fsav.htm";
				}

				return ret;
			}
		}
	
		/// <summary>
		/// Gets path to the help link
		/// </summary>
		public static string HelpShortcutPath
		{
			get
			{
				return WindowsFolder +@"\Help\F-Secure Mobile Anti-Virus.lnk";
			}
		}

		/// <summary>
		/// Gets disclaimer file name
		/// </summary>
		public static string DisclaimerFileName
		{
			get
			{
				return "Disclaimer.txt";
			}
		}

		// Maximum path length.
		private const uint MAX_PATH = 260;
	}
}
