namespace JalviBex.Mobile.AntiVirus
{
    using System;

    /// <summary>
    /// Creates the notification queue (Enabled) and the application context (Disabled).
    /// </summary>
    public class ScreenFactory : IScreenFactory
    {
        public object CreateScreen(ToggleState kind, IAntiVirusHost host)
        {
            // The concrete NotificationScheduler and ScreenManager that it returns are not written yet.
            throw new NotImplementedException();
        }
    }
}
