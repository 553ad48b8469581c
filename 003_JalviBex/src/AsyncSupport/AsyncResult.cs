/*
 * Implements IAsyncResult over a manual-reset event. The constructor stores the caller's state
 * object, and MarkCompleted sets the completed flag before it signals the event, so IsCompleted is
 * already true when a wait on AsyncWaitHandle returns.
 */
#region
using System;
using System.Threading;
#endregion
namespace AsyncSupport
{
    internal class AsyncResult : IAsyncResult
    {
        internal Object State = null;
	internal ManualResetEvent CompletionEvent = null;
	/// <summary>
	/// Nothing in this class sets this, so it stays false unless other code assigns it.
	/// </summary>
	internal Boolean SynchronousCompletion = false;
	internal Boolean Completed = false;

	internal AsyncResult(Object state)
	{
	    State = state;
	    CompletionEvent = new ManualResetEvent(false);
	}

	internal void MarkCompleted()
	{
	    Completed = true;
	    CompletionEvent.Set();
	}

	public Object AsyncState
	{
	    get
	    {
		return State;
	    }
	}

	public WaitHandle AsyncWaitHandle
	{
	    get
	    {
		return CompletionEvent;
	    }
	}

	public Boolean CompletedSynchronously
	{
	    get
	    {
		return SynchronousCompletion;
	    }
	}

	public Boolean IsCompleted
	{
	    get
	    {
		return Completed;
	    }
	}
    }
}
