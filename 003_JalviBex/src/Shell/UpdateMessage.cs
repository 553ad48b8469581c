/*
 * Windows message numbers used between the updater and its client window, numbered upward from
 * 0x401, one above Base (0x400).
 */
namespace Shell {
	// Messages exchanged with the update client
	public class UpdateMessage {

		public const int Completed = 0x401;
		public const int Cancelled = 0x402;
		public const int Failed = 0x403;
		public const int Step = 0x404;
		public const int ApplyUpdate = 0x405;
		public const int Progress = 0x406;
		public const int Restarted = 0x407;
		public const int UpdateDone = 0x408;
		public const int ShowUserInterface = 0x409;

		private const int Base = 0x400;

		private UpdateMessage() {
		}
	}
}
