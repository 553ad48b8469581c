/*
 * Implements IAsyncResult for calls queued to the hidden window. The window's thread calls
 * Complete after the handler has run, which sets the completed flag and signals the event that
 * callers wait on.
 */
using System;
using System.Threading;

namespace Common
{
    /// <summary>
    /// Result of an asynchronous call made through the hidden window.
    /// </summary>
    internal class AsyncInvokeResult : IAsyncResult
    {
        internal object asyncState = null;
        internal ManualResetEvent waitEvent = null;
        internal bool completedSynchronously = false;
        internal bool completed = false;

        internal AsyncInvokeResult(object state)
        {
            asyncState = state;
            // The event starts unsignalled. Because it is manual-reset, it stays signalled after
            // Complete, so waiters that arrive early or late are all released.
            waitEvent = new ManualResetEvent(false);
        }

        internal void Complete()
        {
            this.completed = true;
            waitEvent.Set();
        }

        public object AsyncState
        {
            get { return asyncState; }
        }

        public WaitHandle AsyncWaitHandle
        {
            get { return waitEvent; }
        }

        public bool CompletedSynchronously
        {
            get { return completedSynchronously; }
        }

        public bool IsCompleted
        {
            get { return this.completed; }
        }
    }
}
