/*
 * ScanManager starts the native scan engine when it is constructed. The engine posts its
 * notifications to this window's handle, and WndProc turns them into history updates and scheduled
 * notifications. A manual Scan walks directories: ScanDir recurses through subdirectories and
 * calls ScanFile to list each folder's files, and ScanFile hands every file to the private Scan
 * overload, which reports progress through the caller's handler before and after the native scan.
 * CancelScan sets a shared flag and tells the engine to stop, and each level of the walk checks
 * that flag and unwinds by returning false. The remaining classes are application states: they
 * dismiss or postpone notification kinds on Enter, decide which kinds may appear while they are
 * active, and react when their operation finishes.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Text;
using Microsoft.WindowsCE.Forms;
using Common;
using Controls2;
using NativeEvents = Crypto.Kernel;

namespace JalviBex.Mobile.AntiVirus
{
    /// <summary>
	/// Class for handling the callbacks from WM 2005 Closed source scan engin 
	/// and handling the AV db updates
	/// </summary> 
	public class ScanManager : MessageWindow, IScanner
	{
        /// <summary>
        /// ScanFile does not scan a file whose attribute bits overlap this mask; directories are
        /// excluded separately through FileAttributeDirectory.
        /// </summary>
        private const uint SkippedFileAttributes = 8256u;
        private const uint FileAttributeReadOnly = 1u;
        private const uint FileAttributeDirectory = 16u;
        /// <summary>
        /// Maximum file name length in UTF-16 characters, so the find buffer reserves MaxPath * 2
        /// bytes for the name plus two more.
        /// </summary>
        private const int MaxPath = 260;
        /// <summary>
        /// Byte offset inside the find buffer at which ScanFile starts decoding the file name; the
        /// attributes are read from offset 0.
        /// </summary>
        private const int FileNameOffset = 40;

        /// <summary>
        /// Status codes from StartEngine and LoadDatabase. StatusDatabaseFatal leads to a queued
        /// notification instead of an exception, and any other non-zero code counts as a failure.
        /// </summary>
        private const int StatusOk = 0;
        private const int StatusDatabaseFatal = 4;

        /// <summary>
        /// Message numbers the engine posts to Hwnd, which is handed to StartEngine; WndProc
        /// dispatches on them.
        /// </summary>
        private const int WmDetectionFound = 7277;
        private const int WmDetectionStatus = 7278;
        private const int WmDetectionCleaned = 7279;
        private const int WmCardInserted = 7280;
        private const int WmCardRemoved = 7281;
        private const int WmDetectionRemoved = 7282;

        /// <summary>
        /// Close sets this to null, and almost every entry point then treats the object as closed
        /// and does nothing.
        /// </summary>
        private IAntiVirusHost m_theApp;
        /// <summary>
        /// True only after StartEngine returned StatusOk. UpdateDatabase uses it to choose between
        /// starting the engine on a copied file and loading the file into the running engine.
        /// </summary>
        private bool antiVirusInitialized;
        /// <summary>
        /// A single instance reused for every progress callback, so a handler sees State change
        /// between calls and must not keep the object.
        /// </summary>
        private ScanProgressEventArgs eventArgs;
        private bool manualScanStarted;
        private bool _scanCanceled;
        private bool _canceledByUser;
        private bool manualScanFinished;
        /// <summary>
        /// Raises ManualScanFinished on the window thread even though Scan may run elsewhere.
        /// </summary>
        private MarshalWindow marshalWindow;

        /// <summary>
        /// Raised at the end of every Scan call that gets past the closed check, whether the walk
        /// completed, was cancelled, or the engine was not initialized.
        /// </summary>
        public event EventHandler ManualScanFinished;

        #region Public methods

        /// <summary>
        /// The getter reads the stored setting from the scan service, not from the engine, and
        /// reports false while uninitialized. The setter only forwards to the engine and does not
        /// persist the value.
        /// </summary>
        public bool RealTimeScanningEnabled
        {
            get
            {
                return IsInitialized() && m_theApp.GetScanService().GetRealTimeScanEnabled();
            }
            set
            {
                if (IsInitialized())
                {
                    NativeMethods.SetRealTimeScanning(value);
                }
            }
        }

        /// <summary>
        /// Hwnd is passed to StartEngine so the engine can post messages back. On StatusOk the
        /// stored real-time setting is applied. On StatusDatabaseFatal the object is still built
        /// but left uninitialized with DatabaseCorrupted queued, so a later UpdateDatabase can
        /// start the engine. Any other code throws.
        /// </summary>
        public ScanManager(AntiVirusApplication theApp)
        {
            _scanCanceled = false;
            eventArgs = new ScanProgressEventArgs();
            manualScanStarted = false;
            _canceledByUser = false;
            manualScanFinished = false;
            marshalWindow = new MarshalWindow();

            m_theApp = theApp;

            int fsaStatus = NativeMethods.StartEngine(Hwnd, theApp.GetScanService().GetCurrentKey(), theApp.GetScanService().GetLastKey());
            switch (fsaStatus)
            {
                case StatusOk:
                    NativeMethods.SetRealTimeScanning(theApp.GetScanService().GetRealTimeScanEnabled());
                    antiVirusInitialized = true;
                    break;
                case StatusDatabaseFatal:
                    antiVirusInitialized = false;
                    theApp.GetScheduler().Enqueue(DateTime.Now, NotificationKind.DatabaseCorrupted, null);
                    break;
                default:
                    antiVirusInitialized = false; // Error, initialization failed
                    throw new Exception(string.Format(ResourceLocalizer.Translate("M.Error.StartingAvFailed"), fsaStatus));
            }
        }

        /// <summary>
        /// Cancelling first matters because Scan holds lock(this) for the whole walk. The flag
        /// makes the walk unwind, so the lock below can be taken instead of waiting for the scan to
        /// end.
        /// </summary>
        public void Close()
        {
            if (manualScanStarted)
            {
                CancelScan(true);
            }
            lock (this)
            {
                m_theApp = null;
                if (antiVirusInitialized)
                {
                    // StopEngine exceptions are swallowed so Close always finishes.
                    try
                    {
                        // Try releasing the resources
                        NativeMethods.StopEngine();
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Two paths. With the engine stopped, the file is copied over the install-path database
        /// and the engine is started with the new keys. With the engine running, LoadDatabase loads
        /// the file in place. The result is true only on StatusOk, and false once the object is
        /// closed.
        /// </summary>
        public bool UpdateDatabase(string dbFile, string currentKey, string lastKey)
        {
            if (m_theApp == null)
                return false;

            // Starting at -1 means the InternalError queued in the catch block reports -1 when the
            // failure happens before any engine call, for example when File.Copy throws.
            int status = -1;
            try
            {

                if (antiVirusInitialized == false)
                {
                    // Move the (new) database file to the correct location so that FSA-MDS 2.0 init works.
                    // First turn off read-only attribute of the db file.
                    string newDbFile = AppPaths.GetInstallPath() + "\\fsavppc.dat";

                    // The read-only bit must be cleared because File.Copy with overwrite throws on
                    // a read-only target; for example, attributes 33 become 32.
                    UInt32 oldAttributes = NativeEvents.GetFileAttributes(newDbFile);
                    if ((oldAttributes & FileAttributeReadOnly) != 0) {
                        oldAttributes &= ~FileAttributeReadOnly;
                        NativeEvents.SetFileAttributes(newDbFile, oldAttributes);
                    }

                    // Copy the file to the new location with overwrite
                    File.Copy(dbFile, newDbFile, true);

                    status = NativeMethods.StartEngine(Hwnd, currentKey, lastKey);
                    switch (status)
                    {
                        case StatusOk:
                            NativeMethods.SetRealTimeScanning(m_theApp.GetScanService().GetRealTimeScanEnabled());
                            antiVirusInitialized = true; // last update succeess
                            return true;
                        case StatusDatabaseFatal:
                            m_theApp.GetScheduler().Enqueue(DateTime.Now, NotificationKind.DatabaseCorrupted, null);
                            return false;
                        default:
                            // An unknown start status is thrown so the catch below queues
                            // InternalError carrying that status.
                            throw new Exception();
                    }
                }
                else
                {
                    // Update in use, use special function supplied by FSA-MDS 2.0
                    status = NativeMethods.LoadDatabase(dbFile, currentKey, lastKey);
                    // A failure here leaves antiVirusInitialized true, so the next update takes
                    // this path again.
                    switch (status)
                    {
                        case StatusOk:
                            return true;
                        case StatusDatabaseFatal:
                            m_theApp.GetScheduler().Enqueue(DateTime.Now, NotificationKind.UpdateFailed, null);
                            return false;
                        default:
                            m_theApp.GetScheduler().Enqueue(DateTime.Now, NotificationKind.InternalError, new string[] { status.ToString() });
                            return false;
                    }
                }
            }
            catch (Exception)
            {
                // Some exception
                m_theApp.GetScheduler().Enqueue(DateTime.Now, NotificationKind.InternalError, new string[] { status.ToString() });
            }
            return false;
        }
        #endregion

        #region Messages
        /// <summary>
        /// After Close, every message goes straight to the base handler; otherwise each message is
        /// still passed to the base after handling.
        /// </summary>
        protected override void WndProc(ref Microsoft.WindowsCE.Forms.Message m)
        {
            if (m_theApp == null)
            {
                base.WndProc(ref m);
                return;
            }

            switch (m.Msg)
            {
                case WmDetectionFound:

                    // Casting through int reinterprets the pointer-sized value as 32 bits; for
                    // example, a WParam of -1 becomes 4294967295.
                    uint wParam = (uint)(int)m.WParam;
                    uint lParam = (uint)(int)m.LParam;

                    // Both the Found and Status messages record the id and value in history, but
                    // only Found also queues NewInfection.
                    m_theApp.GetHistory().AddOrUpdate(wParam, lParam);
                    m_theApp.GetScheduler().Enqueue(DateTime.Now, NotificationKind.NewInfection, null);
                    break;

                case WmDetectionStatus:

                    wParam = (uint)(int)m.WParam;
                    lParam = (uint)(int)m.LParam;
                    m_theApp.GetHistory().AddOrUpdate(wParam, lParam);
                    break;

                case WmDetectionCleaned:

                    wParam = (uint)(int)m.WParam;

                    // Add String parameter for cleaned detection
                    string[] log_parameters = new string[] { wParam.ToString() };
                    m_theApp.GetScheduler().Enqueue(DateTime.Now, NotificationKind.DatabaseChecked, log_parameters);
                    break;

                case WmDetectionRemoved:

                    wParam = (uint)(int)m.WParam;
                    m_theApp.GetHistory().Remove(wParam);
                    break;

                case WmCardInserted:

                    m_theApp.GetScheduler().Enqueue(DateTime.Now, NotificationKind.MemoryCardInserted, null);
                    break;
                case WmCardRemoved:

                    // Prune runs on card removal, and a notification is queued only if entries
                    // were dropped: a count going from 5 to 3 notifies, while 5 staying 5 does
                    // not.
                    int current = m_theApp.GetHistory().Count;
                    m_theApp.GetHistory().Prune();
                    int updated = m_theApp.GetHistory().Count;

                    if (current != updated)
                    {
                        m_theApp.GetScheduler().Enqueue(DateTime.Now, NotificationKind.MemoryCardRemoved, null);
                    }
                    break;
            }
            base.WndProc(ref m);
        }

        #endregion

        #region Public methods
        /// <summary>
        /// lock(this) serialises scans with each other and with Close. The return value is true
        /// whenever the walk ran, even if it was cancelled, and false only when the object is
        /// closed or not initialized.
        /// </summary>
        public bool Scan(string path, bool isRecursive, EventHandler fileChecked)
        {
            lock (this)
            {
                if (m_theApp == null)
                {
                    return false;
                }
                try
                {
                    manualScanStarted = true;

                    if (IsInitialized() == false)
                    {
                        return false;
                    }

                    // The cancel flags and the engine's stop flag are reset so that an earlier
                    // cancellation does not end this scan at once.
                    _scanCanceled = false;
                    _canceledByUser = false;
                    NativeMethods.SetScanStopped(false);

                    ScanDir(path, isRecursive, fileChecked);

                    if (_scanCanceled) // Note we need to check the variable from the object real time
                    {
                        // Only a cancellation made with canceledByUser false sends a final
                        // Finished event with an empty name. A completed walk sends none and only
                        // sets manualScanFinished.
                        if (!_canceledByUser)
                        {
                            eventArgs.State = ScanEventKind.Finished;
                            fileChecked("", eventArgs);
                        }
                    }
                    else
                    {
                        // Nothing in this class resets this flag, so once any scan completes,
                        // IsScanPerformed stays true for the life of the object.
                        manualScanFinished = true;
                    }
                    return true; // successful
                }
                finally
                {
                    if (ManualScanFinished != null) // notify listeners on the window thread
                    {
                        marshalWindow.Invoke(ManualScanFinished); 
                    }
                    manualScanStarted = false;
                }
            }
        }

        /// <summary>
        /// This takes no lock, so it can run from a progress handler or another thread while Scan
        /// holds the lock. The walk sees the flag at its next check, and the engine is told to
        /// stop.
        /// </summary>
        public void CancelScan(bool canceledByUser)
        {
            if (m_theApp != null) // Assume init was successful
            {
                _scanCanceled = true;
                _canceledByUser = canceledByUser;
                NativeMethods.SetScanStopped(true);
            }
        }

        public bool IsInitialized()
        {
            return (m_theApp != null) && antiVirusInitialized;
        }
        
        /// <summary>
        /// Read by FullProtectionFeature.Leave to decide whether the full-scan requirement can be
        /// cleared.
        /// </summary>
        public bool IsScanPerformed()
        {
            return manualScanFinished;
        }
        #endregion

        #region Private recursive file scaning

        /// <summary>
        /// The trailing backslash is added so paths join correctly. For example, "\Storage Card"
        /// becomes "\Storage Card\", its files are scanned, and then each subdirectory is walked. A
        /// false return aborts the whole walk.
        /// </summary>
        private bool ScanDir(string dir, bool isRecursive, EventHandler fileChecked)
        {
            if (_scanCanceled)
            {
                return false; // Scanning canceled.
            }

            if (!dir.EndsWith("\\"))
            {
                dir = dir + "\\";
            }

            // Scan the directory itself
            if (!ScanFile(dir, fileChecked))
                return false;

            // Recurse if directory
            if (isRecursive)
            {
                // An error while listing or walking subdirectories skips the remaining
                // subdirectories of this directory, but the method still returns !_scanCanceled,
                // so sibling directories continue.
                try
                {
                    // Get list of subdirectories
                    string[] subDirs = Directory.GetDirectories(dir);
                    foreach (string subDir in subDirs)
                    {
                        if (!ScanDir(subDir, isRecursive, fileChecked))
                            return false;
                    }
                }
                catch
                {
                   // No need to do anything, scanning will anyway continue
                }
            }

            return !_scanCanceled;
        }

        /// <summary>
        /// Lists a single directory without recursion, filling a raw byte buffer through
        /// FindFirstFile and FindNextFile and reading the fields by offset.
        /// </summary>
        private bool ScanFile(string pathToFind, EventHandler checkedEvent)
        {
            if (!pathToFind.EndsWith("\\"))
            {
                pathToFind = pathToFind + "\\";
            }

            // Enough room for the structure and the file name
            byte[] buffer = new byte[Marshal.SizeOf(typeof(NativeEvents.FindData)) + MaxPath * 2 + 2];

            IntPtr file = NativeEvents.FindFirstFile(pathToFind + "*.*", buffer);

            if (file != NativeEvents.InvalidHandleValue)
            {
                try
                {
                    do
                    {
                        // The attribute bits are the first four bytes of the buffer.
                        uint attributes = BitConverter.ToUInt32(buffer, 0);

                        // The whole MaxPath-character field is decoded and then cut at the first
                        // null. For example, "a.txt\0..." yields "a.txt", which is appended to the
                        // directory path.
                        string fileName = Encoding.Unicode.GetString(buffer, FileNameOffset, MaxPath * 2);

                        int endindex = fileName.IndexOf('\0');
                        fileName = pathToFind + fileName.Substring(0, endindex);

                        // Skip directories and ROM files
                        if ((attributes & FileAttributeDirectory) == 0 && 
                            (attributes & SkippedFileAttributes) == 0)
                        {
                            // Scan file
                            if (!Scan(fileName, checkedEvent))
                            {
                                // Returning from inside the try still runs the finally, so the
                                // find handle is closed on an abort too.
                                return false;
                            }
                        }
                    } while (NativeEvents.FindNextFile(file, buffer));
                }
                finally
                {
                    NativeEvents.FindClose(file); // Close handle
                }
            }
            return (!_scanCanceled);
        }

        /// <summary>
        /// Each file is reported twice: once with Unknown before the native call, and once with the
        /// result afterwards. Cancellation is checked after each step, so a cancel from the first
        /// callback prevents the native scan.
        /// </summary>
        private bool Scan(string filename, EventHandler checkedEvent)
        {
            if (_scanCanceled)
            {
                return false;
            }

            // Report the file before scanning
            eventArgs.State = ScanEventKind.Unknown;
            checkedEvent(filename, eventArgs);

            if (_scanCanceled)
            {
                return false;
            }

            // Scan
            uint itemId, timestamp;
            // Mapping of results: None with itemId 0 is clean; None with a non-zero id is infected
            // and is recorded in history; High is skipped; Low aborts the walk without a second
            // callback. Any other value is reported with the Unknown state set above.
            NativeMethods.AccessKind scanResult = (NativeMethods.AccessKind)NativeMethods.ScanFile(filename, out itemId, out timestamp);
            if (_scanCanceled)
            {
                return false;
            }

            switch (scanResult)
            {
                case NativeMethods.AccessKind.None:
                    if (itemId == 0) // No threat found
                    {
                        eventArgs.State = ScanEventKind.Clean;
                    }
                    else
                    {
                        eventArgs.State = ScanEventKind.Infected;
                        m_theApp.GetHistory().AddOrUpdate(itemId, timestamp);
                    }
                    break;
                case NativeMethods.AccessKind.High: eventArgs.State = ScanEventKind.Skipped; break;
                case NativeMethods.AccessKind.Low: return false;
            }

            if (!_scanCanceled)
            {
                checkedEvent(filename, eventArgs);
            }
            return (!_scanCanceled);
        } 
        #endregion       
    }

    /// <summary>
    /// Carries one ScanEventKind to progress handlers; ScanManager reuses one instance for all of
    /// them.
    /// </summary>
    public class ScanProgressEventArgs : EventArgs
    {
        ScanEventKind _state;

        public ScanEventKind State
        {
            get { return _state; }
            set { _state = value; }
        }

        public ScanProgressEventArgs()
        {
            _state = ScanEventKind.Unknown;
        }

        public ScanProgressEventArgs(ScanEventKind state)
        {
            _state = state;
        }
    }

    #region SubscriptionC# plugin
    /// <summary>
    /// Enter dismisses some notification kinds, postpones others, listens for ManualScanFinished
    /// and opens the ScanProgress screen. Finish events are acted on only after the screen opened
    /// successfully.
    /// </summary>
    public class FullProtectionFeature : AppState
    {
        private bool statusOngoing;
        
        public FullProtectionFeature(IAntiVirusHost theApp) : base(theApp)
        {
        }

        public override bool Enter()
        {
            statusOngoing = false;

            NotificationKind[] ongoingStatuses = new NotificationKind[4];
            ongoingStatuses[0] = NotificationKind.DatabaseUpdated;
            ongoingStatuses[1] = NotificationKind.MemoryCardInserted;
            ongoingStatuses[2] = NotificationKind.ScanDevicePrompt;
            ongoingStatuses[3] = NotificationKind.Notice;
            Core.GetScheduler().Dismiss(ongoingStatuses);

            NotificationKind[] unavailableStatuses = new NotificationKind[7];
            unavailableStatuses[1] = NotificationKind.ServiceExpiring;
            unavailableStatuses[2] = NotificationKind.ServiceExpired;
            unavailableStatuses[3] = NotificationKind.UpdateFailed;
            unavailableStatuses[4] = NotificationKind.DatabaseOutdated;
            unavailableStatuses[5] = NotificationKind.AutoUpdatesEnabled;
            unavailableStatuses[6] = NotificationKind.DatabaseCorrupted;
            Core.GetScheduler().Postpone(unavailableStatuses);                

            Core.GetScanner().ManualScanFinished += new EventHandler(OnUpdateFinished);
            if (Core.GetAppContext().OpenScreen(ScreenKind.ScanProgress, null, new EventHandler(OnUpdateFinished)) == false)
            {
                return false;
            }
            // This is set only after OpenScreen succeeds, so OnUpdateFinished ignores completions
            // that arrive before then or after a failed open.
            statusOngoing = true;
            return true;
        }

        public override void Leave()
        {
            // A new delegate with the same target and method equals the one added in Enter, so
            // this removes it.
            Core.GetScanner().ManualScanFinished -= new EventHandler(OnUpdateFinished);
            // The requirement is cleared and saved only when all three conditions hold; any
            // remaining history entry keeps it set.
            if (Core.GetScanService().IsFullScanRequired() && // Full Scan required
                Core.GetScanner().IsScanPerformed() &&  // And a manual scan was completed
                Core.GetHistory().Count == 0) // But full scan was carried through without threats
            {
                Core.GetScanService().SetFullScanRequired(false); // Reset Full Scan required
                Core.GetScanService().SaveFullScanRequired();      // Store it to the system
            }            
        }

        /// <summary>
        /// While this state is active, only these three kinds may be shown.
        /// </summary>
        public override bool CanShowNotification(NotificationKind newStatus)
        {
            return
                 newStatus == NotificationKind.InternalError ||
                 newStatus == NotificationKind.Notice ||
                 newStatus == NotificationKind.MemoryCardRemoved;
        }

        protected override void OnUpdateFinished(object sender, EventArgs e)
        {
            if (statusOngoing)
            {
                base.OnUpdateFinished(sender, e);
            }
        }
    }
    #endregion

    #region Subscription purchase and cancel
    /// <summary>
    /// A state that runs a subscription purchase or cancel operation through the subscription plugin
    /// </summary>
    public class SubscriptionFeature : AppState
    {
        /// <summary>
        /// Chooses in Enter between starting a purchase and starting a cancellation.
        /// </summary>
        private readonly bool isPurchase;
        private bool statusOngoing;
        private IBackgroundWorker subscriptionReceiving;

        public SubscriptionFeature(IAntiVirusHost theApp, bool isPurchase) : base(theApp)
        {
            this.isPurchase = isPurchase;
        }

        /// <summary>
        /// statusOngoing is set before the plugin operation starts, so a completion raised during
        /// the call is still handled. Completion comes back through OnOperationCompleted.
        /// </summary>
        public override bool Enter()
        {
            statusOngoing = false;

            NotificationKind[] ongoingStatuses = new NotificationKind[3];
            ongoingStatuses[0] = NotificationKind.ServiceExpiring;
            ongoingStatuses[1] = NotificationKind.ServiceExpired;
            ongoingStatuses[2] = NotificationKind.Notice;
            Core.GetScheduler().Dismiss(ongoingStatuses);

            NotificationKind[] unavailableStatuses = new NotificationKind[9];
            unavailableStatuses[1] = NotificationKind.NewInfection;
            unavailableStatuses[2] = NotificationKind.DatabaseUpdated;
            unavailableStatuses[3] = NotificationKind.UpdateFailed;
            unavailableStatuses[4] = NotificationKind.DatabaseOutdated;
            unavailableStatuses[5] = NotificationKind.AutoUpdatesEnabled;
            unavailableStatuses[6] = NotificationKind.MemoryCardInserted;
            unavailableStatuses[7] = NotificationKind.ScanDevicePrompt;
            unavailableStatuses[8] = NotificationKind.DatabaseCorrupted;
            Core.GetScheduler().Postpone(unavailableStatuses);

            statusOngoing = true;
            subscriptionReceiving = new SubscriptionPluginProxy();

            if (isPurchase)
            {
                subscriptionReceiving.ScheduleScan(
                    new EventHandler(OnOperationCompleted),
                    Core.GetScanService().GetSubscriptionNumber(),
                    Core.GetTaskRunner().GetStatus(),
                    Core.GetScanService().GetSubscriptionExpiry());
            }
            else
            {
                subscriptionReceiving.RunOnce(new EventHandler(OnOperationCompleted), Core.GetScanService().GetSubscriptionNumber());
            }
            return true;
        }

        /// <summary>
        /// Both this and OnScreenFocused call the proxy's Cancel, which asks the plugin to bring
        /// its UI to the front.
        /// </summary>
        public override void ShowUi()
        {
            if (subscriptionReceiving != null)
            {
                subscriptionReceiving.Cancel();
            }
        }

        public override void OnScreenFocused()
        {
            if (subscriptionReceiving != null)
            {
                subscriptionReceiving.Cancel();
            }
        }

        /// <summary>
        /// Begin releases the plugin instance. Clearing the field makes later ShowUi,
        /// OnScreenFocused and HandleMessage calls do nothing.
        /// </summary>
        public override void Leave()
        {
            if (subscriptionReceiving != null)
            {
                subscriptionReceiving.Begin();
                subscriptionReceiving = null;
            }
        }

        public override bool CanShowNotification(NotificationKind newStatus)
        {
            return 
                newStatus == NotificationKind.InternalError ||
                newStatus == NotificationKind.Notice ||
                newStatus == NotificationKind.MemoryCardRemoved;
        }

        /// <summary>
        /// Forwards window messages to the plugin while an operation exists, and returns false
        /// after Leave.
        /// </summary>
        public override bool HandleMessage(ref Microsoft.WindowsCE.Forms.Message m)
        {
            return (subscriptionReceiving != null &&
                subscriptionReceiving.HandleMessage(ref m));
        }

        /// <summary>
        /// After the base handling, the UI of whichever state is then current is shown.
        /// </summary>
        protected override void OnUpdateFinished(object sender, EventArgs e)
        {
            if (statusOngoing)
            {
                base.OnUpdateFinished(sender, e);
                AppState.Current.ShowUi();
            }
        }

        private void OnOperationCompleted(object sender, EventArgs e)
        {
            OnUpdateFinished(this, EventArgs.Empty);
        }
    }
    #endregion

    #region TasksWithoutState
    /// <summary>
    /// State that moves on to the setup state when initialized
    /// </summary>
    public class DeferredFeature : AppState
    {
        /// <summary>
        /// Initialize moves straight on to SetupState; Enter and Leave have no work.
        /// </summary>
        public DeferredFeature(IAntiVirusHost theApp) : base(theApp)
        {
        }

        public override bool Enter()
        {
            return true;
        }

        public override void Leave()
        {
        }

        public override bool CanShowNotification(NotificationKind newStatus)
        {
            return newStatus == NotificationKind.InternalError ||
                    newStatus == NotificationKind.Notice ||
                    newStatus == NotificationKind.MemoryCardRemoved;
        }

        public override void Initialize()
        {
            Transition(new SetupState(Core));
        }
    }

    /// <summary>
    /// State used while the feature is disabled
    /// </summary>
    public class DisabledFeature : AppState
    {
        public DisabledFeature(IAntiVirusHost theApp) : base(theApp)
        {
        }

        public override bool Enter()
        {
            return true;
        }

        public override void Leave()
        {
        }

        public override void ShowUi()
        {
        }

        /// <summary>
        /// No notification may be shown while this state is active.
        /// </summary>
        public override bool CanShowNotification(NotificationKind newStatus)
        {
            return false;
        }
    }
    #endregion

}
