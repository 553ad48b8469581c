namespace JalviBex.Mobile.AntiVirus
{
    using System;

    public interface IAntiVirusHost
    {
        void AddStatusListener(EventHandler handler);
        void OptionFlagAlt(EventHandler handler);

        Settings GetScanService();
        INotificationQueue GetNotificationQueue();
        IAppContext GetUpdateService();
        IScanner GetScanner();
        ThreatList GetHistory();
        IScanStatusSource GetTaskRunner();
        IDefinitionsUpdater GetDefinitionsUpdater();
        void Initialize();
        bool IsProtected();
        void Start();
        void Pause();
        bool IsRunning();
        void Refresh();
        void Flush();
        void SetTimeout(uint timeout);
        void ApplyExclusions(System.Collections.ArrayList exclusions);
        void OpenDatabase(string path);
        void Shutdown();
        void SaveState();
        void ReloadSettings();
        void ClearCache();
        bool IsLicensed();
        bool HandleThreat(NotificationKind kind);
        bool CheckConnection();
        bool SetAutoScan(bool enabled);
        bool IsBusy();
        bool SetNotifications(bool enabled);
        /// <summary>
        /// The message is passed by ref, so the host can change it and the caller sees the change.
        /// </summary>
        bool ProcessMessage(ref Microsoft.WindowsCE.Forms.Message message);
    }

    /// <summary>
    /// Entries implement IComparable, so an ArrayList of them can be sorted with Sort(); CompareTo
    /// must give a consistent order across all entries.
    /// </summary>
    public interface IScanEntry : IComparable
    {
        /// <summary>
        /// A registered callback keeps its target object reachable until it is removed, so each
        /// AddChangeHandler needs a matching RemoveChangeHandler.
        /// </summary>
        void AddChangeHandler(NotificationCallback handler);
        void RemoveChangeHandler(NotificationCallback handler);

        DateTime GetScanDate();
        void SetScanDate(DateTime value);
        bool GetIsQuarantined();
        void SetIsQuarantined(bool value);
        NotificationKind GetThreat();
        void SetThreat(NotificationKind value);
        /// <summary>
        /// The size is unsigned 32-bit: never negative, at most 4,294,967,295 bytes.
        /// </summary>
        uint GetSize();
        void SetSize(uint value);
        string GetFileName();
        void SetFileName(string value);
        string GetPath();
        void SetPath(string value);
        bool GetIsInfected();
        void SetIsInfected(bool value);
        void Delete();
        void Quarantine();
    }

    /// <summary>
    /// Disabled is 0, so the default value is Disabled.
    /// </summary>
    public enum ToggleState
    {
        Disabled,
        Enabled
    }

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

    /// <summary>
    /// Unknown is 0, so an unassigned ScanState field reads as Unknown.
    /// </summary>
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
        /// <summary>
        /// The message is passed by ref, so the worker can change it and the caller sees the
        /// change.
        /// </summary>
        bool HandleMessage(ref Microsoft.WindowsCE.Forms.Message message);
    }

    public interface IDefinitionsUpdater
    {
        event EventHandler VirusDefinitionsStatusChanged;
        event EventHandler UpdateFinished;

        void Close();
        /// <summary>
        /// The status comes back as the return value and the age through the out parameter, so both
        /// come from one call.
        /// </summary>
        ScanMode GetVirusDefinitionsStatus(out int age);
        bool StartProductActivation();
        bool StartUpdate(bool silent);
        bool BringUpdaterUiToFront();
        void ResetUpdatesChecking();
    }
}

namespace Controls2
{
    public enum OptionFlag
    {
        Off,
        On
    }
}

namespace Crypto
{
    /// <summary>
    /// Numeric order is Low=0, Minimal=1, High=2, Maximum=3, so comparing by value ranks Minimal
    /// above Low.
    /// </summary>
    public enum Priority
    {
        Low,
        Minimal,
        High,
        Maximum
    }
}
