// Stand-in for Microsoft.WindowsCE.Forms.MessageWindow of the .NET Compact Framework: a window that
// only receives messages. Delivery goes through the device stand-in (stubs/coredll).
using System;

namespace Microsoft.WindowsCE.Forms
{
    public class MessageWindow : IDisposable
    {
        private IntPtr hwnd;
        private string text = string.Empty;

        public IntPtr Hwnd { get { return hwnd; } }

        public string Text { get { return text; } set { text = value; } }

        protected virtual void WndProc(ref Message m)
        {
        }

        public static void SendMessage(ref Message m)
        {
        }

        public static bool PostMessage(ref Message m)
        {
            return false;
        }

        public void Dispose()
        {
        }
    }
}
