/*
 * Declares the contracts through which the parts of an antivirus application reach one another. A
 * host interface hands out the scanner, definitions updater, notification queue, app context,
 * history and status source, so callers get each service from the host instead of holding it
 * themselves. Status changes reach callers through EventHandler listeners that they add to and
 * remove from the host and the status source. Scan completion reaches them through handlers passed
 * to Scan or RunOnce. The enums define the values that pass between these calls.
 */
namespace JalviBex.Mobile.AntiVirus
{
    using System;

    public interface IAntiVirusHost
    {
        void AddStatusListener(EventHandler handler);
        void RemoveStatusListener(EventHandler handler);

        Settings GetScanService();
        INotificationQueue GetScheduler();
        IAppContext GetAppContext();
        IScanner GetScanner();
        ThreatList GetHistory();
        IScanStatusSource GetTaskRunner();
        IDefinitionsUpdater GetDefinitionsUpdater();
        void Quit();
        bool ConfirmExit();
        void ShowUi();
        void OnScreenFocused();
        bool CanStartScan();
        void StartScan();
        void ShowInfectedFiles();
        void ShowInfectedFileDetails(uint id);
        void ShowNotScannedFiles(System.Collections.ArrayList files);
        void ShowFileDetails(string path);
        void Shutdown();
        void SaveState();
        void ShowSettings();
        void ShowAbout();
        bool IsLicensed();
        bool CanShowNotification(NotificationKind kind);
        bool CheckConnection();
        bool SetAutoScan(bool enabled);
        bool IsBusy();
        bool StartUpdate(bool silent);
        /// <summary>
        /// The Windows CE message is passed by reference, so an implementation may change it in
        /// place, and the bool result tells the caller's message loop the outcome.
        /// </summary>
        bool ProcessMessage(ref Microsoft.WindowsCE.Forms.Message message);
    }

    /// <summary>
    /// Extending IComparable lets entries be sorted, for example with Array.Sort, in whatever order
    /// the implementer's CompareTo defines. Change handlers use the NotificationCallback signature.
    /// </summary>
    public interface IScanEntry : IComparable
    {
        void AddChangeHandler(NotificationCallback handler);
        void RemoveChangeHandler(NotificationCallback handler);

        DateTime GetTime();
        void SetTime(DateTime value);
        bool GetIsCritical();
        void SetIsCritical(bool value);
        NotificationKind GetKind();
        void SetKind(NotificationKind value);
        /// <summary>
        /// The lifetime is in seconds; uint.MaxValue means the entry never expires.
        /// </summary>
        uint GetLifetime();
        void SetLifetime(uint value);
        string GetCaption();
        void SetCaption(string value);
        string GetText();
        void SetText(string value);
        bool GetIsShown();
        void SetIsShown(bool value);
        void Show();
        void Hide();
    }

    public enum ToggleState
    {
        /// <summary>
        /// Disabled is 0, so default(ToggleState) and unset fields read as Disabled.
        /// </summary>
        Disabled,
        Enabled
    }

    /// <summary>
    /// Scan takes its own finishedHandler as well as exposing the ManualScanFinished event, so a
    /// caller can get completion for one call without subscribing to the event.
    /// </summary>
    public interface IScanner
    {
        event EventHandler ManualScanFinished;

        bool RealTimeScanningEnabled { get; set; }
        void Close();
        bool UpdateDatabase(string path, string key, string version);
        bool Scan(string path, bool recursive, EventHandler finishedHandler);
        void CancelScan(bool wait);
        bool IsInitialized();
        bool IsScanPerformed();
    }

    public enum ScanState
    {
        Unknown,
        Pending,
        Running,
        Paused,
        Completed,
        Failed
    }

    public interface IBackgroundWorker
    {
        void Begin();
        void AddCompletedHandler(EventHandler handler);
        void ScheduleScan(EventHandler handler, string path, ScanStatus status, DateTime time);
        void RunOnce(EventHandler handler, string path);
        bool IsActive();
        string GetStatusText();
        void Cancel();
        bool HandleMessage(ref Microsoft.WindowsCE.Forms.Message message);
    }

    public interface IDefinitionsUpdater
    {
        event EventHandler VirusDefinitionsStatusChanged;
        event EventHandler UpdateFinished;

        void Close();
        /// <summary>
        /// Returns a ScanMode and passes an integer back through the out parameter, which the
        /// implementation must assign on every return path.
        /// </summary>
        ScanMode GetVirusDefinitionsStatus(out int age);
        bool StartProductActivation();
        bool StartUpdate(bool silent);
        bool BringUpdaterUiToFront();
        void ResetUpdatesChecking();
    }

    /// <summary>
    /// Dismiss and Postpone take arrays, so several kinds can be handled in one call. IDisposable
    /// lets owners release the queue with a using block or an explicit Dispose.
    /// </summary>
    public interface INotificationQueue : IDisposable
    {
        void Enqueue(DateTime time, NotificationKind kind, string[] args);
        void Dismiss(NotificationKind[] kinds);
        void Postpone(NotificationKind[] kinds);
        void Clear();
        bool Contains(NotificationKind kind);
    }

    public interface IAppContext
    {
        void ShowTopScreen();
        bool ConfirmExit();
        bool ConfirmProductActivation();
        bool ConfirmUpdate();
        /// <summary>
        /// The parameters follow the order of MessageBox.Show(text, caption, buttons, icon,
        /// defaultButton), and the returned DialogResult is what the caller branches on.
        /// </summary>
        System.Windows.Forms.DialogResult ShowMessage(string text, string caption, System.Windows.Forms.MessageBoxButtons buttons, System.Windows.Forms.MessageBoxIcon icon, System.Windows.Forms.MessageBoxDefaultButton defaultButton);
        bool OpenScreen(ScreenKind type, object parameter);
        /// <summary>
        /// Same as the two-argument overload but also passes an EventHandler to the implementation.
        /// </summary>
        bool OpenScreen(ScreenKind type, object parameter, EventHandler e);
        void CloseScreensAbove(ScreenKind type);
        void CloseScreens(ScreenKind type);
    }

    public interface IScanStatusSource
    {
        ScanStatus GetStatus();
        /// <summary>
        /// Returns a ScanState and must assign the out DateTime on every return path, even when no
        /// time is known.
        /// </summary>
        ScanState TryGetLastScanTime(out DateTime expirationDate);
        void AddStatusListener(EventHandler handler);
        void RemoveStatusListener(EventHandler handler);
        void Refresh();
    }

    /// <summary>
    /// Enabled creates the notification queue, Disabled the application context.
    /// </summary>
    public interface IScreenFactory
    {
        /// <summary>
        /// Returns object, so the caller must cast the result to the type it expects for the
        /// ToggleState it passed.
        /// </summary>
        object CreateScreen(ToggleState kind, IAntiVirusHost host);
    }

    /// <summary>
    /// The global:: prefix binds to the root-level Common namespace, so a Common namespace nested
    /// under JalviBex cannot capture the name.
    /// </summary>
    public delegate void ResultCallback(object sender, global::Common.DialogResultEventArgs e);

    /// <summary>
    /// This is the handler type that IScanEntry.AddChangeHandler and RemoveChangeHandler accept.
    /// </summary>
    public delegate void NotificationCallback(object sender, IndexEventArgs e);

    /// <summary>
    /// Screen ids; ScreenManager ranks them.
    /// </summary>
    public enum ScreenKind
    {
        /// <summary>
        /// Main is 0, so default(ScreenKind) reads as Main.
        /// </summary>
        Main,
        ScanProgress,
        Report,
        ItemDetails,
        InfectedFiles,
        FileDetails,
        Settings,
        Updates,
        Message2
    }

    /// <summary>
    /// Welcome is 0, so default(NotificationKind) and unset array slots read as Welcome.
    /// </summary>
    public enum NotificationKind
    {
        Welcome,
        Information,
        NewInfection,
        DatabaseUpdated,
        DatabaseChecked,
        DatabaseOutdated,
        DatabaseCorrupted,
        UpdateFailed,
        ServiceExpiring,
        ServiceExpired,
        AutoUpdatesEnabled,
        MemoryCardInserted,
        MemoryCardRemoved,
        ScanDevicePrompt,
        InternalError,
        Notice
    }

    /// <summary>
    /// The numbers are the subscription plug-in's status numbers: 0 expired, 3 subscribed, 6 not
    /// activated, 7 unknown.
    /// </summary>
    public enum ScanStatus
    {
        /// <summary>
        /// Because the values are not contiguous, casting an int such as 1 gives a ScanStatus with
        /// no name; Enum.IsDefined can detect this.
        /// </summary>
        Unknown = 0,
        Paused = 3,
        Updating = 6,
        Disabled = 7
    }

    /// <summary>
    /// Age of the virus definitions; Off is 0 (never updated).
    /// </summary>
    public enum ScanMode
    {
        Off,
        Manual,
        Automatic,
        Scheduled,
        Suspended
    }

    /// <summary>
    /// Per-file scan result; Unknown is the "about to scan" report.
    /// </summary>
    public enum ScanEventKind
    {
        /// <summary>
        /// Unknown is 0, so default(ScanEventKind) reads as Unknown.
        /// </summary>
        Unknown,
        Clean,
        Infected,
        Skipped,
        Finished
    }

    /// <summary>
    /// State of a detection: Success is released, Failure is quarantined.
    /// </summary>
    public enum UpdateResult
    {
        /// <summary>
        /// Success is 0, so default(UpdateResult) and unset array slots read as Success.
        /// </summary>
        Success,
        Failure
    }
}
