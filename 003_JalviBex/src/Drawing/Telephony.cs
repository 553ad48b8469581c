/*
 * Declares TAPI line imports and the values and structures they take. A caller initializes with
 * InitializeLine to get a line application handle and a device count, negotiates a version per
 * device, opens a line with OpenLine, and may query GetGeneralInfo. CloseLine and ShutdownLine
 * undo these steps. GetGeneralInfo comes from cellcore.dll and the others come from coredll.dll.
 */
namespace Drawing
{
	using System;
	using System.Runtime.InteropServices;

	/// <summary>
	/// Class for the phone driver.
	/// </summary>
	public class Telephony
	{
		/// <summary>
		/// Holds major 2 in the high word and minor 2 in the low word.
		/// </summary>
		public const uint TapiCurrentVersion = 0x20002;
		/// <summary>
		/// A value for LineInitializeParams.Options that makes TAPI signal through EventHandle
		/// instead of a callback.
		/// </summary>
		public const int InitializeUseEvent = 2;
		/// <summary>
		/// Separate privilege bits for OpenLine's privileges argument.
		/// </summary>
		public const uint CallPrivilegeNone = 0x00000001;
		public const uint CallPrivilegeMonitor = 0x00000002;
		public const uint CallPrivilegeOwner = 0x00000004;
		/// <summary>
		/// A media mode bit for OpenLine's mediaModes argument.
		/// </summary>
		public const uint MediaModeDataModem = 0x00000010;

		// http://msdn.microsoft.com/library/en-us/wcedcpl/html/cebecelineinitializeex.asp
		[DllImport("coredll.dll", EntryPoint = "lineInitializeEx")] public static extern int InitializeLine(ref IntPtr lineApp, IntPtr instance, IntPtr callback, IntPtr appName, ref uint deviceCount, ref uint apiVersion, ref LineInitializeParams parameters);
		
		// http://msdn.microsoft.com/library/en-us/wcedcpl/html/cebelinenegotiateapiversion.asp
		[DllImport("coredll.dll", EntryPoint = "lineNegotiateAPIVersion")] public static extern int NegotiateApiVersion(IntPtr lineApp, uint deviceId, uint lowVersion, uint highVersion, ref uint apiVersion, ref LineVersionInfo extensionId);
		
		// http://msdn.microsoft.com/library/en-us/wcedcpl/html/cebelineopen.asp
		[DllImport("coredll.dll", EntryPoint = "lineOpen")] public static extern int OpenLine(IntPtr lineApp, uint deviceId, ref IntPtr line, uint apiVersion, uint extVersion, uint callbackInstance, uint privileges, uint mediaModes, ref LineOpenParams callParams);
		
		// http://msdn.microsoft.com/library/en-us/wcedcpl/html/cebelinegetgeneralinfo.asp
		[DllImport("cellcore.dll", EntryPoint = "lineGetGeneralInfo")] public static extern int GetGeneralInfo(IntPtr line, byte[] generalInfo);
		
		// http://msdn.microsoft.com/library/en-us/wcedcpl/html/cebelineshutdown.asp
		[DllImport("coredll.dll", EntryPoint = "lineShutdown")] public static extern int ShutdownLine(IntPtr lineApp);
		
		// http://msdn.microsoft.com/library/en-us/wcedcpl/html/cebelineclose.asp
		[DllImport("coredll.dll", EntryPoint = "lineClose")] public static extern int CloseLine(IntPtr line);

		private Telephony()
		{
		}

		/// <summary>
		/// Structure used for the phone driver.
		/// </summary>
		public struct LineInitializeParams
		{
			/// <summary>
			/// TotalSize must be set to this struct's size before InitializeLine. NeededSize and
			/// UsedSize are filled in on return.
			/// </summary>
			public uint TotalSize;
			public uint NeededSize;
			public uint UsedSize;
			public uint Options;
			/// <summary>
			/// Receives the handle to wait on when Options is InitializeUseEvent.
			/// </summary>
			public IntPtr EventHandle;
			public uint CompletionKey;
		}

		/// <summary>
		/// Structure used for the phone driver.
		/// </summary>
		public struct LineDialParams
		{
			/// <summary>
			/// Dialing timings, each in milliseconds.
			/// </summary>
			public uint DialPause;
			public uint DialSpeed;
			public uint DigitDuration;
			public uint WaitForDialtone;
		}

		/// <summary>
		/// Structure used for the phone driver.
		/// </summary>
		public struct LineVersionInfo
		{
			/// <summary>
			/// The 128-bit extension id that NegotiateApiVersion fills, held as four uints.
			/// </summary>
			public uint ExtensionId0;
			public uint ExtensionId1;
			public uint ExtensionId2;
			public uint ExtensionId3;
		}

		/// <summary>
		/// Structure used for the phone driver.
		/// </summary>
		public struct LineOpenParams
		{
			/// <summary>
			/// TotalSize covers this struct plus any variable data after it. Each Size/Offset pair
			/// locates a block by its byte offset from the start of the struct, and a size of zero
			/// means there is no data.
			/// </summary>
			public uint TotalSize;
			public uint BearerMode;
			public uint MinRate;
			public uint MaxRate;
			public uint MediaMode;
			public uint CallParamFlags;
			public uint AddressMode;
			public uint AddressId;
			/// <summary>
			/// An embedded struct, laid out inline as four uints.
			/// </summary>
			public LineDialParams DialParams;
			public uint OrigAddressSize;
			public uint OrigAddressOffset;
			public uint DisplayableAddressSize;
			public uint DisplayableAddressOffset;
			public uint CalledPartySize;
			public uint CalledPartyOffset;
			public uint CommentSize;
			public uint CommentOffset;
			public uint UserUserInfoSize;
			public uint UserUserInfoOffset;
			public uint HighLevelCompSize;
			public uint HighLevelCompOffset;
			public uint LowLevelCompSize;
			public uint LowLevelCompOffset;
			public uint DevSpecificSize;
			public uint DevSpecificOffset;
			public uint PredictiveAutoTransferStates;
			public uint TargetAddressSize;
			public uint TargetAddressOffset;
			public uint SendingFlowspecSize;
			public uint SendingFlowspecOffset;
			public uint ReceivingFlowspecSize;
			public uint ReceivingFlowspecOffset;
			public uint DeviceClassSize;
			public uint DeviceClassOffset;
			public uint DeviceConfigSize;
			public uint DeviceConfigOffset;
			public uint CallDataSize;
			public uint CallDataOffset;
			public uint NoAnswerTimeout;
			public uint CallingPartyIdSize;
			public uint CallingPartyIdOffset;
			public uint AddressType;
		}
	}
}
