/*
 * Declares constants, enums, the MSG struct and P/Invoke signatures for window and message
 * functions in coredll. They cover peeking at or running a message loop, sending and posting
 * messages, finding, showing and moving windows, and drawing icons on a device context. The
 * activation and subscription forms get their own window handle by taking mouse capture and
 * reading it back through GetCapture. No state is kept, and the private constructor blocks
 * instances.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;

namespace JalviBex.Common.PInvokeLibrary
{
    public class Winuser
    {
        // Queue status flags for the GetQueueStatus and MsgWaitForMultipleObjects functions.
        public const ushort QS_KEY = 0x0001;
        public const ushort QS_MOUSEMOVE = 0x0002;
        public const ushort QS_MOUSEBUTTON = 0x0004;
        public const ushort QS_POSTMESSAGE = 0x0008;
        public const ushort QS_TIMER = 0x0010;
        public const ushort QS_PAINT = 0x0020;
        public const ushort QS_SENDMESSAGE = 0x0040;
        /// <summary>
        /// The combined masks fold the single bits: QS_MOUSE is 2|4 = 0x6, QS_INPUT is 0x6|0x1 =
        /// 0x7, QS_ALLEVENTS is 0x7|0x8|0x10|0x20 = 0x3F, and QS_ALLINPUT adds QS_SENDMESSAGE to
        /// give 0x7F.
        /// </summary>
        public const ushort QS_MOUSE = (QS_MOUSEMOVE | QS_MOUSEBUTTON);
        public const ushort QS_INPUT = (QS_MOUSE | QS_KEY);
        public const ushort QS_ALLEVENTS = (QS_INPUT | QS_POSTMESSAGE | QS_TIMER | QS_PAINT);
        public const ushort QS_ALLINPUT = (QS_INPUT | QS_POSTMESSAGE | QS_TIMER | QS_PAINT | QS_SENDMESSAGE);

        // Message Constants
        public const ushort PM_NOREMOVE = 0x0000;
        /// <summary>
        /// Passed as wRemoveMsg to PeekMessage. PM_REMOVE takes the message off the queue,
        /// PM_NOREMOVE leaves it there, and PM_NOYIELD can be ORed with either.
        /// </summary>
        public const ushort PM_REMOVE = 0x0001;
        public const ushort PM_NOYIELD = 0x0002;
        public const uint EM_SETINPUTMODE = 0x00de;

        /// <summary>
        /// Values for the nCmd argument of GetWindow, which pick the window relative to hWnd that
        /// is returned.
        /// </summary>
        public enum GW : int
        {
            HWNDFIRST = 0,
            HWNDLAST = 1,
            HWNDNEXT = 2,
            HWNDPREV = 3,
            OWNER = 4,
            CHILD = 5
        }

        // ShowWindow() Commands

        public const int SW_HIDE = 0;
        public const int SW_SHOWNORMAL = 1;
        public const int SW_SHOWNOACTIVATE = 4;
        public const int SW_SHOW = 5;
        public const int SW_MINIMIZE = 6;
        public const int SW_SHOWNA = 8;
        
        /// <summary>
        /// Field order must match the native MSG record, with the point split into pt_x and pt_y,
        /// so the fields must not be reordered.
        /// </summary>
        public struct MSG
        {
            public IntPtr hwnd;
            public System.UInt32 message;
            public IntPtr wParam;
            public IntPtr lParam;
            public System.UInt32 time;
            public Int32 pt_x;
            public Int32 pt_y;
        }

        public enum DI_Flags : int
        {
            DI_MASK = 0x0001,
            DI_IMAGE = 0x0002,
            /// <summary>
            /// DI_NORMAL is 3, which draws both the mask and the image of the icon.
            /// </summary>
            DI_NORMAL = (DI_MASK | DI_IMAGE)
        }

        [DllImport("coredll")]
        public static extern Int32 GetWindowThreadProcessId(IntPtr hWnd, ref UInt32 lpdwProcessId);
        [DllImport("coredll")]
        public static extern Int32 SendMessage(IntPtr hWnd, UInt32 msg, UInt32 wParam, UInt32 lParam);
        [DllImport("coredll")]
        public static extern Int32 PostMessage(IntPtr hWnd, UInt32 msg, UInt32 wParam, UInt32 lParam);
        [DllImport("coredll")]
        public static extern bool PeekMessage(out MSG lpMsg, IntPtr hWnd, UInt32 wMsgFilterMin, UInt32 wMsgFilterMax, UInt32 wRemoveMsg);
        [DllImport("coredll", EntryPoint = "GetMessageW")]
        public static extern int GetMessage(out MSG lpMsg, IntPtr hWnd, uint wMsgFilterMin, uint wMsgFilterMax);
        [DllImport("coredll")]
        public static extern bool TranslateMessage(out MSG lpMsg);
        [DllImport("coredll")]
        public static extern int DispatchMessage(ref MSG lpMsg);
        [DllImport("coredll")]
        public static extern void PostQuitMessage(int nExitCode);
        [DllImport("coredll")]
        public static extern IntPtr GetActiveWindow();
        [DllImport("coredll")]
        public static extern IntPtr GetWindow(IntPtr hWnd, GW nCmd);
		[DllImport("coredll")]
		public static extern IntPtr GetCapture();
		[DllImport("coredll")]
		public static extern bool MoveWindow(IntPtr hWnd, Int32 X, Int32 Y, Int32 nWidth, Int32 nHeight, Boolean bRepaint);

        #region FindWindowApi implementation
        [DllImport("coredll", EntryPoint = "FindWindow")]
        public static extern IntPtr FindWindow(string className, string wndName);
        [DllImport("coredll", EntryPoint = "FindWindowW")]
        public static extern IntPtr FindWindow(string className, IntPtr wndName);
        [DllImport("coredll", EntryPoint = "PostMessage")]
        public static extern bool PostMessage(IntPtr hWnd, System.UInt32 Msg, IntPtr wParam, IntPtr lParam);
        [DllImport("coredll")]
        public static extern IntPtr ShowWindow(IntPtr hWnd, Int32 cmd);
        [DllImport("coredll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);
        [DllImport("coredll")]
        public static extern Int32 SetWindowText(IntPtr hWnd, string windowName);

        [DllImport("coredll")]
        public static extern IntPtr GetDC(IntPtr hWnd);
        [DllImport("coredll")]
        public static extern bool ReleaseDC(IntPtr hWnd, IntPtr hDC);
        [DllImport("coredll")]
        public static extern bool DrawIconEx(IntPtr hdc, int xLeft, int yTop, IntPtr hIcon, int cxWidth, int cyWidth, uint istepIfAniCur, int hbrFlickerFreeDraw, Winuser.DI_Flags diFlags);
        [DllImport("coredll.dll")]
        public static extern IntPtr LoadIcon(IntPtr hInst, string iconName);

        [DllImport("coredll")]
        public static extern bool DestroyIcon(IntPtr hIcon);
        [DllImport("coredll.dll")]
        public static extern bool GetMouseMovePoints(Point[] pptBuf, uint nBufPoints, ref uint pnPointsRetrieved);
        #endregion

        private Winuser() { }
    }
}
