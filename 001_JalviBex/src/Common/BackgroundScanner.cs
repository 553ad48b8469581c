namespace Common
{
  using System;
  using System.Runtime.InteropServices;
  using System.Threading;

  using Controls;
  using Controls2;
  using Crypto;
  using Drawing;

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
      m_hevEventStop = Kernel.CreateEvent(IntPtr.Zero, false, false, null); // Create a non signaled unnamed event
      m_hevEventStopped = Kernel.CreateEvent(IntPtr.Zero, true, true, null); // Create a signaled unnamed event, manual reset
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

        Kernel.CloseHandle(m_hevEventStop);
        m_hevEventStop = IntPtr.Zero;

        Kernel.CloseHandle(m_hevEventStopped);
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

      Kernel.SetEventState(m_hevEventStopped, 2 ); // Enable event
      m_Thread.Start(); //Start the thread
    }


    public bool StopScan()
    {
      m_bShouldStop = true;
      if (m_hevEventStop != IntPtr.Zero)
        Kernel.SetEventState(m_hevEventStop, 3 ); //Disable m_hevEventStop event


      uint dwReturn = Kernel.WaitForObject(m_hevEventStopped, 3000 );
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
        uint dwReturn = Kernel.WaitForObject(m_hevEventStop, m_dwTimeWaitms );
      }
	    
      // Indicate that the thread was stopped
      Kernel.SetEventState(m_hevEventStopped, 3 ); //Disable m_hevEventStopped event
    }


    public static bool IsSystemReady() 
    {
      Guid g = ConnectionManager.ProxyGuid;
      ConnectionManager.ConnectionInfo msg;

      msg = new ConnectionManager.ConnectionInfo();
      msg.Size = (uint) Marshal.SizeOf(msg);
      msg.Params = 1;
      msg.Flags = 1;
      msg.Priority = 8;
      msg.Exclusive = 0;
      msg.Disabled = 0;
      msg.DestinationNetwork = g; // Destination network
      msg.WindowHandle = IntPtr.Zero;
      msg.Message = 0;
      msg.LParam = IntPtr.Zero;
      msg.MaxCost = 0;
      msg.MinReceiveBandwidth = 0;
      msg.MaxConnectionLatency = 0;
      IntPtr hQueue = IntPtr.Zero;
      int error = ConnectionManager.EstablishConnection(ref msg, ref hQueue);
      if (error != 0)
      {
        return false;
      }

      bool bRetVal = false;
      int i = 0;
      uint dwTimeout = 0;

      for(; i<5; ++i)
      {
        error = ConnectionManager.GetConnectionStatus(hQueue, ref dwTimeout);
        if (error == 0 && dwTimeout == 16 )
        {
          bRetVal = true;
          break;
        }
        System.Threading.Thread.Sleep(1000);
      }

      error = ConnectionManager.ReleaseConnection( hQueue, 0 );
	 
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
