namespace JalviBex.Mobile.AntiVirus
{
    /// <summary>
    /// Creates the notification queue (Enabled) and the application context (Disabled).
    /// </summary>
    public class ScreenFactory : IScreenFactory
    {
        public object CreateScreen(ToggleState kind, IAntiVirusHost host)
        {
            if (kind == ToggleState.Enabled)
            {
                return new NotificationController(host);
            }
            return new ScreenController(host);
        }
    }
}
