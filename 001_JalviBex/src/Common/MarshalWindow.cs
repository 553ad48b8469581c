/*
 * Runs delegates on the thread that owns a hidden message window. Each call wraps the handler,
 * sender and arguments in a GCHandle-backed InvokeRequest and passes that handle as the message's
 * LParam; WndProc then unpacks, frees and invokes it. Invoke waits through SendMessage until the
 * handler has run. BeginInvoke posts the message and returns an AsyncInvokeResult, which WndProc
 * completes after the handler returns.
 */
using System;
using Common;
using Cipher;
using NativeMethods = JalviBex.Common.PInvokeLibrary.Winuser;

namespace Common
{
    /// <summary>
    /// Provides a hidden window for inter-process communication.
    /// </summary>
    public class MarshalWindow : Microsoft.WindowsCE.Forms.MessageWindow
    {
        /// <summary>
        /// User message id announcing a new event to window.
        /// </summary>
        public const int InvokeMessage = 0x0401; // WM_USER + 1;

        /// <summary>
        /// Handles incoming messages.
        /// </summary>
        protected override void WndProc(ref Microsoft.WindowsCE.Forms.Message msg)
        {
            base.WndProc(ref msg);

            if (msg.Msg == InvokeMessage)
            {
                // Unpack frees the GCHandle, so each request must reach this point exactly once; a
                // message that is never handled keeps its request alive.
                InvokeRequest arg = InvokeRequest.Unpack(msg.LParam);
                arg.handler(arg.sender, arg.eventArgs);

                if (arg.asyncResult != null)
                {
                    arg.asyncResult.Complete();
                }
            }
        }

        public void Invoke(System.EventHandler d)
        {
            InvokeWithArgs(d, null, System.EventArgs.Empty);
        }

        public void InvokeWithArgs(System.EventHandler d, object obj, System.EventArgs e)
        {
            IntPtr lParam = InvokeRequest.AllocateHandle(d, obj, e, null);
            // No AsyncInvokeResult is attached because SendMessage returns only after WndProc has
            // handled the message.
            NativeMethods.SendMessage(base.Hwnd, InvokeMessage, 0, (uint)lParam);
        }

        public System.IAsyncResult BeginInvoke(System.EventHandler d)
        {
            return BeginInvokeWithArgs(d, null, System.EventArgs.Empty);
        }

        public System.IAsyncResult BeginInvokeWithArgs(System.EventHandler d, object obj, System.EventArgs e)
        {
            AsyncInvokeResult ret = new AsyncInvokeResult(null);
            IntPtr lParam = InvokeRequest.AllocateHandle(d, obj, e, ret);
            NativeMethods.PostMessage(base.Hwnd, InvokeMessage, 0, (uint)lParam);
            return ret;
        }

    }
}
