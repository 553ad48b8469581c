/*
 * Bundles an event handler, its state object, its EventArgs and an AsyncResult so they can pass
 * through native code as one IntPtr. CreateHandle wraps the bundle in a GCHandle, and FromHandle
 * turns the IntPtr back into the object, freeing the handle by default. Each handle should
 * therefore be read with freeing exactly once.
 */
namespace Controls
{
	using System;

	/// <summary>
	/// Utility class for asynchronous processes.
	/// </summary>
	internal class HandlerState
	{
		internal object state;
		internal EventArgs args;
		internal EventHandler handler;
		internal global::AsyncSupport.AsyncResult context;

		internal static HandlerState Create(EventHandler handler,object state,EventArgs args,global::AsyncSupport.AsyncResult context)
		{
			HandlerState result = new HandlerState();
			result.handler = handler;
			result.state = state;
			result.args = args;
			result.context = context;
			return result;
		}
		
		internal static IntPtr CreateHandle(EventHandler handler,object state,EventArgs args,global::AsyncSupport.AsyncResult context)
		{
			HandlerState result = Create(handler,state,args,context);
			// GCHandle.Alloc keeps the object alive while only native code holds the IntPtr. The
			// handle stays allocated until FromHandle frees it.
			return (IntPtr)System.Runtime.InteropServices.GCHandle.Alloc(result);
		}

		/// <summary>
		/// This overload frees the handle, so the same IntPtr must not be converted again
		/// afterwards.
		/// </summary>
		internal static HandlerState FromHandle(IntPtr handle) {return FromHandle(handle,true);}

		internal static HandlerState FromHandle(IntPtr handle,bool free)
		{
			System.Runtime.InteropServices.GCHandle gcHandle = (System.Runtime.InteropServices.GCHandle)handle;
			HandlerState result = (HandlerState)gcHandle.Target;
			// Passing false leaves the handle allocated so the IntPtr can be read again. The
			// caller must free it later, or the object is never collected.
			if(free) {gcHandle.Free();}
			return result;
		}
	}
}
