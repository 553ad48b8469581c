// Stand-in for the window manager of the Windows CE device (coredll's windows and messages), on
// Mono's WinForms. libcoredll (stubs/coredll/windows.c) hands its window calls to Call below; the
// message loop functions drive Mono's own queue (internal XplatUI, reached by reflection), so forms
// paint, answer input and fire their timers while the code's loop waits. A message sent to a window
// of another thread or process runs on the thread that owns it, while the sender keeps serving what
// is sent to its own windows; processes reach each other through libcoredll's datagrams.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace Microsoft.WindowsCE.Forms
{
    internal static class DeviceWindows
    {
        // The calls of windows.c (same numbers there) and its packet kinds.
        private const int FnSend = 1, FnPost = 2, FnGet = 3, FnPeek = 4, FnTranslate = 5, FnDispatch = 6, FnQuit = 7,
            FnSetText = 8, FnShow = 9, FnMove = 10, FnActive = 11, FnGetWindow = 12, FnCapture = 13, FnForeground = 14,
            FnIsLocal = 15;
        private const int PktSend = 1, PktPost = 2, PktReply = 3;
        private const int WM_QUIT = 0x12, WM_ENTERIDLE = 0x121;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate IntPtr CallFn(int fn, IntPtr a, IntPtr b, IntPtr c, IntPtr d, IntPtr e, IntPtr f);

        [StructLayout(LayoutKind.Sequential)]
        private struct Packet
        {
            public int Kind, FromPid;
            public long CallId, Hwnd;
            public int Msg, Pad;
            public long WParam, LParam, Result;
        }

        // The device's MSG, as the code's declarations lay it out.
        [StructLayout(LayoutKind.Sequential)]
        private struct NativeMsg
        {
            public IntPtr hwnd;
            public uint message;
            public IntPtr wParam, lParam;
            public uint time;
            public int x, y;
        }

        [DllImport("coredll")] private static extern int coredll_win_init(IntPtr call);
        [DllImport("coredll")] private static extern int coredll_win_recv(out Packet p);
        [DllImport("coredll")] private static extern int coredll_win_send(int pid, ref Packet p);
        [DllImport("coredll")] private static extern int coredll_win_owner(IntPtr hwnd);
        [DllImport("coredll")] private static extern void coredll_win_register(IntPtr hwnd, string title);
        [DllImport("coredll")] private static extern void coredll_win_unregister(IntPtr hwnd);

        private sealed class ThreadState
        {
            public readonly Thread Thread = Thread.CurrentThread;
            public readonly AutoResetEvent Signal = new AutoResetEvent(false);
            public readonly Queue<Request> Inbox = new Queue<Request>();   // sent to this thread's windows
            public readonly Queue<NativeMsg> Posted = new Queue<NativeMsg>(); // posted to the thread (no window)
            public object MonoQueue;
            public bool Quit, HasPeek;
            public int ExitCode;
            public NativeMsg Peek, Last;   // the next message, and the one last returned
            public object PeekMono, LastMono;   // their Mono MSG
        }

        private sealed class Request
        {
            public IntPtr Hwnd, WParam, LParam, Result;
            public int Msg, ReplyPid;
            public long CallId;
            public volatile bool Done;
            public ThreadState Waiter;
        }

        private sealed class Window
        {
            public MessageWindow Target;
            public Control Sink;
            public ThreadState Owner;
        }

        private static readonly Assembly swf = typeof(Control).Assembly;
        private static readonly Type xplat = swf.GetType("System.Windows.Forms.XplatUI");
        private static readonly Type msgType = swf.GetType("System.Windows.Forms.MSG");
        private static readonly Type msgEnum = swf.GetType("System.Windows.Forms.Msg");
        private static readonly MethodInfo xGet = X("GetMessage", 5), xPeek = X("PeekMessage", 6), xTranslate = X("TranslateMessage", 1),
            xDispatch = X("DispatchMessage", 1), xPost = X("PostMessage", 4), xSend = X("SendMessage", 4), xStartLoop = X("StartLoop", 1),
            xGrab = X("GrabInfo", 3);
        private static readonly MethodInfo hwndObject = swf.GetType("System.Windows.Forms.Hwnd").GetMethod("ObjectFromHandle", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
        private static readonly FieldInfo fHwnd = F("hwnd"), fMessage = F("message"), fWParam = F("wParam"), fLParam = F("lParam");
        private static object driver;
        private static MethodInfo wakeup;

        [ThreadStatic] private static ThreadState current;
        private static readonly Dictionary<IntPtr, Window> windows = new Dictionary<IntPtr, Window>();
        private static readonly Dictionary<long, Request> calls = new Dictionary<long, Request>();
        private static long nextCall;
        private static readonly int pid = Process.GetCurrentProcess().Id;
        private static readonly CallFn call = Call;

        static DeviceWindows()
        {
            coredll_win_init(Marshal.GetFunctionPointerForDelegate(call));
            Thread listener = new Thread(Listen);
            listener.IsBackground = true;
            listener.Start();
        }

        // Called by libcoredll (through Mono's embedding API) when it is used before this assembly.
        internal static void Init()
        {
        }

        private static MethodInfo X(string name, int count)
        {
            return xplat.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                .First(m => m.Name == name && m.GetParameters().Length == count);
        }

        private static FieldInfo F(string name)
        {
            return msgType.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        }

        private static ThreadState Current
        {
            get { return current ?? (current = new ThreadState()); }
        }

        internal static void Add(MessageWindow target, Control sink)
        {
            lock (windows)
                windows[target.Hwnd] = new Window { Target = target, Sink = sink, Owner = Current };
        }

        internal static void Remove(IntPtr hwnd)
        {
            lock (windows)
                windows.Remove(hwnd);
            coredll_win_unregister(hwnd);
        }

        internal static void SetTitle(IntPtr hwnd, string title)
        {
            if (hwnd == IntPtr.Zero)
                return;
            if (title.Length > 0)
                coredll_win_register(hwnd, title);
            else
                coredll_win_unregister(hwnd);
        }

        private static Window Find(IntPtr hwnd)
        {
            Window w;
            lock (windows)
                windows.TryGetValue(hwnd, out w);
            return w;
        }

        private static bool IsLocal(IntPtr hwnd)
        {
            return hwnd != IntPtr.Zero && hwndObject.Invoke(null, new object[] { hwnd }) != null;
        }

        private static IntPtr Call(int fn, IntPtr a, IntPtr b, IntPtr c, IntPtr d, IntPtr e, IntPtr f)
        {
            try
            {
                switch (fn)
                {
                    case FnSend: return Send(a, (int)b, c, d);
                    case FnPost: return Post(a, (int)b, c, d) ? (IntPtr)1 : IntPtr.Zero;
                    // Only the message pointer is passed on, so GetMessage here applies no window
                    // or message-range filter, while the device's GetMessage returns only messages
                    // matching the filter it is given. PeekMessage below likewise reads only the
                    // remove bit of its flags.
                    case FnGet: return (IntPtr)GetMessage(a);
                    case FnPeek: return (IntPtr)(PeekMessage(a, ((long)b & 1) != 0) ? 1 : 0);
                    case FnTranslate: return Translate(a);
                    case FnDispatch: return Dispatch(a);
                    case FnQuit: Current.Quit = true; Current.ExitCode = (int)a; return IntPtr.Zero;
                    case FnSetText: return SetText(a, Marshal.PtrToStringAnsi(b));
                    case FnShow: return Show(a, (int)b);
                    case FnMove: return OnControl(a, ctl => ctl.Bounds = new Rectangle((int)b, (int)c, (int)d, (int)e));
                    case FnActive: return Active();
                    case FnGetWindow: return GetWindow(a, (int)b);
                    case FnCapture:
                        object[] grab = { IntPtr.Zero, false, Rectangle.Empty };
                        xGrab.Invoke(null, grab);
                        return (IntPtr)grab[0];
                    case FnForeground: return Foreground(a);
                    case FnIsLocal: return IsLocal(a) ? (IntPtr)1 : IntPtr.Zero;
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
            }
            return IntPtr.Zero;
        }

        // SendMessage: the window's procedure runs on its own thread and its result comes back.
        internal static IntPtr Send(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam)
        {
            ThreadState ts = Current;
            Window w = Find(hwnd);
            if (w != null && w.Owner != ts)
            {
                Request r = new Request { Hwnd = hwnd, Msg = msg, WParam = wParam, LParam = lParam, Waiter = ts };
                Queue(w, r);
                Wait(r, () => w.Owner.Thread.IsAlive);
                return r.Result;
            }
            if (w != null || IsLocal(hwnd))
                return Deliver(hwnd, msg, wParam, lParam);   // Mono hands its other threads' windows over itself
            int owner = coredll_win_owner(hwnd);
            if (owner == 0 || owner == pid)
                return IntPtr.Zero;
            Request rr = new Request { Waiter = ts, CallId = Interlocked.Increment(ref nextCall) };
            lock (calls)
                calls[rr.CallId] = rr;
            Packet p = new Packet { Kind = PktSend, FromPid = pid, CallId = rr.CallId, Hwnd = (long)hwnd, Msg = msg, WParam = (long)wParam, LParam = (long)lParam };
            if (coredll_win_send(owner, ref p) == 0)
                Wait(rr, () => coredll_win_owner(hwnd) != 0);
            lock (calls)
                calls.Remove(rr.CallId);
            return rr.Result;
        }

        // PostMessage: queued for the window's thread (no window: for the calling thread).
        internal static bool Post(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam)
        {
            if (hwnd == IntPtr.Zero)
            {
                Current.Posted.Enqueue(new NativeMsg { message = (uint)msg, wParam = wParam, lParam = lParam });
                return true;
            }
            if (IsLocal(hwnd))
            {
                xPost.Invoke(null, new object[] { hwnd, Enum.ToObject(msgEnum, msg), wParam, lParam });
                Wake();
                return true;
            }
            int owner = coredll_win_owner(hwnd);
            if (owner == 0 || owner == pid)
                return false;
            Packet p = new Packet { Kind = PktPost, FromPid = pid, Hwnd = (long)hwnd, Msg = msg, WParam = (long)wParam, LParam = (long)lParam };
            return coredll_win_send(owner, ref p) == 0;
        }

        private static IntPtr Deliver(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam)
        {
            return (IntPtr)xSend.Invoke(null, new object[] { hwnd, Enum.ToObject(msgEnum, msg), wParam, lParam });
        }

        // Mono's loop of the owner may sleep up to a second; this wakes it.
        private static void Wake()
        {
            if (wakeup == null)
            {
                driver = xplat.GetField("driver", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
                wakeup = driver.GetType().GetMethod("WakeupMain", BindingFlags.Instance | BindingFlags.NonPublic);
            }
            if (wakeup != null)
                wakeup.Invoke(driver, null);
        }

        // Hands a sent message to the owner: whether it waits in a SendMessage of its own or in a
        // Mono loop (the code's GetMessage, a modal dialog), it runs it there.
        private static void Queue(Window w, Request r)
        {
            lock (w.Owner.Inbox)
                w.Owner.Inbox.Enqueue(r);
            w.Owner.Signal.Set();
            try
            {
                w.Sink.BeginInvoke(new MethodInvoker(() => Drain(Current)));
            }
            catch (InvalidOperationException)
            {
            }
        }

        private static void Wait(Request r, Func<bool> alive)
        {
            ThreadState ts = r.Waiter;
            while (!r.Done)
            {
                if (!ts.Signal.WaitOne(200) && !r.Done && !alive())
                    return;
                Drain(ts);
            }
        }

        // Runs what other threads and processes sent to this thread's windows.
        private static void Drain(ThreadState ts)
        {
            while (true)
            {
                Request r;
                lock (ts.Inbox)
                {
                    if (ts.Inbox.Count == 0)
                        return;
                    r = ts.Inbox.Dequeue();
                }
                try
                {
                    r.Result = Deliver(r.Hwnd, r.Msg, r.WParam, r.LParam);
                }
                finally
                {
                    Complete(r);
                }
            }
        }

        private static void Complete(Request r)
        {
            if (r.ReplyPid != 0)
            {
                Packet p = new Packet { Kind = PktReply, FromPid = pid, CallId = r.CallId, Result = (long)r.Result };
                coredll_win_send(r.ReplyPid, ref p);
                return;
            }
            r.Done = true;
            r.Waiter.Signal.Set();
        }

        // What other processes send: their SendMessage and PostMessage, and the results of ours.
        private static void Listen()
        {
            Packet p;
            int got;
            while ((got = coredll_win_recv(out p)) >= 0)
            {
                if (got != 0)
                    continue;
                try
                {
                    IntPtr hwnd = (IntPtr)p.Hwnd;
                    if (p.Kind == PktReply)
                    {
                        Request r;
                        lock (calls)
                            calls.TryGetValue(p.CallId, out r);
                        if (r != null)
                        {
                            r.Result = (IntPtr)p.Result;
                            r.Done = true;
                            r.Waiter.Signal.Set();
                        }
                    }
                    else if (p.Kind == PktPost)
                        Post(hwnd, p.Msg, (IntPtr)p.WParam, (IntPtr)p.LParam);
                    else if (p.Kind == PktSend)
                    {
                        Request r = new Request { Hwnd = hwnd, Msg = p.Msg, WParam = (IntPtr)p.WParam, LParam = (IntPtr)p.LParam, ReplyPid = p.FromPid, CallId = p.CallId };
                        Window w = Find(hwnd);
                        if (w != null)
                            Queue(w, r);
                        else
                            Complete(r);
                    }
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex);
                }
            }
        }

        private static ThreadState Begin()
        {
            ThreadState ts = Current;
            if (ts.MonoQueue == null)
            {
                ts.MonoQueue = xStartLoop.Invoke(null, new object[] { Thread.CurrentThread });
                // Mono fires System.Windows.Forms.Timer only for a thread that runs a loop.
                Type mwf = typeof(Application).GetNestedType("MWFThread", BindingFlags.NonPublic);
                object thread = mwf.GetProperty("Current").GetValue(null, null);
                PropertyInfo context = mwf.GetProperty("Context");
                if (context.GetValue(thread, null) == null)
                    context.SetValue(thread, new ApplicationContext(), null);
            }
            return ts;
        }

        // The next message of this thread into ts.Peek, running sent messages on the way; false
        // when there is none and wait is false.
        private static bool Fetch(ThreadState ts, bool wait)
        {
            while (!ts.HasPeek)
            {
                Drain(ts);
                // Messages posted to the thread without a window are all taken before anything in
                // Mono's queue, so they can overtake window messages posted earlier. The device
                // returns posted messages in the order they were posted.
                if (ts.Posted.Count > 0)
                    ts.Peek = ts.Posted.Dequeue();
                else if (ts.Quit)
                {
                    ts.Quit = false;
                    ts.Peek = new NativeMsg { message = WM_QUIT, wParam = (IntPtr)ts.ExitCode };
                }
                else
                {
                    object[] args = wait ? new object[] { ts.MonoQueue, Activator.CreateInstance(msgType), IntPtr.Zero, 0, 0 }
                        : new object[] { ts.MonoQueue, Activator.CreateInstance(msgType), IntPtr.Zero, 0, 0, 1u };
                    bool got = (bool)(wait ? xGet : xPeek).Invoke(null, args);
                    object mono = args[1];
                    int message = Convert.ToInt32(fMessage.GetValue(mono));
                    IntPtr hwnd = (IntPtr)fHwnd.GetValue(mono);
                    if (!got && message == WM_QUIT)
                        ts.Quit = true;
                    if (!got || (message == WM_ENTERIDLE && hwnd == IntPtr.Zero))
                    {
                        if (wait || ts.Quit || ts.Inbox.Count > 0)
                            continue;
                        return false;
                    }
                    ts.Peek = new NativeMsg { hwnd = hwnd, message = (uint)message, wParam = (IntPtr)fWParam.GetValue(mono), lParam = (IntPtr)fLParam.GetValue(mono) };
                    ts.PeekMono = mono;
                }
                // The time is stamped when the message is fetched, not when it was posted as on
                // the device. The x and y fields are never set, so the cursor position always
                // reads 0,0.
                ts.Peek.time = (uint)Environment.TickCount;
                ts.HasPeek = true;
            }
            return true;
        }

        private static void Take(ThreadState ts, IntPtr pmsg)
        {
            Marshal.StructureToPtr(ts.Peek, pmsg, false);
            ts.Last = ts.Peek;
            ts.LastMono = ts.PeekMono;
            ts.PeekMono = null;
            ts.HasPeek = false;
        }

        private static int GetMessage(IntPtr pmsg)
        {
            ThreadState ts = Begin();
            Fetch(ts, true);
            Take(ts, pmsg);
            return ts.Last.message == WM_QUIT ? 0 : 1;
        }

        private static bool PeekMessage(IntPtr pmsg, bool remove)
        {
            ThreadState ts = Begin();
            if (!Fetch(ts, false))
                return false;
            if (remove)
                Take(ts, pmsg);
            else
                Marshal.StructureToPtr(ts.Peek, pmsg, false);
            return true;
        }

        // Mono's MSG for a message the code hands back (the very one it got, when unchanged).
        private static object MonoMsg(IntPtr pmsg, out NativeMsg m)
        {
            m = (NativeMsg)Marshal.PtrToStructure(pmsg, typeof(NativeMsg));
            ThreadState ts = Current;
            if (ts.LastMono != null && m.hwnd == ts.Last.hwnd && m.message == ts.Last.message && m.wParam == ts.Last.wParam && m.lParam == ts.Last.lParam)
                return ts.LastMono;
            object mono = Activator.CreateInstance(msgType);
            fHwnd.SetValue(mono, m.hwnd);
            fMessage.SetValue(mono, Enum.ToObject(msgEnum, (int)m.message));
            fWParam.SetValue(mono, m.wParam);
            fLParam.SetValue(mono, m.lParam);
            return mono;
        }

        private static IntPtr Translate(IntPtr pmsg)
        {
            NativeMsg m;
            object mono = MonoMsg(pmsg, out m);
            return (bool)xTranslate.Invoke(null, new object[] { mono }) ? (IntPtr)1 : IntPtr.Zero;
        }

        private static IntPtr Dispatch(IntPtr pmsg)
        {
            NativeMsg m;
            object mono = MonoMsg(pmsg, out m);
            if (m.hwnd == IntPtr.Zero)
                return IntPtr.Zero;
            // Keys go through the controls' preprocessing first, as Mono's own loop does (Tab, Enter, mnemonics).
            Control target = Control.FromHandle(m.hwnd);
            if (target != null && (m.message >= 0x100 && m.message <= 0x106 && m.message != 0x103))
            {
                System.Windows.Forms.Message wm = System.Windows.Forms.Message.Create(m.hwnd, (int)m.message, m.wParam, m.lParam);
                if (target.PreProcessControlMessage(ref wm) == PreProcessControlState.MessageProcessed)
                    return IntPtr.Zero;
            }
            return (IntPtr)xDispatch.Invoke(null, new object[] { mono });
        }

        // Runs action on the control's thread (at once when that is this one).
        private static IntPtr OnControl(IntPtr hwnd, Action<Control> action)
        {
            Control ctl = Control.FromHandle(hwnd);
            if (ctl == null)
                return IntPtr.Zero;
            // Another thread's control is changed later through BeginInvoke, and 1 comes back at
            // once. On the device, MoveWindow, SetWindowText and ShowWindow have done their work
            // by the time they return.
            if (ctl.InvokeRequired)
                ctl.BeginInvoke(new MethodInvoker(() => action(ctl)));
            else
                action(ctl);
            return (IntPtr)1;
        }

        private static IntPtr SetText(IntPtr hwnd, string text)
        {
            Window w = Find(hwnd);
            if (w == null)
                return OnControl(hwnd, ctl => ctl.Text = text);
            w.Target.Text = text;
            return (IntPtr)1;
        }

        private static IntPtr Show(IntPtr hwnd, int cmd)
        {
            Control ctl = Control.FromHandle(hwnd);
            bool was = ctl != null && ctl.Visible;
            OnControl(hwnd, c =>
            {
                Form form = c as Form;
                // Only 0 (SW_HIDE) and 6 (SW_MINIMIZE, forms only) are told apart; any other
                // command shows the control and restores a minimized form. The device's ShowWindow
                // acts on each command by its own meaning.
                if (cmd == 0)
                    c.Visible = false;
                else if (cmd == 6 && form != null)
                    form.WindowState = FormWindowState.Minimized;
                else
                {
                    c.Visible = true;
                    if (form != null && form.WindowState == FormWindowState.Minimized)
                        form.WindowState = FormWindowState.Normal;
                }
            });
            return was ? (IntPtr)1 : IntPtr.Zero;
        }

        private static IntPtr Active()
        {
            // With no active form this falls back to the last visible open form, where the
            // device's GetActiveWindow gives null.
            Form form = Form.ActiveForm ?? Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible);
            return form != null ? form.Handle : IntPtr.Zero;
        }

        private static IntPtr GetWindow(IntPtr hwnd, int cmd)
        {
            Control ctl = Control.FromHandle(hwnd), found = null;
            if (ctl == null)
                return IntPtr.Zero;
            // Top-level windows are ordered as Application.OpenForms lists them, which is the
            // order they were opened, not the Z order that the device's GetWindow walks.
            List<Control> siblings = ctl.Parent != null ? ctl.Parent.Controls.Cast<Control>().ToList() : Application.OpenForms.Cast<Control>().ToList();
            int i = siblings.IndexOf(ctl);
            switch (cmd)
            {
                case 0: found = siblings.FirstOrDefault(); break;
                case 1: found = siblings.LastOrDefault(); break;
                case 2: found = i >= 0 && i + 1 < siblings.Count ? siblings[i + 1] : null; break;
                case 3: found = i > 0 ? siblings[i - 1] : null; break;
                case 4: found = ctl is Form ? ((Form)ctl).Owner : null; break;
                case 5: found = ctl.Controls.Count > 0 ? ctl.Controls[0] : null; break;
            }
            return found != null && found.IsHandleCreated ? found.Handle : IntPtr.Zero;
        }

        // SetForegroundWindow(handle | 1), the device's way: the form whose handle | 1 matches.
        private static IntPtr Foreground(IntPtr hwnd)
        {
            Form form = Control.FromHandle(hwnd) as Form;
            if (form == null || form.Handle != hwnd)
                form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.IsHandleCreated && ((long)f.Handle | 1) == ((long)hwnd | 1));
            if (form == null)
                return IntPtr.Zero;
            return OnControl(form.Handle, c =>
            {
                Form f = (Form)c;
                if (f.WindowState == FormWindowState.Minimized)
                    f.WindowState = FormWindowState.Normal;
                f.BringToFront();
                f.Activate();
                // The device gives the keyboard to the window it raises; Mono without a window manager does not.
                (f.ActiveControl ?? f).Focus();
            });
        }
    }
}
