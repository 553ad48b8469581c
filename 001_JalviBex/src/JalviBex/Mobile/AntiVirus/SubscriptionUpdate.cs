/*
 * SubscriptionPluginProxy loads an assembly from AppPaths.GetSplPath, creates an instance of one
 * type looked up by full name, and calls its methods and events by name through reflection.
 * GetMethod or AddOperationCompletedEvent create the instance when it is missing, and Begin drops
 * it. A static constructor uses a temporary proxy once to read the interface version and three
 * capabilities into static fields. Each wrapper then requires version 1 and throws otherwise.
 * SubscriptionMonitor checks status on a Windows Forms timer, raises a listener event when status
 * or state change, and queues expiry notifications once per stage.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Common;

namespace JalviBex.Mobile.AntiVirus
{
    /// <summary>
    /// Loads the subscription plugin assembly and calls it through reflection.
    /// </summary>
    public class SubscriptionPluginProxy : IBackgroundWorker
    {
        /// <summary>
        /// Read once in the static constructor; every reflective wrapper requires the value 1.
        /// </summary>
        private static int pluginInterfaceVersion;
        private static bool isPreparingActivationNeeded;
        private static bool canCancelSubscription;
        private static string mspPlatformId;

        private Type pluginType;
        private object pluginInstance;

        public static bool IsPreparingActivationNeeded() { return isPreparingActivationNeeded; }
        public static bool CanCancelSubscription() { return canCancelSubscription; }
        public static string GetMspPlatformId() { return mspPlatformId; }

        // Static Initializer - reads the plugin's interface version and capabilities
        static SubscriptionPluginProxy() {
            // Runs once before the class is first used. If loading fails here, the exception
            // surfaces as a TypeInitializationException, and the type cannot be used afterwards.
            SubscriptionPluginProxy tempSubPlugin = new SubscriptionPluginProxy();
            tempSubPlugin.MakeInitializations();

            MethodInfo method;

            // Check Interface Version
            method = tempSubPlugin.GetMethod("GetInterfaceVersion");
            // The version has to be read before the Query calls below, because each of them checks
            // it.
            pluginInterfaceVersion = (int)method.Invoke(tempSubPlugin.pluginInstance, null);

            // Check if Preparing Activation is necessary
            isPreparingActivationNeeded = tempSubPlugin.QueryPreparingActivationNeeded();

            // Check if Subscription can be cancelled
            canCancelSubscription = tempSubPlugin.QueryCanCancelSubscription();

            mspPlatformId = tempSubPlugin.QueryMspPlatformId();

            // Releases the temporary instance; later proxies create their own.
            tempSubPlugin.Begin(); 	
        }

        public SubscriptionPluginProxy() {
            pluginInstance = null;
            pluginType = null;
        }

        /// <summary>
        /// Releases the loaded plugin instance.
        /// </summary>
        public void Begin() {
            pluginInstance = null;
            pluginType = null;
        }

        /// <summary>
        /// Starts asynchronous downloading of Pre-Authorize file that allows
        /// the use of the system services over secure connection without intervention of
        /// the user. Operation completion is reported by OperationCompleted event.
        /// </summary>
        public void AddCompletedHandler(EventHandler OperationCompleted) {
            // The handler is attached before the operation starts so an early completion is not
            // missed. It stays attached even when the version check then throws.
            AddOperationCompletedEvent("OperationCompleted", OperationCompleted);
            if (pluginInterfaceVersion == 1) {
                MethodInfo method = GetMethod("StartPrepareActivation");
                method.Invoke(pluginInstance, null);
            }
            else {
                throw new Exception(string.Format(ResourceLocalizer.Translate("N.InternalError"), "1"));
            }
        }

        /// <summary>
        /// Starts asynchronous purchase attempt that submits purchase requests to the servers.
        /// Operation completion is reported by OperationCompleted event.
        /// </summary>
        public void ScheduleScan(EventHandler OperationCompleted, string salesCode, 
                                 ScanStatus status, DateTime expirationTime) {
            AddOperationCompletedEvent("OperationCompleted", OperationCompleted);
            Version appVersion = Assembly.GetExecutingAssembly().GetName().Version;
            string myApplicationId = appVersion.Major + "." + appVersion.Minor + "." + appVersion.Build;

            if (pluginInterfaceVersion == 1) {
                Object[] paramsArray = new Object[4];
                paramsArray[0] = salesCode;
                // The status is passed as its integer value. The order and types of the array must
                // match StartPurchase, or Invoke throws.
                paramsArray[1] = (int) status;
                paramsArray[2] = expirationTime;
                paramsArray[3] = myApplicationId;	
                
                MethodInfo method = GetMethod("StartPurchase");
                method.Invoke(pluginInstance, paramsArray);
            }
            else {
                throw new Exception(string.Format(ResourceLocalizer.Translate("N.InternalError"), "1"));
            }
        }

        /// <summary>
        /// Starts asynchronous subscription cancel operation. Operation completion is reported by
        /// OperationCompleted event.
        /// </summary>
        public void RunOnce(EventHandler OperationCompleted, string subscriptionNumber) {

            AddOperationCompletedEvent("OperationCompleted", OperationCompleted);
            Version appVersion = Assembly.GetExecutingAssembly().GetName().Version;
            string myApplicationId = appVersion.Major + "." + appVersion.Minor + "." + appVersion.Build;
            
            if (pluginInterfaceVersion == 1) {
                Object[] paramsArray = new Object[2];
                paramsArray[0] = subscriptionNumber;
                paramsArray[1] = myApplicationId;

                MethodInfo method = GetMethod("StartCancelSubscription");
                method.Invoke(pluginInstance, paramsArray);
            }
            else {
                throw new Exception(string.Format(ResourceLocalizer.Translate("N.InternalError"), "1"));
            }
        }

        /// <summary>
        /// Returns true if the last operation was successful, false in case of error.
        /// </summary>
        public bool IsActive() {
            // Asks the plugin about the operation started last on this instance.
            if (pluginInterfaceVersion == 1) {
                MethodInfo method = GetMethod("WasLastOperationSuccessful");
                return (bool) method.Invoke(pluginInstance, null);
            }
            else {
                throw new Exception(string.Format(ResourceLocalizer.Translate("N.InternalError"), "1"));
            }
        }

        /// <summary>
        /// Gets the subscription number from last purchase attempt
        /// </summary>
        public string GetStatusText() {
            // Returns whatever string the plugin reports for the last purchase attempt.
            if (pluginInterfaceVersion == 1) {
                MethodInfo method = GetMethod("GetSubscriptionNumber");
                return (string) method.Invoke(pluginInstance, null);
            }
            else {
                throw new Exception(string.Format(ResourceLocalizer.Translate("N.InternalError"), "1"));
            }
        }

        /// <summary>
        /// Brings the user interface of the plugin to front.
        /// </summary>
        public void Cancel() {
            if (pluginInterfaceVersion == 1) {
                MethodInfo method = GetMethod("BringUiToFront");
                method.Invoke(pluginInstance, null);
            }
            else {
                throw new Exception(string.Format(ResourceLocalizer.Translate("N.InternalError"), "1"));
            }
        }

        /// <summary>
        /// This method filters the key press messages sent to this dialog and renders them usable
        /// by the plugin.
        /// </summary>
        public bool HandleMessage(ref Microsoft.WindowsCE.Forms.Message msg) {
            if (pluginInterfaceVersion == 1) {
                Object[] paramsArray = new Object[1];
                // Message is a struct, so it is boxed into the array. Any change the plugin makes
                // to it is not copied back into msg.
                paramsArray[0] = msg;

                MethodInfo method = GetMethod("FilterMessage");
                return (bool) method.Invoke(pluginInstance, paramsArray);
            }
            else {
                throw new Exception(string.Format(ResourceLocalizer.Translate("N.InternalError"), "1"));
            }
        }

        private bool QueryPreparingActivationNeeded() {
            if (pluginInterfaceVersion == 1) {
                MethodInfo method = GetMethod("IsPreparingActivationNeeded");
                return (bool) method.Invoke(pluginInstance, null);
            }
            else {
                throw new Exception(string.Format(ResourceLocalizer.Translate("N.InternalError"), "1"));
            }
        }

        private bool QueryCanCancelSubscription() {
            if (pluginInterfaceVersion == 1) {
                MethodInfo method = GetMethod("CanCancelSubscription");
                return (bool) method.Invoke(pluginInstance, null);
            }
            else {
                throw new Exception(string.Format(ResourceLocalizer.Translate("N.InternalError"), "1"));
            }
        }

        /// <summary>
        /// Returns MSP Platform ID string if applicable. Otherwise returns null.
        /// </summary>
        private string QueryMspPlatformId() {
            if (pluginInterfaceVersion == 1) {
                // The result is the plugin's value as returned, which may be null.
                string platformId = (string) GetMethod("GetMspPlatformId").Invoke(pluginInstance, null);
                return platformId;
            }
            else {
                throw new Exception(string.Format(ResourceLocalizer.Translate("N.InternalError"), "1"));
            }
        }

        /// <summary>
        /// Any failure, such as a missing file, a missing type, or a constructor error, is replaced
        /// by one exception with code "2", and the original exception is discarded.
        /// </summary>
        private void MakeInitializations() {
            try {
                Assembly tempAssembly = Assembly.LoadFrom(AppPaths.GetSplPath());
                pluginType = tempAssembly.GetType("JalviBex.Mobile.AntiVirus.SubscriptionPlugin.SubscriptionPlugin");
                pluginInstance = Activator.CreateInstance(pluginType);
            }
            catch {
                throw new Exception(string.Format(ResourceLocalizer.Translate("N.InternalError"), "2"));
            }
        }

        /// <summary>
        /// Returns null when the plugin has no method of that name, so the Invoke calls would then
        /// fail.
        /// </summary>
        private MethodInfo GetMethod(string methodName) {
            if (pluginInstance == null) {
                MakeInitializations();
            }
            return pluginType.GetMethod(methodName);
        }

        /// <summary>
        /// Each call adds another handler to the plugin event, so two operations on one proxy leave
        /// two handlers attached.
        /// </summary>
        private void AddOperationCompletedEvent(string OperationCompletedEvent, EventHandler OperationCompleted) {
            if (pluginInstance == null) {
                MakeInitializations();
            }
            EventInfo eventFromPlugin = pluginType.GetEvent(OperationCompletedEvent);
            eventFromPlugin.AddEventHandler(pluginInstance, OperationCompleted);
        }
    }

    /// <summary>
    /// Watches the subscription expiration date and posts reminders when it gets close or has passed.
    /// </summary>
    public class SubscriptionMonitor : IScanStatusSource
    {
        private EventHandler statusChanged;
        private IAntiVirusHost host;

        /// <summary>
        /// Synchronized locks on the instance, so adding and removing listeners do not race.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddStatusListener(EventHandler handler)
        {
            statusChanged += handler;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RemoveStatusListener(EventHandler handler)
        {
            statusChanged -= handler;
        }

        /// <summary>
        /// The first timer tick compares against these starting values, and notifies listeners
        /// whenever its computed values differ from them.
        /// </summary>
        private ScanStatus lastStatus = ScanStatus.Disabled;
        private ScanState lastState = ScanState.Failed;
        /// <summary>
        /// A Windows Forms timer, so Tick runs on the thread that pumps messages.
        /// </summary>
        private Timer checkTimer = new Timer();
        private bool expiringNotified = false;
        private bool lowDaysNotified = false;
        private bool expiredNotified = false;

        public SubscriptionMonitor(IAntiVirusHost host)
        {
            this.host = host;
            checkTimer.Tick += new EventHandler(OnCheckTimer);
            // The first check runs ten seconds after construction.
            ScheduleCheck(10);
        }

        /// <summary>
        /// The checks apply in order: an empty current key gives Updating, service state 3 gives
        /// Paused, a passed expiry gives Unknown, and otherwise the raw service state is cast to
        /// ScanStatus.
        /// </summary>
        public ScanStatus GetStatus()
        {
            DateTime expirationDate = host.GetScanService().GetSubscriptionExpiry();
            if (host.GetScanService().GetCurrentKey() == "")
            {
                return ScanStatus.Updating;
            }
            if (host.GetScanService().GetServiceState() == 3)
            {
                return ScanStatus.Paused;
            }
            if (DateTime.Now > expirationDate)
            {
                return ScanStatus.Unknown;
            }
            return (ScanStatus)host.GetScanService().GetServiceState();
        }

        /// <summary>
        /// Returns the expiry date through out and a ScanState stage. For example, with a critical
        /// limit of 7 and a warning limit of 14, 5 days left gives Paused, 10 gives Running and 30
        /// gives Pending. A Paused status always gives Pending.
        /// </summary>
        public ScanState TryGetLastScanTime(out DateTime expirationDate)
        {
            ScanStatus status = GetStatus();
            expirationDate = host.GetScanService().GetSubscriptionExpiry();
            if (host.GetScanService().GetCurrentKey() == "")
            {
                return ScanState.Unknown;
            }
            if (status == ScanStatus.Paused)
            {
                return ScanState.Pending;
            }
            if (DateTime.Now > expirationDate)
            {
                return ScanState.Completed;
            }
            // Days truncates, so 2 days and 23 hours count as 2.
            TimeSpan remaining = expirationDate - DateTime.Now;
            if (remaining.Days <= host.GetScanService().GetServiceCriticalWarning())
            {
                return ScanState.Paused;
            }
            if (remaining.Days <= host.GetScanService().GetServiceWarningNotification())
            {
                return ScanState.Running;
            }
            return ScanState.Pending;
        }

        /// <summary>
        /// Brings the next check forward to one second from now.
        /// </summary>
        public void Refresh()
        {
            ScheduleCheck(1);
        }

        private void OnCheckTimer(object sender, EventArgs e)
        {
            // The timer is stopped while the check runs and is restarted by ScheduleCheck at the
            // end.
            checkTimer.Enabled = false;
            ScanStatus status = GetStatus();
            DateTime expirationDate;
            ScanState state = TryGetLastScanTime(out expirationDate);
            bool changed = false;
            if (status != lastStatus)
            {
                lastStatus = status;
                changed = true;
            }
            if (state != lastState)
            {
                lastState = state;
                changed = true;
            }
            if (changed)
            {
                RaiseStatusChanged();
            }
            NotifyExpiration(expirationDate);
            // After each check, the next one is set for noon of the following day.
            ScheduleCheck(0);
        }

        // Zero seconds schedules the next check for noon of the following day
        private void ScheduleCheck(int seconds)
        {
            checkTimer.Enabled = false;
            if (seconds == 0)
            {
                // For example, at 15:30 the wait is 8.5 hours to midnight plus 12 hours, which is
                // 20.5 hours or 73,800,000 ms. The longest wait, 36 hours, still fits the int
                // Interval.
                DateTime now = DateTime.Now;
                DateTime tomorrow = now.AddDays(1d);
                DateTime midnight = new DateTime(tomorrow.Year, tomorrow.Month, tomorrow.Day);
                TimeSpan wait = midnight - now;
                wait += new TimeSpan(12, 0, 0);
                checkTimer.Interval = (int)wait.TotalMilliseconds;
            }
            else
            {
                checkTimer.Interval = seconds * 1000;
            }
            checkTimer.Enabled = true;
        }

        private void RaiseStatusChanged()
        {
            if (statusChanged != null)
            {
                statusChanged(this, EventArgs.Empty);
            }
        }

        private void NotifyExpiration(DateTime expirationDate)
        {
            // Pending or a Paused status resets all three flags, so each stage can notify again
            // the next time it is reached.
            if (lastState == ScanState.Pending || lastStatus == ScanStatus.Paused)
            {
                expiredNotified = false;
                lowDaysNotified = false;
                expiringNotified = false;
                return;
            }
            switch (lastState)
            {
                case ScanState.Running:
                    if (!expiringNotified)
                    {
                        // Negative day counts are clamped to 0. Only the first parameter is set;
                        // the second stays null.
                        int days = Math.Max(0, DaysUntil(expirationDate));
                        string[] parameters = new string[2];
                        parameters[0] = days.ToString();
                        host.GetScheduler().Enqueue(DateTime.Now, NotificationKind.ServiceExpiring, parameters);
                        expiringNotified = true;
                        return;
                    }
                    break;
                case ScanState.Paused:
                    if (!lowDaysNotified)
                    {
                        int days = Math.Max(0, DaysUntil(expirationDate));
                        string[] parameters = new string[2];
                        parameters[0] = days.ToString();
                        // The second parameter "1" marks this reminder. Setting expiringNotified
                        // as well stops a later Running stage from notifying again.
                        parameters[1] = "1";
                        host.GetScheduler().Enqueue(DateTime.Now, NotificationKind.ServiceExpiring, parameters);
                        lowDaysNotified = true;
                        expiringNotified = true;
                        return;
                    }
                    break;
                case ScanState.Completed:
                    if (!expiredNotified)
                    {
                        host.GetScheduler().Enqueue(DateTime.Now, NotificationKind.ServiceExpired, null);
                        expiredNotified = true;
                        // After the expired notice, all flags are set, so no expiring reminder
                        // follows it.
                        lowDaysNotified = true;
                        expiringNotified = true;
                    }
                    break;
            }
        }

        private int DaysUntil(DateTime date)
        {
            // Counts from today's midnight, so at 23:00 an expiry of tomorrow at 09:00 gives 1
            // day.
            DateTime today = DateTime.Now.Date;
            TimeSpan span = date - today;
            return span.Days;
        }
    }
}
