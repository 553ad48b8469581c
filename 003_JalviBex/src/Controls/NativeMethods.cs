/*
 * Declares Windows CE system calls imported from coredll. They cover message loops, finding and
 * moving windows, device contexts, icons and mouse-move points. The class also holds bit flags,
 * masks and numeric codes for callers to pass. The private constructor blocks instances from
 * outside, so callers reach members through the type name.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Controls
{
    public class NativeMethods
    {
        /// <summary>
        /// Single-bit values, each double the one before, so they can be combined with bitwise OR
        /// and tested with AND.
        /// </summary>
        public const ushort FlagOne = 0x0001;
        public const ushort FlagTwo = 0x0002;
        public const ushort FlagFour = 0x0004;
        public const ushort FlagEight = 0x0008;
        public const ushort FlagSixteen = 0x0010;
        public const ushort FlagThirtyTwo = 0x0020;
        public const ushort FlagSixtyFour = 0x0040;

        /// <summary>
        /// Masks built from the flags: MaskSix is 0x2 | 0x4 = 0x6 and MaskSeven adds 0x1 for 0x7;
        /// MaskSixtyThree spans FlagOne through FlagThirtyTwo and MaskOneTwentySeven also takes in
        /// FlagSixtyFour.
        /// </summary>
        public const ushort MaskSix = (FlagTwo | FlagFour);
        public const ushort MaskSeven = (FlagOne | FlagTwo | FlagFour);
        public const ushort MaskSixtyThree = 0x003F;
        public const ushort MaskOneTwentySeven = 0x007F;

        public const uint LargeCode = 222;

        public const int ModeZero = 0;
        public const int ModeOne = 1;
        public const int ModeFour = 4;
        public const int ModeFive = 5;
        public const int ModeSix = 6;
        public const int ModeEight = 8;

        //
        // Window Access
        //
        [DllImport("coredll")]
        public static extern int GetWindowThreadProcessId(IntPtr hwnd, ref uint pUint);

        /// <summary>
        /// SendMessage waits until the target window's procedure has handled the message, whereas
        /// PostMessage only queues it and returns.
        /// </summary>
        [DllImport("coredll")]
        public static extern int SendMessage(IntPtr hWnd, uint msg, uint wParam, uint lParam);
        [DllImport("coredll")]
        public static extern int PostMessage(IntPtr hWnd, uint msg, uint wParam, uint lParam);
        /// <summary>
        /// PeekMessage fills pMsg without blocking and, depending on removeMsg, may leave the
        /// message queued; GetMessageW blocks until a message arrives and returns zero on a quit
        /// message.
        /// </summary>
        [DllImport("coredll")]
        public static extern bool PeekMessage(out NativeMessage pMsg, IntPtr hWnd, uint msgMin, uint msgMax, uint removeMsg);
        [DllImport("coredll")]
        public static extern int GetMessageW(out NativeMessage pMsg, IntPtr hWnd, uint wMsgFilterMin, uint wMsgFilterMax);

        [DllImport("coredll")]
        public static extern bool TranslateMessage(out NativeMessage pMsg);
        [DllImport("coredll")]
        public static extern int DispatchMessage(ref NativeMessage pMsg);
        [DllImport("coredll")]
        public static extern void PostQuitMessage(int nExitCode);

        [DllImport("coredll")]
        public static extern IntPtr GetActiveWindow();
        [DllImport("coredll")]
        public static extern IntPtr GetWindow(IntPtr hWnd, WindowRelation gwCode);
        [DllImport("coredll")]
        public static extern IntPtr GetCapture();

        [DllImport("coredll")]
        public static extern bool MoveWindow(IntPtr hWnd, int x, int y, int width, int height, bool repaint);

        [DllImport("coredll")]
        public static extern IntPtr FindWindow(string pClassName, string pWindowName);
        /// <summary>
        /// Takes the window name as a pointer so a caller can pass IntPtr.Zero and match on the
        /// class name alone.
        /// </summary>
        [DllImport("coredll", EntryPoint = "FindWindowW")]
        public extern static IntPtr FindWindowW(string pClassName, IntPtr pWindowName);

        /// <summary>
        /// The compiler picks this IntPtr overload or the uint one above by argument types; this
        /// one reports success as a bool.
        /// </summary>
        [DllImport("coredll")]
        public static extern bool PostMessage(IntPtr hWnd, uint msgCode, IntPtr wParam, IntPtr lParam);

        [DllImport("coredll")]
        public static extern IntPtr ShowWindow(IntPtr wnd, int command);
        [DllImport("coredll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);
        
        [DllImport("coredll")]
        public static extern int SetWindowText(IntPtr hWnd, string pString);

        //
        // Drawing Access
        //
        [DllImport("coredll")]
        public static extern IntPtr GetDC(IntPtr hwnd);
        /// <summary>
        /// Each device context taken with GetDC should be handed back with ReleaseDC for the same
        /// window.
        /// </summary>
        [DllImport("coredll")]
        public static extern bool ReleaseDC(IntPtr hwnd, IntPtr hdc);

        [DllImport("coredll")]
        public static extern bool DrawIconEx(IntPtr hdc, int XLeft, int YLeft, IntPtr iconAndMask,
            int width, int height, uint istep, int hbrFlickerFreeDraw, DrawIconFlags diFlags);
        [DllImport("coredll.dll")]
        public static extern IntPtr LoadIcon(IntPtr instance, string pIconName);
        [DllImport("coredll")]
        public static extern bool DestroyIcon(IntPtr icon);

        /// <summary>
        /// Normal combines both bits, 2 | 1 = 3, so image and mask are drawn together.
        /// </summary>
        public enum DrawIconFlags
        {
            DiImage = 1 << 1,
            DiMask = 1 << 0,
            Normal = DiImage | DiMask,
        }

        /// <summary>
        /// Struct fields use sequential layout by default, so this order must match the native
        /// message record the imports fill in.
        /// </summary>
        public struct NativeMessage
        {
            public IntPtr Hwnd;
            public uint Message;
            public IntPtr WParam;
            public IntPtr LParam;
            public uint Time;
            public int PointX;
            public int PointY;
        }

        public ushort DefaultState = 0;
        public ushort ActiveState = 1;
        public ushort PendingState = 2;

        public enum WindowRelation
        {
            GwHwndFirst = 0,
            GwHwndLast = 1,
            GwChild = 5,
            GwOwner = 4,
            GwHwndPrev = 3,
            GwHwndNext = 2,
        }

        //
        // Misc
        // 

        [DllImport("coredll.dll", SetLastError = false)]
        public static extern bool GetMouseMovePoints(Point[] pPointBuffer, uint bufferPoints, ref uint pCopiedPoints);

        private NativeMethods() { }
    }
}
