/*
 * Builds the locations of the plug-in files. The static constructor runs once, before first use,
 * and asks the shell for the Program Files folder using a buffer of MAX_PATH characters.
 * PluginFolderPath appends a fixed two-level subfolder to that folder, and the two file names are
 * constants. ResourceHelper combines the folder, a culture name and the resource file name to find
 * localized strings.
 */
using System;
using JalviBex.Common.PInvokeLibrary;

namespace JalviBex.Mobile.AntiVirus.SubscriptionPlugin
{
    public class FileNameProvider
    {
        private static readonly string programFolderPath;
        public static string PluginFolderPath
        {
            get
            {
                return programFolderPath + @"\F-Secure\Anti-Virus";
            }
        }

        /// <summary>
        /// Representation of PluginFileName
        /// </summary>
        public static string PluginFileName
        {
            get
            {
                return "fsavspl.dll";
            }
        }

        public static string PluginResourceFileName
        {
            get
            {
                return "fsavspl.resources.dll";
            }
        }

        static FileNameProvider()
        {							
            System.Text.StringBuilder sb = new System.Text.StringBuilder(Windef.MAX_PATH);
            // With fCreate false the folder is only looked up, not created; the buffer's text
            // becomes the base of every plugin path.
            Shellapi.SHGetSpecialFolderPath(IntPtr.Zero, sb, Shellapi.CSIDL_PROGRAM_FILES, false);
            programFolderPath = sb.ToString();
        }
    }
}
