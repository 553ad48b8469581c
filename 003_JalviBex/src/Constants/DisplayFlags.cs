/*
 * Bit mask constants named by bit position, meant to be combined with OR and tested with AND.
 * There is no Bit3, and each Alias constant equals the bit it follows.
 */
namespace Constants
{
	/// <summary>
	/// Display option flags.
	/// </summary>
	public class DisplayFlags
	{
		/// <summary>
		/// Each value is 1 shifted left by the number in its name, e.g. Bit10 = 1 &lt;&lt; 10 =
		/// 0x0400.
		/// </summary>
		public const uint Bit0 = 0x0001;
		public const uint Bit1 = 0x0002;
		public const uint Bit2 = 0x0004;
		public const uint Bit4 = 0x0010;
		public const uint Bit5 = 0x0020;
		public const uint Bit6 = 0x0040;
		public const uint Bit6Alias = 0x0040;
		public const uint Bit7 = 0x0080;
		public const uint Bit8 = 0x0100;
		public const uint Bit9 = 0x0200;
		public const uint Bit9Alias = 0x0200;
		public const uint Bit10 = 0x0400;
		public const uint Bit10Alias = 0x0400;
		public const uint Bit11 = 0x0800;
		public const uint Bit12 = 0x1000;
		public const uint Bit12Alias = 0x1000;
		public const uint Bit13 = 0x2000;
		public const uint Bit13Alias = 0x2000;

		private DisplayFlags()
		{
		}
	}
}
