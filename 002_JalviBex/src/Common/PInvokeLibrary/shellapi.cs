/*
 * Declares constants, a struct and P/Invoke signatures for shell functions exported by coredll:
 * file information queries, ShellExecuteEx and special folder lookup. The class holds only static
 * members, and its private constructor blocks instances. FileNameProvider calls
 * SHGetSpecialFolderPath with CSIDL_PROGRAM_FILES and a buffer sized by Windef.MAX_PATH.
 */
using System;
using System.Runtime.InteropServices;

namespace JalviBex.Common.PInvokeLibrary
{
    public class Shellapi
    {
        public const uint SHGFI_ICON              = 0x000000100;     // get icon
        public const uint SHGFI_DISPLAYNAME       = 0x000000200;     // get display name
        public const uint SHGFI_TYPENAME          = 0x000000400;     // get type name
        public const uint SHGFI_ATTRIBUTES        = 0x000000800;     // get attributes
        public const uint SHGFI_SYSICONINDEX      = 0x000004000;     // get system icon index
        /// <summary>
        /// This flag is zero, so SHGetFileInfo returns the large icon unless SHGFI_SMALLICON is
        /// ORed into uFlags together with SHGFI_ICON.
        /// </summary>
        public const uint SHGFI_LARGEICON         = 0x000000000;     // get large icon
        public const uint SHGFI_SMALLICON         = 0x000000001;     // get small icon
        /// <summary>
        /// With this flag the path need not exist, because dwFileAttributes describes the file
        /// instead.
        /// </summary>
        public const uint SHGFI_USEFILEATTRIBUTES = 0x000000010;     // use passed dwFileAttribute
        public const uint SHGFI_PIDL              = 0x000000008;     // pszPath is a pidl

        #region ShellExecute
        // SHELLEXECUTEINFO.fMask values
        public const Int32 SEE_MASK_CLASSNAME     = 0x00000001;
        public const Int32 SEE_MASK_HOTKEY        = 0x00000020;
        /// <summary>
        /// When set in fMask, ShellExecuteEx fills hProcess with a handle that the caller must
        /// later close.
        /// </summary>
        public const Int32 SEE_MASK_NOCLOSEPROCESS= 0x00000040;
        public const Int32 SEE_MASK_FLAG_NO_UI    = 0x00000400;

        /// <summary>
        /// Sequential layout keeps the fields in native order. cbSize must hold the size of this
        /// struct before ShellExecuteEx is called.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SHELLEXECUTEINFO
        {
            public UInt32 cbSize;
            public UInt32 fMask;
            public IntPtr hwnd;
            /// <summary>
            /// The string members are raw pointers, so the caller allocates native strings, stores
            /// them here and frees them after the call.
            /// </summary>
            public IntPtr lpVerb;
            public IntPtr lpFile;
            public IntPtr lpParameters;
            public IntPtr lpDirectory;
            public int nShow;
            public IntPtr hInstApp;
            public IntPtr lpIDList;
            public IntPtr lpClass;
            public IntPtr hkeyClass;
            public UInt32 dwHotKey;
            public IntPtr hIcon;
            public IntPtr hProcess;
        }

        /// <summary>
        /// psfi is a raw buffer of cbFileInfo bytes that receives the native file information
        /// record; the caller sizes it and parses it.
        /// </summary>
        [DllImport("coredll")]
        public static extern UInt32 SHGetFileInfo(string pszPath, UInt32 dwFileAttributes, byte[] psfi, uint cbFileInfo, UInt32 uFlags);
        [DllImport("coredll")]
        public static extern int ShellExecuteEx(ref SHELLEXECUTEINFO lpExecInfo);

        public const Int32 CSIDL_DESKTOP = 0;
        public const Int32 CSIDL_FAVORITES = 6;
        public const Int32 CSIDL_FONTS = 20;
        public const Int32 CSIDL_PERSONAL = 5;
        public const Int32 CSIDL_PROGRAMS = 2;
        public const Int32 CSIDL_STARTUP = 7;
        public const Int32 CSIDL_WINDOWS = 36;
        public const Int32 CSIDL_PROGRAM_FILES = 38;

        /// <summary>
        /// Writes the folder path into lpszPath, whose capacity must be at least MAX_PATH. With
        /// fCreate set to false, a missing folder is not created.
        /// </summary>
        [DllImport("coredll")]
        public static extern bool SHGetSpecialFolderPath(IntPtr hwndOwner, System.Text.StringBuilder lpszPath, Int32 nFolder, bool fCreate);

        #endregion

        private Shellapi() { }
    }
}
