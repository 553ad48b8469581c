/*
 * Declares Windows CE shell imports from coredll for file information lookup, launching through
 * ShellExecuteEx and special folder paths, along with the flag values and the ShellExecuteInfo
 * layout those calls take. The class has only a private constructor, so callers use its static
 * members directly.
 */
namespace AsyncSupport
{
	using System;
	using System.Runtime.InteropServices;
	using System.Text;

	/// <summary>
	/// Class for the Shell.
	/// </summary>
	public class ShellApi
	{
		/// <summary>
		/// Flag bits for the flags argument of GetFileInfo. They are distinct bits and can be
		/// OR-ed, e.g. FileInfoIcon | FileInfoSmallIcon = 0x101.
		/// </summary>
		public const uint FileInfoIcon = 0x100;
		public const uint FileInfoDisplayName = 0x200;
		public const uint FileInfoTypeName = 0x400;
		public const uint FileInfoAttributes = 0x800;
		public const uint FileInfoSysIconIndex = 0x4000;

		/// <summary>
		/// FileInfoLargeIcon is zero, so OR-ing it in changes nothing; a large icon is what results
		/// when FileInfoSmallIcon is left out.
		/// </summary>
		public const uint FileInfoLargeIcon = 0;
		public const uint FileInfoSmallIcon = 1;
		public const uint FileInfoUseFileAttributes = 0x10;
		public const uint FileInfoPidl = 0x8;

		/// <summary>
		/// Bits for ShellExecuteInfo.Mask.
		/// </summary>
		public const int SeeMaskClassName = 1;
		public const int SeeMaskHotkey = 32;//0x20
		public const int SeeMaskNoCloseProcess = 64;//0x40
		public const int SeeMaskFlagNoUi = 1024;//0x400

		/// <summary>
		/// Folder ids for the folder argument of GetSpecialFolderPath.
		/// </summary>
		public const int FolderDesktop = 0;
		public const int FolderFavorites = 6;
		public const int FolderFonts = 20;//0x14
		public const int FolderPersonal = 5;
		public const int FolderPrograms = 2;
		public const int FolderStartup = 7;
		public const int FolderWindows = 36;//0x24
		public const int FolderProgramFiles = 38;//0x26

		// http://msdn.microsoft.com/library/en-us/wcedcpl/html/cemthshgetfileinfo.asp
		[DllImport("coredll", EntryPoint = "SHGetFileInfo")] public static extern uint GetFileInfo(string path, uint fileAttributes, byte[] fileInfo, uint fileInfoSize, uint flags);
		
		// http://msdn.microsoft.com/library/en-us/wcedcpl/html/cemthshellexecuteex.asp
		[DllImport("coredll", EntryPoint = "ShellExecuteEx")] public static extern int ExecuteShell(ref ShellExecuteInfo info);

		// http://msdn.microsoft.com/library/en-us/wcedcpl/html/cemthshgetspecialfolderpath.asp
		[DllImport("coredll", EntryPoint = "SHGetSpecialFolderPath")] public static extern bool GetSpecialFolderPath(IntPtr owner, StringBuilder path, int folder, bool create);

		private ShellApi()
		{
		}
		
		/// <summary>
		/// Structure used for the Shell.
		/// </summary>
		public struct ShellExecuteInfo
		{
			/// <summary>
			/// Size must hold the byte size of this struct before ExecuteShell is called.
			/// </summary>
			public uint Size;
			public uint Mask;
			public IntPtr WindowHandle;
			/// <summary>
			/// Verb through Directory are raw pointers, so the caller must supply native string
			/// memory and keep it alive until the call returns.
			/// </summary>
			public IntPtr Verb;
			public IntPtr File;
			public IntPtr Parameters;
			public IntPtr Directory;
			public int Show;
			public IntPtr InstanceApp;
			public IntPtr IdList;
			public IntPtr ClassName;
			public IntPtr ClassKey;
			public uint HotKey;
			public IntPtr Icon;
			/// <summary>
			/// Receives the process handle when SeeMaskNoCloseProcess is set in Mask, and the
			/// caller then owns that handle.
			/// </summary>
			public IntPtr Process;
		}
	}
}
