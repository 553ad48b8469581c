using Microsoft.WindowsCE.Forms;
using Interop;


/**
 *
 * The message handler for foreground instance used in communicating with an update client
 *
 **/
namespace JalviBex.Mobile.AntiVirus.Updater
{
	public class ForegroundMessageFilter : IMessageFilter
	{
		private UpdateService service;

		public ForegroundMessageFilter(UpdateService updater)
		{
			service = updater;
		}

		/// <summary>
		/// Handles only message 32769 (0x8001), which brings the interface to the front; returning
		/// true consumes it, and every other message is passed on.
		/// </summary>
		public bool PreFilterMessage(ref Message msg)
		{
			switch (msg.Msg)
			{

				// used to bring the user interface to the foreground
				case 32769:
					service.ShowUserInterface();
					return true;
			}

			return false;
		}
	}
}
