/*
 * Filters window messages for the host. Message 786 returns whatever host.ProcessMessage returns,
 * 32769 shows the UI and returns true, and every other message returns false.
 */
namespace JalviBex.Mobile.AntiVirus
{
	using Message = Microsoft.WindowsCE.Forms.Message;
	using Common;

	public class MessageHook : Interop.IMessageFilter
	{
		private IAntiVirusHost host;

		public MessageHook(IAntiVirusHost host)
		{
			this.host = host;
		}

		public bool PreFilterMessage(ref Message message)
		{
			int msg = message.Msg;
			switch (msg)
			{
			case 786:
				return this.host.ProcessMessage(ref message);
			case 1023:
				break;
			default:
				if (msg == 32769)
				{
					this.host.ShowUi();
					return true;
				}
				break;
			}
			return false;
		}
	}
}
