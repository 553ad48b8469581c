namespace Common
{
  using System;
  using System.Runtime.InteropServices;
  using System.Threading;

  using Controls;
  using Controls2;

  /// <summary>Listener for system notifications.</summary>
  public class BackgroundScanner : IDisposable
  {
    public static BackgroundScanner GetInstance()
    {
      if (m_Instance == null) 
        m_Instance = new BackgroundScanner();

      return m_Instance;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
    public void RegisterScanCompleted(EventHandler handler) { m_Handler += handler; }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
    public void UnregisterScanCompleted(EventHandler handler) { m_Handler -= handler; }

    private BackgroundScanner()
    {
      m_hevEventStop = NativeMethods.EventCreate(IntPtr.Zero, false, false, null); // Create a non signaled unnamed event
      m_hevEventStopped = NativeMethods.EventCreate(IntPtr.Zero, true, true, null); // Create a signaled unnamed event, manual reset
    }

    public void Dispose()
    {
      this.ReleaseResources(true);
      // Take yourself off the Finalization queue 
      // to prevent finalization code for this object
      // from executing a second time.
      GC.SuppressFinalize(this);
    }

    protected virtual void ReleaseResources(bool disposing) 
    {
      if (m_Instance != null) 
      {
        if (disposing)
          StopScan();

        NativeMethods.EventClose(m_hevEventStop);
        m_hevEventStop = IntPtr.Zero;

        NativeMethods.EventClose(m_hevEventStopped);
        m_hevEventStopped = IntPtr.Zero;

        m_Instance = null;
      }
    }

    ~BackgroundScanner() 
    {
      ReleaseResources(false);
    }

    public void StartScan( uint dwTimeWait )
    {
      if (StopScan() == false) //Previous listening thread was not stopped!
        return;

      m_dwTimeWaitms = dwTimeWait;
      ThreadStart tsStart = new ThreadStart(Listen); //Create thread start delegate

      m_Thread = new Thread(tsStart); // Create thread object
      m_bShouldStop = false;

      NativeMethods.EventModify(m_hevEventStopped, 2 ); // Enable event
      m_Thread.Start(); //Start the thread
    }


    public bool StopScan()
    {
      m_bShouldStop = true;
      if (m_hevEventStop != IntPtr.Zero)
        NativeMethods.EventModify(m_hevEventStop, 3 ); //Disable m_hevEventStop event


      uint dwReturn = NativeMethods.WaitForSingleObject(m_hevEventStopped, 3000 );
      if (dwReturn == 258) // wait timed out
        return false;

      return true;
    }

    private void Listen()
    {
      while (m_bShouldStop == false)
      {
        if ( IsSystemReady() )
        {
          m_Event.Invoke(m_Handler);
          break;
        }
        uint dwReturn = NativeMethods.WaitForSingleObject(m_hevEventStop, m_dwTimeWaitms );
      }
	    
      // Indicate that the thread was stopped
      NativeMethods.EventModify(m_hevEventStopped, 3 ); //Disable m_hevEventStopped event
    }


    public static bool IsSystemReady() 
    {
      Guid g = DeviceEnumeratorNative.DB_PVPA2_NOTIFICATIONS_QUEUE;
      DeviceEnumeratorNative.DeviceEnumerationFilter msg;

      msg = new DeviceEnumeratorNative.DeviceEnumerationFilter();
      msg.dwSize = (uint) Marshal.SizeOf(msg);
      msg.dwFlags = 1;
      msg.dwMaxMessages = 1;
      msg.cbMaxMessage = 8;
      msg.bReadAccess = 0;
      msg.bWriteAccess = 0;
      msg.guid = g; // Name this queue
      msg.hReserved = IntPtr.Zero;
      msg.dwContextSize = 0;
      msg.rgContext = IntPtr.Zero;
      msg.dwTimeout = 0;
      msg.dwCount = 0;
      msg.dwUnused = 0;
      IntPtr hQueue = IntPtr.Zero;
      int error = DeviceEnumeratorNative.MsgQueueOpen(ref msg, ref hQueue);
      if (error != 0)
      {
        return false;
      }

      bool bRetVal = false;
      int i = 0;
      uint dwTimeout = 0;

      for(; i<5; ++i)
      {
        error = DeviceEnumeratorNative.MsgQueueReadMessage(hQueue, ref dwTimeout);
        if (error == 0 && dwTimeout == 16 )
        {
          bRetVal = true;
          break;
        }
        System.Threading.Thread.Sleep(1000);
      }

      error = DeviceEnumeratorNative.MsgQueueClose( hQueue, 0 );
	 
      if (!bRetVal)
        return false;

      return true;
    }

    private MarshalWindow m_Event = new MarshalWindow();
    
    static private BackgroundScanner m_Instance = null;
    private Thread m_Thread;
    private EventHandler m_Handler;
    private bool m_bShouldStop;
    private uint m_dwTimeWaitms;
    private IntPtr m_hevEventStop = IntPtr.Zero; //Mutex event to the listening thread
    private IntPtr m_hevEventStopped = IntPtr.Zero; //Event object that stopped thread is signaled
  }
}
