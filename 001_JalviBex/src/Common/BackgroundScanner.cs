/*
 * Runs one background thread that polls until a network connection can be set up and reports
 * success to the registered handlers. GetInstance creates the single instance, whose constructor
 * makes two native events. StartScan stops any earlier thread and then starts Listen. Listen calls
 * IsSystemReady between timed waits on the stop event, and signals the stopped event when it
 * finishes. StopScan signals the stop event and waits for the stopped event, so StartScan,
 * StopScan and ReleaseResources all depend on that pair of events.
 */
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
      // No locking here, so two threads calling this at the same moment could each construct an
      // instance.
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
      // Auto-reset and unsignaled. Setting it wakes the Listen wait early, and the next wait then
      // resets it.
      m_hevEventStop = Kernel.CreateEvent(IntPtr.Zero, false, false, null); // Create a non signaled unnamed event
      // Starts signaled, so a StopScan before any StartScan returns true at once. StartScan resets
      // it and Listen sets it again on exit.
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
        // The finalizer passes false and skips StopScan, so only the handles are closed on that
        // path.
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
      // StopScan returns false when the previous thread has not signaled within 3000 ms. The new
      // scan is then not started.
      if (StopScan() == false) //Previous listening thread was not stopped!
        return;

      m_dwTimeWaitms = dwTimeWait;
      ThreadStart tsStart = new ThreadStart(Listen); //Create thread start delegate

      m_Thread = new Thread(tsStart); // Create thread object
      m_bShouldStop = false;

      // Reset before Start, so a StopScan that arrives once the thread is running waits for this
      // thread and does not see the old signal.
      Kernel.SetEventState(m_hevEventStopped, Kernel.EventReset);
      m_Thread.Start(); //Start the thread
    }


    public bool StopScan()
    {
      m_bShouldStop = true;
      if (m_hevEventStop != IntPtr.Zero)
        Kernel.SetEventState(m_hevEventStop, Kernel.EventSet);


      // A single IsSystemReady call can sleep for about five seconds, so a stop that arrives
      // during it can outlast this wait and return false.
      uint dwReturn = Kernel.WaitForObject(m_hevEventStopped, 3000 );
      if (dwReturn == Kernel.WaitTimeout)
        return false;

      return true;
    }

    private void Listen()
    {
      while (m_bShouldStop == false)
      {
        if ( IsSystemReady() )
        {
          // Handlers are notified at most once per scan, because the loop ends after the first
          // successful check.
          m_Event.Invoke(m_Handler);
          break;
        }
        // The timeout sets the interval between polls. A set stop event cuts it short, and the
        // loop test then sees m_bShouldStop.
        Kernel.WaitForObject(m_hevEventStop, m_dwTimeWaitms );
      }
	    
      // Indicate that the thread was stopped
      Kernel.SetEventState(m_hevEventStopped, Kernel.EventSet);
    }


    public static bool IsSystemReady() 
    {
      ConnectionManager.ConnectionInfo connectionInfo;

      connectionInfo = new ConnectionManager.ConnectionInfo();
      connectionInfo.Size = (uint) Marshal.SizeOf(connectionInfo);
      connectionInfo.Params = ConnectionManager.ParamGuidDestNet;
      connectionInfo.Flags = ConnectionManager.FlagProxyHttp;
      connectionInfo.Priority = 8;
      connectionInfo.Exclusive = 0;
      connectionInfo.Disabled = 0;
      connectionInfo.DestinationNetwork = ConnectionManager.ProxyGuid;
      connectionInfo.WindowHandle = IntPtr.Zero;
      connectionInfo.Message = 0;
      connectionInfo.LParam = IntPtr.Zero;
      connectionInfo.MaxCost = 0;
      connectionInfo.MinReceiveBandwidth = 0;
      connectionInfo.MaxConnectionLatency = 0;
      IntPtr connection = IntPtr.Zero;
      // A nonzero error returns false at once, before any status polling.
      int error = ConnectionManager.EstablishConnection(ref connectionInfo, ref connection);
      if (error != 0)
      {
        return false;
      }

      bool connected = false;
      int i = 0;
      uint status = 0;

      // Checks at most five times, one second apart, so a connection that is not connected within
      // about five seconds counts as not ready.
      for(; i<5; ++i)
      {
        error = ConnectionManager.GetConnectionStatus(connection, ref status);
        if (error == 0 && status == ConnectionManager.StatusConnected )
        {
          connected = true;
          break;
        }
        System.Threading.Thread.Sleep(1000);
      }

      // The connection is released whatever the result. Its return value is not checked.
      error = ConnectionManager.ReleaseConnection( connection, 0 );
	 
      return connected;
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
