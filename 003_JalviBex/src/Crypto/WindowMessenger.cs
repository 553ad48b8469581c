/*
 * Runs event handlers on the thread that owns this message window by packing handler, sender and
 * arguments into a handle sent as a private message's lParam. WndProc unpacks and runs it, then
 * marks any async result completed.
 */
using System;
using Microsoft.WindowsCE.Forms;

namespace Crypto
{
    public class WindowMessenger : MessageWindow
    {
        public const int InvokeMessageId = 0x401;

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);

            if (m.Msg == InvokeMessageId)
            {
                Controls.HandlerState invoke = Controls.HandlerState.FromHandle(m.LParam);
                invoke.handler(invoke.state, invoke.args);

                if (invoke.context != null)
                    invoke.context.MarkCompleted();
            }
        }

        public void Invoke(EventHandler eventHandler)
        {
            Invoke(eventHandler, null, EventArgs.Empty);
        }

        public void Invoke(EventHandler eventHandler, object sender, EventArgs e)
        {
            IntPtr ptr = Controls.HandlerState.CreateHandle(eventHandler, sender, e, null);
            // SendMessage blocks until WndProc has run the handler, so no completion context is
            // needed.
            Controls.NativeMethods.SendMessage(this.Hwnd, InvokeMessageId, 0, (uint)(int)ptr);
        }

        public IAsyncResult BeginInvoke(EventHandler eventHandler)
        {
            return BeginInvokeWithState(eventHandler, null, EventArgs.Empty);
        }

        public IAsyncResult BeginInvokeWithState(EventHandler eventHandler, object sender, EventArgs e)
        {
            AsyncSupport.AsyncResult async = new AsyncSupport.AsyncResult(null);

            IntPtr ptr = Controls.HandlerState.CreateHandle(eventHandler, sender, e, async);
            // PostMessage returns at once; callers learn of completion through the result WndProc
            // marks.
            Controls.NativeMethods.PostMessage(this.Hwnd, InvokeMessageId, 0, (uint)(int)ptr);

            return async;
        }


    }
}
