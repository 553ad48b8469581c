// Stand-in for Microsoft.WindowsCE.Forms.Message of the .NET Compact Framework: a window message.
using System;

namespace Microsoft.WindowsCE.Forms
{
    public struct Message
    {
        private IntPtr hWnd;
        private int msg;
        private IntPtr wParam;
        private IntPtr lParam;
        private IntPtr result;

        /// <summary>
        /// Read-only here; the Compact Framework's Message also has setters for these four.
        /// </summary>
        public IntPtr HWnd { get { return hWnd; } }
        public int Msg { get { return msg; } }
        public IntPtr WParam { get { return wParam; } }
        public IntPtr LParam { get { return lParam; } }
        public IntPtr Result { get { return result; } set { result = value; } }

        public static Message Create(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam)
        {
            Message m = new Message();
            m.hWnd = hWnd;
            m.msg = msg;
            m.wParam = wParam;
            m.lParam = lParam;
            return m;
        }
    }
}
