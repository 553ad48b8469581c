/*
 * Declares coredll kernel imports for libraries, processes, events, waits, file searches and
 * attributes, the temp path, version info, beeps and startup signalling, plus the constants and
 * structures those calls use. Events come from CreateEvent and change through SetEventState with
 * EventPulse, EventReset or EventSet. Waits return WaitObject0 plus an index, WaitAbandoned,
 * WaitTimeout or WaitFailed. Handles from CreateEvent, OpenProcess and CreateProcess are closed
 * with CloseHandle, and search handles from FindFirstFile are closed with FindClose.
 */
namespace Crypto
{
	using System;
	using System.Text;
	using System.Runtime.InteropServices;

	/// <summary>
	/// Class for Win32 utilities.
	/// </summary>
	public class Kernel
	{
		/// <summary>
		/// Action codes for SetEventState: 1 pulses the event, 2 resets it and 3 sets it.
		/// </summary>
		public const uint EventPulse = 0x01;
		public const uint EventReset = 0x02;
		public const uint EventSet = 0x03;
		/// <summary>
		/// WaitForObjects returns WaitObject0 + i for signaled handle i, e.g. 2 when the third
		/// handle in the array fired.
		/// </summary>
		public const uint WaitObject0 = 0;
		/// <summary>
		/// WaitAbandoned and FileAttributeNormal are both 128 but belong to unrelated calls.
		/// </summary>
		public const uint WaitAbandoned = 128;
		public const uint FileAttributeNormal = 128;
		/// <summary>
		/// Infinite and WaitFailed are both 0xFFFFFFFF. Infinite is a timeout argument, while
		/// WaitFailed is a wait's return value.
		/// </summary>
		public const uint Infinite = 0xffffffff;
		public const uint WaitTimeout = 258;
		public const uint WaitFailed = 0xffffffff;
		/// <summary>
		/// The handle value -1, which FindFirstFile returns on failure instead of zero.
		/// </summary>
		public static readonly IntPtr InvalidHandleValue = new IntPtr(-1);
		//http://msdn.microsoft.com/library/en-us/wcedcpl/html/cerefLoadLibrary.asp
		[DllImport("coredll", EntryPoint = "LoadLibrary")] public static extern IntPtr LoadLibrary(string fileName);

		//http://msdn.microsoft.com/library/en-us/wcedcpl/html/cerefFreeLibrary.asp
		[DllImport("coredll", EntryPoint = "FreeLibrary")] public static extern IntPtr FreeLibrary(IntPtr module);
		
		//http://msdn.microsoft.com/library/en-us/wcedcpl/html/cpF7028F93-3CF8-416C-B786-BC2C39842D4C.asp
		[DllImport("coredll", EntryPoint = "OpenProcess")] public static extern IntPtr OpenProcess(uint access, bool inheritHandle, uint processId);
		
		// http://msdn.microsoft.com/library/en-us/wcedcpl/html/cerefCreateProcess.asp
		[DllImport("coredll", EntryPoint = "CreateProcess")] public static extern int CreateProcess(string imageName, string commandLine, IntPtr processAttributes, IntPtr threadAttributes, int inheritHandles, uint creationFlags, IntPtr environment, IntPtr currentDirectory, IntPtr startupInfo, ProcessInformation processInfo);

		// http://msdn.microsoft.com/library/en-us/wcedcpl/html/_wcesdk_CreateEvent.asp
		[DllImport("coredll", EntryPoint = "CreateEvent", SetLastError=true)] public static extern IntPtr CreateEvent(IntPtr eventAttributes, bool manualReset, bool initialState, string name);
		
		// http://msdn.microsoft.com/library/en-us/wcedcpl/html/cerfeventmodify.asp
		[DllImport("coredll", EntryPoint = "EventModify")] public static extern bool SetEventState(IntPtr eventHandle, uint action);
		
		// http://msdn.microsoft.com/library/en-us/wcedcpl/html/cerfWaitForSingleObject.asp
		[DllImport("coredll", EntryPoint = "WaitForSingleObject")] public static extern uint WaitForObject(IntPtr handle, uint milliseconds);
		
		// http://msdn.microsoft.com/library/en-us/wcedcpl/html/cerfWaitForMultipleObjects.asp
		[DllImport("coredll", EntryPoint = "WaitForMultipleObjects")] public static extern uint WaitForObjects(uint count, IntPtr[] handles, bool waitAll, uint milliseconds);

		// http://msdn.microsoft.com/library/en-us/wcedcpl/html/cerfMsgWaitForMultipleObjectsEx.asp
		[DllImport("coredll", EntryPoint = "MsgWaitForMultipleObjectsEx")] public static extern uint WaitForMessageObjects(uint count, IntPtr[] handles, uint milliseconds, uint wakeMask, uint flags);
		
		// http://msdn.microsoft.com/library/en-us/wcedcpl/html/cepgrFileHandlingCEFunctions.asp
		[DllImport("coredll", EntryPoint = "FindFirstFile")] public static extern IntPtr FindFirstFile(string fileName, byte[] findData);
		
		// http://msdn.microsoft.com/library/en-us/wcedcpl/html/cepgrFileHandlingCEFunctions.asp
		[DllImport("coredll", EntryPoint = "FindNextFile")] public static extern bool FindNextFile(IntPtr findHandle, byte[] findData);
		
		// http://msdn.microsoft.com/library/en-us/wcedcpl/html/cepgrFileHandlingCEFunctions.asp
		[DllImport("coredll", EntryPoint = "FindClose")] public static extern bool FindClose(IntPtr findHandle);
		
		// http://msdn.microsoft.com/library/en-us/wcedcpl/html/cerefGetTempPath.asp
		[DllImport("coredll", EntryPoint = "GetTempPath")] public static extern uint GetTempPath(uint bufferLength, StringBuilder buffer);
		
		// http://msdn.microsoft.com/library/en-us/wcedcpl/html/cepgrFileHandlingCEFunctions.asp
		[DllImport("coredll", EntryPoint = "GetFileAttributes")] public static extern uint GetFileAttributes(string fileName);
		
		//http://msdn.microsoft.com/library/en-us/wcedcpl/html/cepgrFileHandlingCEFunctions.asp
		[DllImport("coredll", EntryPoint = "SetFileAttributes")] public static extern bool SetFileAttributes(string fileName, uint attributes);
		
		// http://msdn.microsoft.com/library/en-us/wcedcpl/html/cerfCloseHandle.asp
		[DllImport("coredll", EntryPoint = "CloseHandle")] public static extern bool CloseHandle(IntPtr handle);
		
		// http://msdn.microsoft.com/library/en-us/wcedcpl/html/cerfGetVersionEx.asp
		[DllImport("coredll", EntryPoint = "GetVersionEx")] public static extern bool GetVersionEx(byte[] versionInfo);
		
		// http://msdn.microsoft.com/library/en-us/wcedcpl/html/_wcesdk_MessageBeep.asp
		[DllImport("coredll", EntryPoint = "MessageBeep")] public static extern int MessageBeep(uint type);
		
		// http://msdn.microsoft.com/library/en-us/wcedcpl/html/_wcesdk_SignalStarted.asp
		[DllImport("coredll", EntryPoint = "SignalStarted")] public static extern void SignalStarted(uint sequence);

		private Kernel()
		{
		}

		/// <summary>
		/// Structure used for Win32 utilities.
		/// </summary>
		public class ProcessInformation 
		{
			/// <summary>
			/// Filled by CreateProcess. Both handles are later closed with CloseHandle.
			/// </summary>
			public IntPtr ProcessHandle;
			public IntPtr ThreadHandle;
			public uint ProcessId;
			public uint ThreadId;
		}

		/// <summary>
		/// Structure used for Win32 utilities.
		/// </summary>
		public struct SystemTime
		{
			/// <summary>
			/// Eight 16-bit fields. DayOfWeek sits between Month and Day, with 0 meaning Sunday.
			/// </summary>
			public ushort Year;
			public ushort Month;
			public ushort DayOfWeek;
			public ushort Day;
			public ushort Hour;
			public ushort Minute;
			public ushort Second;
			public ushort Milliseconds;
		}

		/// <summary>
		/// Structure used for Win32 utilities.
		/// </summary>
		public struct FindData
		{
			/// <summary>
			/// A managed view of the leading fields of a find record. FindFirstFile and
			/// FindNextFile take a byte buffer, so these values would be read out of that buffer.
			/// </summary>
			public uint FileAttributes;
			public FileTime CreationTime;
			public FileTime LastAccessTime;
			public FileTime LastWriteTime;
			/// <summary>
			/// The file size is split in two: size = FileSizeHigh * 2^32 + FileSizeLow. For
			/// example, High 1 and Low 16 give 4294967312 bytes.
			/// </summary>
			public uint FileSizeHigh;
			public uint FileSizeLow;
			public uint ObjectId;
		}

		/// <summary>
		/// Structure used for Win32 utilities.
		/// </summary>
		public struct FileTime 
		{
			/// <summary>
			/// A 64-bit count of 100-nanosecond intervals held in two halves; combine them as
			/// ((ulong)HighDateTime &lt;&lt; 32) | LowDateTime.
			/// </summary>
			public uint LowDateTime;
			public uint HighDateTime;
		}
	}
}
