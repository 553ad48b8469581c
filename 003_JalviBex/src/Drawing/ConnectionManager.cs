/*
 * Declares cellcore.dll Connection Manager imports and the values they use. MapUrl yields a
 * destination network Guid for a URL, which goes into ConnectionInfo.DestinationNetwork.
 * EstablishConnection or EstablishConnectionSync then returns a connection handle,
 * GetConnectionStatus reports one of the Status constants, and ReleaseConnection hands the handle
 * back.
 */
namespace Drawing
{
	using System;
	using System.Runtime.InteropServices;

	/// <summary>
	/// Class for Connection Manager utilities.
	/// </summary>
	public class ConnectionManager
	{
		/// <summary>
		/// A bit for ConnectionInfo.Params that marks DestinationNetwork as valid.
		/// </summary>
		public const int ParamGuidDestNet = 1;
		/// <summary>
		/// Bits for ConnectionInfo.Flags that select proxy kinds; they can be OR-ed.
		/// </summary>
		public const int FlagProxyHttp = 1;
		public const int FlagProxySocks5 = 8;
		/// <summary>
		/// Priority value 0x8000, for ConnectionInfo.Priority.
		/// </summary>
		public const int PriorityUserInteractive = 32768;
		/// <summary>
		/// Status codes group by bit: 16 is connected, 32 to 38 are disconnected or failed, 64 to
		/// 66 are waiting to connect, and 128 and 129 are waiting to disconnect. For example, 33
		/// &amp; 0x20 is nonzero.
		/// </summary>
		public const int StatusUnknown = 0;
		public const int StatusConnected = 16;
		public const int StatusDisconnected = 32;
		public const int StatusConnectionFailed = 33;
		public const int StatusConnectionCanceled = 34;
		public const int StatusConnectionDisabled = 35;
		public const int StatusNoPathToDestination = 36;
		public const int StatusWaitingForPath = 37;
		public const int StatusWaitingForPhone = 38;
		public const int StatusWaitingConnection = 64;
		public const int StatusWaitingForResource = 65;
		public const int StatusWaitingForNetwork = 66;
		public const int StatusWaitingDisconnection = 128;
		public const int StatusWaitingConnectionAbort = 129;

		/// <summary>
		/// These static Guids stay Guid.Empty until something assigns them.
		/// </summary>
		public static Guid ProxyGuid;
		public static Guid ClientGuid;
		public static Guid ServiceGuid;

		// http://msdn.microsoft.com/library/en-us/wcedcpl/html/cemthconnmgrmapurl.asp
		[DllImport("cellcore.dll", EntryPoint = "ConnMgrMapURL")] public static extern int MapUrl(string url, ref Guid network, ref uint index);
		
		// http://msdn.microsoft.com/library/en-us/wcedcpl/html/cemthConnMgrEstablishConnection.asp
		[DllImport("cellcore.dll", EntryPoint = "ConnMgrEstablishConnection")] public static extern int EstablishConnection(ref ConnectionInfo info, ref IntPtr connection);

		// http://msdn.microsoft.com/library/en-us/wcedcpl/html/cemthConnMgrEstablishConnectionSync.asp
		[DllImport("cellcore.dll", EntryPoint = "ConnMgrEstablishConnectionSync")] public static extern int EstablishConnectionSync(ref ConnectionInfo info, ref IntPtr connection, uint timeout, ref uint status);
		
		// http://msdn.microsoft.com/library/en-us/wcedcpl/html/cemthConnMgrConnectionStatus.asp
		[DllImport("cellcore.dll", EntryPoint = "ConnMgrConnectionStatus")] public static extern int GetConnectionStatus(IntPtr connection, ref uint status);
		
		// http://msdn.microsoft.com/library/en-us/wcedcpl/html/cemthConnMgrReleaseConnection.asp
		[DllImport("cellcore.dll", EntryPoint = "ConnMgrReleaseConnection")] public static extern int ReleaseConnection(IntPtr connection, int cache);

		private ConnectionManager()
		{
		}

		/// <summary>
		/// Structure used for the Connection Manager utilities.
		/// </summary>
		public struct ConnectionInfo
		{
			/// <summary>
			/// Size must be set to this struct's byte size before the struct is passed in.
			/// </summary>
			public uint Size;
			public uint Params;
			public uint Flags;
			public uint Priority;
			/// <summary>
			/// Used as native BOOL flags, with zero meaning false.
			/// </summary>
			public int Exclusive;
			public int Disabled;
			public Guid DestinationNetwork;
			/// <summary>
			/// A window that receives the status messages, the message number to post, and an
			/// LParam passed along with it.
			/// </summary>
			public IntPtr WindowHandle;
			public uint Message;
			public IntPtr LParam;
			public uint MaxCost;
			public uint MinReceiveBandwidth;
			public uint MaxConnectionLatency;
		}
	}
}
