using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Controls2;
using Crypto;

namespace Common
{
	/// <summary>
	/// Notifier of named events. Extends the functionality of Message window by
	/// allowing unsynchronized calls made to given window to be delivered properly on the window's thread.
	/// </summary>
	public class EventNotifier : IDisposable
	{
		private EventHandler m_Handler;
		private static EventNotifier m_instance;
		private IntPtr m_shutdownEvent = IntPtr.Zero;
		private IntPtr m_refreshEvent = IntPtr.Zero;
		private bool m_Shutdown = false;
		private MarshalWindow s_nmw = new MarshalWindow();
		private System.Threading.Thread m_NotifierThread;

        private EventNotifier() : base()
		{
			// No need to construct more.
		}

		/// <summary>
		/// Gets the instance of EventNotifier.
		/// </summary>
		public static EventNotifier GetInstance()
		{
			// Lazy creation is not locked, so the first call must not race with another thread.
			if (m_instance == null)
			{
				m_instance = new EventNotifier();
			}
			return m_instance;
		}

		/// <summary>
		/// Add a handler to the named event. The handler is run within NotifierThread.
		/// </summary>
		/// <param name="handler"></param>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public void AddNotified(EventHandler handler)
		{
			m_Handler += handler;
		}

		/// <summary>
		/// Remove a handler from the named event.
		/// </summary>
		/// <param name="handler"></param>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public void RemoveNotified(EventHandler handler)
		{
			m_Handler -= handler;
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			// Check to see if Dispose has already been called. 
			if (m_instance != null)
			{
				// If disposing equals true, dispose all managed 
				// and unmanaged resources. 
				if (disposing)
				{
					// Dispose managed resources.
					this.StopListening();
				}

				// Call the appropriate methods to clean up 
				// unmanaged resources here.
				// If disposing is false, 
				// only the following code is executed.
				if (m_shutdownEvent != IntPtr.Zero)
				{
					Notifications.ClearUserNotification(m_shutdownEvent);
					Kernel.CloseHandle(m_shutdownEvent);
					m_shutdownEvent = IntPtr.Zero;
				}
				if (m_refreshEvent != IntPtr.Zero)
				{
					Kernel.CloseHandle(m_refreshEvent);
					m_refreshEvent = IntPtr.Zero;
				}

				// Note that this is not thread safe.
				// Another thread could start disposing the object
				// after the managed resources are disposed,
				// but before the disposed flag is set to true.
				// If thread safety is necessary, it must be
				// implemented by the client.
				m_instance = null;

			}
		}

		// Use C# destructor syntax for finalization code.
		// This destructor will run only if the Dispose method 
		// does not get called.
		// It gives your base class the opportunity to finalize.
		// Do not provide destructors in types derived from this class.
		~EventNotifier()
		{
			// Do not re-create Dispose clean-up code here.
			// Calling Dispose(false) is optimal in terms of
			// readability and maintainability.
			Dispose(false);
		}

		/// <summary>
		/// Starts to listen to named event with given name.
		/// </summary>
		public void	Start()
		{
			// Calling Start again first closes any handles from an earlier start.
			this.ReleaseHandles();
			// Nothing is listened to while no handler has been added.
			if (this.m_Handler != null && this.m_Handler.GetInvocationList().Length > 0)
			{
				// Manual-reset event; the same name appears in the notification path below so the
				// system can signal this event.
				m_refreshEvent = Kernel.CreateEvent(IntPtr.Zero, true, false, "218DB26F32834f65894D35579014AF0F");
				
				// Have the system signal the named event through a user notification
				Notifications.NamedEventSettings namedEventSettings=new Notifications.NamedEventSettings();
                // The explicit trailing null terminates the name for the native side, because the
                // char array from ToCharArray has no terminator of its own.
                const string str="\\\\.\\Notifications\\NamedEvents\\218DB26F32834f65894D35579014AF0F"+"\0";
                unsafe
                {
                    fixed (char* strPath = &str.ToCharArray()[0])
                    {
                        namedEventSettings.cbSize = (uint)Marshal.SizeOf(namedEventSettings);
                        namedEventSettings.fFlags = 0X00000001;
                        namedEventSettings.fUser = 0X00000001;
                        namedEventSettings.pName = strPath;
                        namedEventSettings.pSecurity = null;
                        // The notification is registered while the pinned buffer is still fixed,
                        // since pName points into that buffer.
                        m_shutdownEvent = Notifications.SetUserNotification(IntPtr.Zero, ref namedEventSettings, IntPtr.Zero);
                    }
                }

				// Start the shutdown event listener thread
				System.Threading.ThreadStart myThreadDelegate=new System.Threading.ThreadStart(this.ShutdownEventNotifier);
				this.m_NotifierThread=new System.Threading.Thread(myThreadDelegate);
				this.m_NotifierThread.Start();
			}
		}

		private void StopListening()
		{
			m_Shutdown=true;
			if(this.m_refreshEvent!=IntPtr.Zero)
			{
				// Wakes the waiting thread; with m_Shutdown already set, the thread leaves its
				// loop instead of calling the handler.
				Kernel.SetEventState(m_refreshEvent,Kernel.EventSet);  // shutting down..
			}
			// Closing the handles can also make a pending wait fail, which ends the listener
			// thread.
			this.ReleaseHandles(); //we just wanna detach handles internally...
		}

		private void ShutdownEventNotifier()
		{
			while(!m_Shutdown && m_refreshEvent!=IntPtr.Zero)
			{
				// Wait indefinitely for the event.
				if(Kernel.WaitForObject(m_refreshEvent, Kernel.Infinite)!=0)
				{
					// exit...this thread...we've been detached.
					return;
				}
				if(!m_Shutdown)
				{
					if (m_Handler != null)
					{
						// Invoke is synchronous, so this thread waits until the handler has
						// finished on the window's thread.
						s_nmw.Invoke(m_Handler); //run it in the hidden window's thread
					}
					Kernel.SetEventState(m_refreshEvent, Kernel.EventReset); // signal "I've performed operation"
				}
			}
		}

		private void ReleaseHandles()
		{
			if (m_shutdownEvent != IntPtr.Zero)
			{
				Notifications.ClearUserNotification(m_shutdownEvent);
				Kernel.CloseHandle(m_shutdownEvent);
				m_shutdownEvent = IntPtr.Zero;
			}
			if (m_refreshEvent != IntPtr.Zero)
			{
				Kernel.CloseHandle(m_refreshEvent);
				m_refreshEvent = IntPtr.Zero;
			}
		}
	}

}
