using System;

namespace JalviBex.Mobile.AntiVirus {
   /// <summary>
   /// P/Invoke bindings to the native engine, imported by ordinal; ordinals must match the DLL
   /// exports.
   /// </summary>
   public class NativeMethods {
      public enum ResultCode {
         /// <summary>
         /// Following members number on from 7277, e.g. Succeeded is 7278.
         /// </summary>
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
      public static extern int SetOption(IntPtr handle, string option, string value);

      [System.Runtime.InteropServices.DllImport("fssce.dll", EntryPoint = "#6")]
      public static extern void Initialize();

      [System.Runtime.InteropServices.DllImport("fssce.dll", EntryPoint = "#20")]
      public static extern void SetEnabled(bool enabled);

      [System.Runtime.InteropServices.DllImport("fssce.dll", EntryPoint = "#14")]
      public static extern int GetFileInfo(string path, out uint first, out uint second);

      [System.Runtime.InteropServices.DllImport("fssce.dll", EntryPoint = "#3")]
      public static extern void SetProtection(bool enabled);

      [System.Runtime.InteropServices.DllImport("fssce.dll", EntryPoint = "#8")]
      public static extern bool GetItemName(uint id, uint timestamp, System.Text.StringBuilder name, out bool ready);

      [System.Runtime.InteropServices.DllImport("fssce.dll", EntryPoint = "#12")]
      public static extern bool GetItemSize(uint id, uint timestamp, out uint size, out bool ready);

      [System.Runtime.InteropServices.DllImport("fssce.dll", EntryPoint = "#17")]
      public static extern bool GetItemText(uint id, uint timestamp, System.Text.StringBuilder text);

      [System.Runtime.InteropServices.DllImport("fssce.dll", EntryPoint = "#19")]
      public static extern bool HasItemFlag(uint id, int flag);

      [System.Runtime.InteropServices.DllImport("fssce.dll", EntryPoint = "#16")]
      public static extern int ResolveName(string first, string second, string third);

      [System.Runtime.InteropServices.DllImport("fssce.dll", EntryPoint = "#1")]
      public static extern void GetSystemInfo(out uint first, out uint second, out uint third, out uint fourth);

      private NativeMethods() {
      }
   }
}
