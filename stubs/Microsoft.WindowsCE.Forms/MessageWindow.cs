// Stand-in for Microsoft.WindowsCE.Forms.MessageWindow of the .NET Compact Framework: a window that
// only receives messages. Here it is a hidden Mono control owned by the creating thread, so Mono's
// own loops (the code's GetMessage loop, ShowDialog, MessageBox) dispatch to it; its Text is the
// title that FindWindow(null, title) finds from any process (DeviceWindows.cs, stubs/coredll).
using System;

namespace Microsoft.WindowsCE.Forms
{
    public class MessageWindow : IDisposable
    {
        private IntPtr hwnd;
        private string text = string.Empty;
        private readonly Sink sink;

        public MessageWindow()
        {
            sink = new Sink(this);
            hwnd = sink.Handle;
            DeviceWindows.Add(this, sink);
        }

        public IntPtr Hwnd { get { return hwnd; } }

        public string Text
        {
            get { return text; }
            set { text = value ?? string.Empty; DeviceWindows.SetTitle(hwnd, text); }
        }

        protected virtual void WndProc(ref Message m)
        {
        }

        public static void SendMessage(ref Message m)
        {
            m.Result = DeviceWindows.Send(m.HWnd, m.Msg, m.WParam, m.LParam);
        }

        public static bool PostMessage(ref Message m)
        {
            return DeviceWindows.Post(m.HWnd, m.Msg, m.WParam, m.LParam);
        }

        public void Dispose()
        {
            if (hwnd == IntPtr.Zero)
                return;
            DeviceWindows.Remove(hwnd);
            hwnd = IntPtr.Zero;
            if (sink.InvokeRequired)
                sink.BeginInvoke(new System.Windows.Forms.MethodInvoker(sink.Dispose));
            else
                sink.Dispose();
        }

        // The Mono window: user messages (WM_USER and up) go to the MessageWindow's WndProc.
        private sealed class Sink : System.Windows.Forms.Control
        {
            private readonly MessageWindow owner;

            internal Sink(MessageWindow owner)
            {
                this.owner = owner;
                Visible = false;
            }

            protected override void WndProc(ref System.Windows.Forms.Message m)
            {
                if (m.Msg < 0x400)
                {
                    base.WndProc(ref m);
                    return;
                }
                Message cm = Message.Create(m.HWnd, m.Msg, m.WParam, m.LParam);
                owner.WndProc(ref cm);
                m.Result = cm.Result;
            }
        }
    }
}
