namespace Common
{
  using System.Diagnostics;

  /// <summary>Debug trace hooks; calls to them are compiled in debug builds only.</summary>
  public class DebugLog
  {
    /// <summary>
    /// Conditional("DEBUG") drops each call at any call site compiled without DEBUG defined.
    /// Arguments are then not evaluated either.
    /// </summary>
    [Conditional("DEBUG")]
    public static void TraceFlag(bool flag)
    {
    }

    [Conditional("DEBUG")]
    public static void TraceMessage(string message)
    {
    }

    [Conditional("DEBUG")]
    public static void TraceNewLine()
    {
    }

    [Conditional("DEBUG")]
    public static void TraceSeparator()
    {
    }

    [Conditional("DEBUG")]
    public static void TraceLine(string message)
    {
    }

    [Conditional("DEBUG")]
    public static void TraceCode(int severity, string source, string message)
    {
    }

    [Conditional("DEBUG")]
    public static void TraceCodeObject(int severity, object source, string message)
    {
    }

    [Conditional("DEBUG")]
    public static void TraceFormat(string format, params object[] args)
    {
    }

    [Conditional("DEBUG")]
    public static void TraceCodeFormat(int severity, string source, string format, params object[] args)
    {
    }

    [Conditional("DEBUG")]
    public static void TraceCodeObjectFormat(int severity, object source, string format, params object[] args)
    {
    }

    private DebugLog()
    {
    }

    /// <summary>
    /// These are public static fields and not constants, so any code can reassign the severity
    /// values at runtime.
    /// </summary>
    public static int SeverityInfo = 0;
    public static int SeverityWarning = 1;
    public static int SeverityError = 2;
  }
}
