/*
 * Runs the application's own Win32 message loop in place of the Forms one. Run or RunWithForm
 * loops in HandleMessage until GetMessage returns zero for a quit message, then ProgramExiting
 * disposes the main form and raises Closing. The registered filters see each message before it is
 * translated and dispatched. The state is all static, so there is one loop per process.
 */
namespace Common
{
  using System;
  using System.Collections;
  using System.Runtime.CompilerServices;
  using System.Windows.Forms;

  using Cipher;
  using IMessageFilter = Interop.IMessageFilter;
  using WindowsCeApi = JalviBex.Common.PInvokeLibrary.Winuser;

  /// <summary>
  /// A class for pumping application messages.
  /// </summary>
  public class MessageLoop
  {
    /// <summary>Add a delegate to be notified when this module is about to exit.</summary>
    [MethodImpl(MethodImplOptions.Synchronized)]
    static public void RegisterClosing(EventHandler handler)
    {
      m_Closing += handler;
    }

    [MethodImpl(MethodImplOptions.Synchronized)]
    static public void UnregisterClosing(EventHandler handler)
    {
      m_Closing -= handler;
    }

    /// <summary>Returns when this module should exit.</summary>
    static public void Run()
    {
      HandleMessageLoop();
    }

    /// <summary>Returns when this module should exit.</summary>
    static public void RunWithForm(Form app)
    {
      m_MainForm = app;

      // Closing the main form posts a quit message, which ends the loop.
      app.Closed += new EventHandler(OnMainFormClosed);

      HandleMessageLoop();
    }

    /// <summary>Should be executed when this module should exit.</summary>
    static public void Quit()
    {
      WindowsCeApi.PostQuitMessage(0);
    }

    /// <summary>Handles all pending messages.</summary>
    static public void PumpMessages() 
    {
      // PeekMessage with flags 0 only checks for a message. HandleMessage then removes it with
      // GetMessage, so this returns once the queue is empty.
      while (WindowsCeApi.PeekMessage(out m_Msg, IntPtr.Zero, 0, 0, 0))
        HandleMessage();
    }

    static public void RegisterFilter(IMessageFilter handler)
    {
      m_Handlers.Add(handler);
    }

    static public void UnregisterFilter(IMessageFilter handler)
    {
      m_Handlers.Remove(handler);
    }

    static private void HandleMessageLoop()
    {
      if (m_MainForm != null) 
        m_MainForm.Visible = true;

      while (HandleMessage())
        ;

      ProgramExiting();
    }

    static private bool HandleMessage() 
    {
      if (WindowsCeApi.GetMessage(out m_Msg, IntPtr.Zero, 0, 0) == 0)
        return false;

      foreach (IMessageFilter item in m_Handlers)
      {
        Microsoft.WindowsCE.Forms.Message m;
        m = Microsoft.WindowsCE.Forms.Message.Create(m_Msg.hwnd, 
          (int) m_Msg.message, m_Msg.wParam, m_Msg.lParam);

        // The first filter that returns true consumes the message, so later filters and dispatch
        // never see it.
        if (item.PreFilterMessage(ref m) == true)
          return true;
      }

      WindowsCeApi.TranslateMessage(out m_Msg);
      WindowsCeApi.DispatchMessage(ref m_Msg);

      return true;
    }

    static private void ProgramExiting()
    {
      if (m_MainForm != null) m_MainForm.Dispose();
      // Handlers receive null for both sender and event arguments.
      if (m_Closing != null) m_Closing(null, null);

      // Passing true forces a full collection before the program exits.
      GC.GetTotalMemory(true);
    }

    static private void OnMainFormClosed(object sender, EventArgs args)
    {
      WindowsCeApi.PostQuitMessage(0);
    }

    private MessageLoop()
    {
    }

    static private EventHandler m_Closing;
    static private ArrayList m_Handlers = new ArrayList();
    static private Form m_MainForm = null;
    static private WindowsCeApi.MSG m_Msg = new WindowsCeApi.MSG();
  }
}
