/*
 * Window message ids. User starts the range for application-defined messages, e.g. User + 1 =
 * 0x401.
 */
namespace Interop
{
	/// <summary>
	/// Utilities for message extensions.
	/// </summary>
	public class WindowMessages
	{
		public const int User = 0x400;

		public const int Command = 0x111;
		public const int LeftButtonDown = 0x201;
		public const int Close = 0x10;
		public const int Help = 0x53;

		private WindowMessages()
		{
		}
	}
}
