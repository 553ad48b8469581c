using System;
using System.Runtime.InteropServices;

namespace Common
{
    /// <summary>
    /// Carries a delegate call to the hidden window's thread through a window message.
    /// </summary>
    internal class InvokeRequest
    {
        internal object sender;
        internal EventArgs eventArgs;
        internal EventHandler handler;
        internal AsyncInvokeResult asyncResult;

        internal static InvokeRequest Create(EventHandler handler, object sender, EventArgs eventArgs, AsyncInvokeResult asyncResult)
        {
            InvokeRequest request = new InvokeRequest();
            request.handler = handler;
            request.sender = sender;
            request.eventArgs = eventArgs;
            request.asyncResult = asyncResult;
            return request;
        }

        /// <summary>
        /// Creates a request and pins it behind a handle that can be passed as a message parameter.
        /// </summary>
        internal static IntPtr AllocateHandle(EventHandler handler, object sender, EventArgs eventArgs, AsyncInvokeResult asyncResult)
        {
            InvokeRequest request = Create(handler, sender, eventArgs, asyncResult);
            // The normal GCHandle keeps the request alive while only the integer handle travels
            // through the message queue; it must be freed by Unpack.
            return (IntPtr)GCHandle.Alloc(request);
        }

        internal static InvokeRequest Unpack(IntPtr handle)
        {
            return UnpackAndFree(handle, true);
        }

        /// <summary>
        /// Passing false leaves the handle allocated, so the same request could be read again but
        /// must then be freed separately.
        /// </summary>
        internal static InvokeRequest UnpackAndFree(IntPtr handle, bool free)
        {
            GCHandle gcHandle = (GCHandle)handle;
            InvokeRequest request = (InvokeRequest)gcHandle.Target;
            if (free)
            {
                gcHandle.Free();
            }
            return request;
        }
    }
}
