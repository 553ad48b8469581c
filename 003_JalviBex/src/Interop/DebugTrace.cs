/*
 * Debug logging entry points whose bodies are empty. Conditional("DEBUG") removes every call,
 * argument evaluation included, from callers compiled without DEBUG, and even in DEBUG builds the
 * calls do nothing. The level fields map error, warning and info to 0, 1 and 2.
 */
namespace Interop
{
	using System.Windows.Forms;
	using System.Diagnostics;

	/// <summary>
	/// Class for debugging utilities.
	/// </summary>
	public class DebugTrace
	{	
		[Conditional("DEBUG")]
		public static void Assert(bool condition)
		{
		}

		[Conditional("DEBUG")]
		public static void Print(string message)
		{
		}

		[Conditional("DEBUG")]
		public static void Flush()
		{
		}

		[Conditional("DEBUG")]
		public static void Reset()
		{
		}

		[Conditional("DEBUG")]
		public static void Log(string message)
		{
		}

		[Conditional("DEBUG")]
		public static void TraceFormat(int level, string category, string message)
		{
		}

		[Conditional("DEBUG")]
		public static void TraceObject(int level, object source, string message)
		{
		}

		[Conditional("DEBUG")]
		public static void PrintFormat(string format, params object[] args)
		{
		}

		[Conditional("DEBUG")]
		public static void TraceFormatArgs(int level, string category, string format, params object[] args)
		{
		}

		[Conditional("DEBUG")]
		public static void TraceObjectArgs(int level, object source, string format, params object[] args)
		{
		}

		private DebugTrace()
		{
		}
		
		/// <summary>
		/// These are static fields rather than constants, so they can be changed at run time.
		/// </summary>
		public static int ErrorLevel = 0;
		public static int WarningLevel = 1;
		public static int InfoLevel = 2;
	}
}
