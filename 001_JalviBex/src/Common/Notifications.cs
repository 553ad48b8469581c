namespace Common
{
  using System;
  using System.Runtime.InteropServices;

  /// <summary>
  /// CE user notifications: the system sets a named event when the trigger's event occurs.
  /// </summary>
  public class Notifications
  {
    /// <summary>
    /// The trigger (CE_NOTIFICATION_TRIGGER): cbSize, fFlags = trigger type (1, an event),
    /// fUser = the event (1, time change), pName = the application to notify (here a named event
    /// path), pSecurity = its arguments.
    /// </summary>
    public unsafe struct NamedEventSettings
    {
      public uint cbSize;
      public uint fFlags;
      public uint fUser;
      public char* pName;
      public char* pSecurity;
    }

    [DllImport("coredll", EntryPoint = "CeSetUserNotificationEx")]
    public static extern IntPtr SetUserNotification(IntPtr notification, ref NamedEventSettings trigger, IntPtr userNotification);

    [DllImport("coredll", EntryPoint = "CeClearUserNotification")]
    public static extern bool ClearUserNotification(IntPtr notification);

    private Notifications()
    {
    }
  }
}
