/*
 * Declares the native scanning engine's entry points, bound by export ordinal rather than by name,
 * together with the enums used with them. Items are addressed by an id and timestamp pair, and
 * text results are copied into StringBuilder buffers that the caller supplies. The private
 * constructor keeps the class from being instantiated.
 */
using System;

namespace JalviBex.Mobile.AntiVirus {
   public class NativeMethods {
      /// <summary>
      /// Members after Failed count up from it, so Succeeded is 7278 and Invalid is 7283.
      /// </summary>
      public enum ResultCode {
         Failed = 7277,
         Succeeded,
         Pending,
         Cancelled,
         Timeout,
         Denied,
         Invalid
      }

      public enum AccessKind {
         None,
         Low,
         High
      }

      public enum EventKind {
         Unset,
         Started,
         Running,
         Paused,
         Stopped,
         Ready,
         Failed,
         Retrying,
         Done
      }

      public enum Priority {
         Off,
         Partial,
         Full
      }

      [System.Runtime.InteropServices.DllImport("fssce.dll", EntryPoint = "#10")]
      public static extern int StartEngine(IntPtr window, string key, string lastKey);

      [System.Runtime.InteropServices.DllImport("fssce.dll", EntryPoint = "#6")]
      public static extern void StopEngine();

      [System.Runtime.InteropServices.DllImport("fssce.dll", EntryPoint = "#20")]
      public static extern void SetRealTimeScanning(bool enabled);

      [System.Runtime.InteropServices.DllImport("fssce.dll", EntryPoint = "#14")]
      public static extern int ScanFile(string path, out uint itemId, out uint timestamp);

      [System.Runtime.InteropServices.DllImport("fssce.dll", EntryPoint = "#3")]
      public static extern void SetScanStopped(bool stop);

      /// <summary>
      /// Writes the item's path into the buffer, so the buffer must have room for it; ThreatList
      /// passes a capacity of 261.
      /// </summary>
      [System.Runtime.InteropServices.DllImport("fssce.dll", EntryPoint = "#8")]
      public static extern bool GetItemPath(uint id, uint timestamp, System.Text.StringBuilder path, out bool quarantined);

      /// <summary>
      /// Reports the size that ThreatList gives the buffer it passes to GetItemText for the same id
      /// and timestamp.
      /// </summary>
      [System.Runtime.InteropServices.DllImport("fssce.dll", EntryPoint = "#12")]
      public static extern bool GetItemTextSize(uint id, uint timestamp, out uint size, out bool ready);

      [System.Runtime.InteropServices.DllImport("fssce.dll", EntryPoint = "#17")]
      public static extern bool GetItemText(uint id, uint timestamp, System.Text.StringBuilder text);

      /// <summary>
      /// The action code is passed straight through; ThreatList uses 0, 1 and 2.
      /// </summary>
      [System.Runtime.InteropServices.DllImport("fssce.dll", EntryPoint = "#19")]
      public static extern bool ApplyItemAction(uint id, int action);

      [System.Runtime.InteropServices.DllImport("fssce.dll", EntryPoint = "#16")]
      public static extern int LoadDatabase(string file, string key, string lastKey);

      [System.Runtime.InteropServices.DllImport("fssce.dll", EntryPoint = "#1")]
      public static extern void GetVersion(out uint engineEpoch, out uint engineMajor, out uint engineMinor, out uint databaseVersion);

      private NativeMethods() {
      }
   }
}
