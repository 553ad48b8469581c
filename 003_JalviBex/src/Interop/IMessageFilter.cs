/*
 * Three explicit result codes, 0 to 2, and a device-message prefilter interface.
 */
namespace Interop
{
	public enum ResultCode
	{
		SessionManager = 0,
		Warning = 1,
		Failure = 2
	}

	public interface IMessageFilter
	{
		bool PreFilterMessage(ref Microsoft.WindowsCE.Forms.Message message);
	}
}
