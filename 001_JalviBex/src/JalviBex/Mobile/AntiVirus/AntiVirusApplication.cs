/*
 * Builds and wires together the application's services (settings, notification queue, app context,
 * threat history, scanner, subscription monitor, definitions updater and event notifier) and
 * exposes them through getters. Most user actions are forwarded either to AppState.Current, which
 * the constructor sets first, or to the app context's OpenScreen. Events tie the parts together:
 * settings publishes update real-time scanning, history changes update the persisted
 * known-infections flag, named-event notifications refresh the subscription monitor and updater,
 * and state changes are re-raised to status listeners. The constructor closes partly built
 * services on failure, and Engine_Shutdown releases them when the message loop closes.
 */
using Common;
using Controls2;
using Controls;

namespace JalviBex.Mobile.AntiVirus
{
    public class AntiVirusApplication : IAntiVirusHost
    {
        /// <summary>
        /// Raised with this application as sender whenever AppState reports a state change; see
        /// AppState_StateChanged.
        /// </summary>
        private System.EventHandler m_StatusChanged;

        /// <summary>
        /// Adds a handler that is called every time the application state changes.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public void AddStatusListener(System.EventHandler value)
        {
            m_StatusChanged += value;
        }

        /// <summary>
        /// Removes a handler added with AddStatusListener.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public void RemoveStatusListener(System.EventHandler value)
        {
            m_StatusChanged -= value;
        }

        private Settings m_Settings;
        /// <summary>
        /// Read once in the constructor and readonly afterwards. It lets a known-infections flag
        /// from an earlier run survive an emptied history until a scan has been performed.
        /// </summary>
        private readonly bool m_InfectionsKnownAtStartup;
        private INotificationQueue m_NotificationQueue;
        private IAppContext m_AppContext;
        private IScanner m_Scanner;
        /// <summary>
        /// Holds the SubscriptionMonitor created in the constructor. GetTaskRunner returns it, and
        /// EventNotifier_EventOccurred refreshes it.
        /// </summary>
        private IScanStatusSource m_Preferences;
        private IDefinitionsUpdater m_DefinitionsUpdater;
        private ThreatList m_History;
        private EventNotifier m_EventNotifier;

        public static string GetRegistryKey()
        {
            return "Software\\F-Secure\\Anti-Virus";
        }

        /// <summary>
        /// Gets the settings storage.
        /// </summary>
        public Settings GetScanService()
        {
            return m_Settings;
        }

        /// <summary>
        /// Gets the notification queue for the application.
        /// </summary>
        public INotificationQueue GetScheduler()
        {
            return m_NotificationQueue;
        }

        /// <summary>
        /// Gets the application context.
        /// </summary>
        public IAppContext GetAppContext()
        {
            return m_AppContext;
        }

        /// <summary>
        /// Gets the scanner for the application.
        /// </summary>
        public IScanner GetScanner()
        {
            return m_Scanner;
        }

        /// <summary>
        /// Gets the detections for the application.
        /// </summary>
        public ThreatList GetHistory()
        {
            return m_History;
        }

        /// <summary>
        /// Gets the scan status source for the application.
        /// </summary>
        public IScanStatusSource GetTaskRunner()
        {
            return m_Preferences;
        }

        /// <summary>
        /// Gets the threats module update engine for the application.
        /// </summary>
        public IDefinitionsUpdater GetDefinitionsUpdater()
        {
            return m_DefinitionsUpdater;
        }

        /// <summary>
        /// Creates a new instance of the anti-virus engine with the specified arguments.
        /// </summary>
        /// <param name="args">The arguments for the engine.</param>
        /// <param name="screenFactory">The factory creating the notification queue and the application context.</param>
        /// <throws>System.Exception Thrown when there is not sufficient memory to start Anti-Virus.</throws>
        public AntiVirusApplication(string[] args, IScreenFactory screenFactory)
        {
            // Stays false until the last statement of the try block, so the finally block can tell
            // a failed construction from a finished one and close only what was created.
            bool wasConstructorCallCompleted = false;
            try
            {
                // The current state is set first because later steps and the constructor's final
                // call go through AppState.Current.
                AppState.SetCurrent(new DeferredFeature(this));
                // Every AppState change is passed on to status listeners through
                // AppState_StateChanged.
                AppState.StateChanged += new System.EventHandler(this.AppState_StateChanged);
                CommandLine arguments = new CommandLine(args);
                // Only the value "1" for /showminimized counts. Any other value leaves
                // startMinimized false, so ShowUi runs at the end of the constructor and the
                // startup notifications are not delayed.
                bool startMinimized =  (arguments.GetArgument("/showminimized") == "1");

                // Engine_Shutdown null-checks each service, so it can be registered before any of
                // them exist.
                MessageLoop.RegisterClosing(new System.EventHandler(this.Engine_Shutdown));

                // Our C# implementation uses ResourceManager.
                ResourceLocalizer.SetResources(new System.Resources.ResourceManager("JalviBex.Mobile.AntiVirus.Resource.Common.strings", base.GetType().Assembly));
                
                // Get the notifier control
                this.m_NotificationQueue = (INotificationQueue)screenFactory.CreateScreen(ToggleState.Enabled, this);

                // Create the settings objects
                this.m_Settings = new Settings(AppPaths.GetIniPath());

                // Verify settings file
                bool settingsDesiredState = !this.m_Settings.TryLoad() || this.m_Settings.GetCurrentKey() == "";
                // The change handler is added after TryLoad, so the Publish inside that load does
                // not reach Settings_onSettingsModified. That handler uses m_Scanner, which is
                // only created further down.
                this.m_Settings.AddChanged(new System.EventHandler(this.Settings_onSettingsModified));

                // Remember whether infections were known at startup
                this.m_InfectionsKnownAtStartup = this.m_Settings.GetKnownInfections();

                // Get the update engine
                this.m_AppContext = (IAppContext)screenFactory.CreateScreen(ToggleState.Disabled, this);

                // Create the detections object
                this.m_History = new ThreatList();
                // DetectionsEngine_onDetectionsModified keeps the persisted known-infections flag
                // in line with whether the history has entries.
                this.m_History.ListChanged += new System.EventHandler(this.DetectionsEngine_onDetectionsModified);

                // Create the scanner instances
                this.m_Scanner = new ScanManager(this);

                // Create the preferences object
                this.m_Preferences = new SubscriptionMonitor(this);

                // Create threats module engine updater
                this.m_DefinitionsUpdater = new UpdateWindow(this);

                // Create the even notifier
                this.m_EventNotifier = EventNotifier.GetInstance();
                // EventNotifier.Start creates the named event and its listener thread only when a
                // handler is present, so the handler must be added before Start.
                this.m_EventNotifier.AddNotified(new System.EventHandler(this.EventNotifier_EventOccurred));
                this.m_EventNotifier.Start();

                // settingsDesiredState is treated as a first run. It is true when TryLoad returns
                // false (no file, no registry id, an unreadable file or a version other than 1.0),
                // or when the current key is empty.
                if(settingsDesiredState)
                {
                    // First time run, schedule a notification.
                    System.DateTime scheduleTime=System.DateTime.Now;
                    if(startMinimized)
                    {
                        // When starting minimized, the welcome notification is delayed by 10
                        // seconds and the scan prompt below by 11 seconds. This puts the two one
                        // second apart, with the welcome first.
                        scheduleTime+= new System.TimeSpan(0,0,10);
                    }
                    this.GetScheduler().Enqueue(scheduleTime, NotificationKind.Welcome, null);
                }
                // The scan prompt is queued only on a non-first run where infections were recorded
                // and the subscription monitor reports a non-zero status.
                if(this.GetScanService().GetKnownInfections() && !settingsDesiredState && (int)this.m_Preferences.GetStatus()!=0)
                {
                    System.DateTime scheduleTime=System.DateTime.Now;
                    if(startMinimized)
                    {
                        scheduleTime+= new System.TimeSpan(0,0,11);
                    }
                    this.GetScheduler().Enqueue(scheduleTime, NotificationKind.ScanDevicePrompt, null);
                }

                // Called only after all services exist and the startup notifications are queued.
                AppState.Current.Initialize();

                if (!startMinimized)
                {
                    this.ShowUi();
                }

                // All-Done
                wasConstructorCallCompleted = true;
            }
            catch (System.OutOfMemoryException)
            {
                // An out-of-memory failure becomes a plain exception carrying a localized message.
                // The finally block still runs as this exception leaves, closing what was built.
                throw new System.Exception(ResourceLocalizer.Translate("M.Error.NotEnoughMemoryToStartAv"));
            }
            finally
            {
                // On failure, closes the services created so far in reverse of their creation
                // order; fields that are still null were never reached.
                if (!wasConstructorCallCompleted)
                {
                    if (this.m_EventNotifier != null)
                    {
                        this.m_EventNotifier.Dispose();
                    }
                    if (this.m_DefinitionsUpdater != null)
                    {
                        this.m_DefinitionsUpdater.Close();
                    }
                    if (this.m_Scanner != null)
                    {
                        this.m_Scanner.Close();
                    }
                }
            }
        }

        public bool ConfirmExit()
        {
            return this.m_AppContext.ConfirmExit();
        }

        public void Quit()
        {
            AppState.Current.Quit();
        }

        public void ShowUi()
        {
            AppState.Current.ShowUi();
        }

        public void OnScreenFocused()
        {
            AppState.Current.OnScreenFocused();
        }

        public bool CanStartScan()
        {
            return AppState.Current.CanStartScan();
        }

        public void StartScan()
        {
            AppState.Current.TryStartScan();
        }

        public void ShowInfectedFiles()
        {
            this.m_NotificationQueue.Dismiss(new NotificationKind[] { NotificationKind.NewInfection });
            this.m_AppContext.OpenScreen(ScreenKind.Report, null);
        }

        public void ShowInfectedFileDetails(uint value)
        {
            this.m_AppContext.OpenScreen(ScreenKind.ItemDetails, value);
        }

        public void ShowNotScannedFiles(System.Collections.ArrayList items)
        {
            this.m_AppContext.OpenScreen(ScreenKind.InfectedFiles, items);
        }

        public void ShowFileDetails(string path)
        {
            this.m_AppContext.OpenScreen(ScreenKind.FileDetails, path);
        }

        public void Shutdown()
        {
            AppState.Current.TryEnableProtection();
        }

        public void SaveState()
        {
            AppState.Current.TryDisableProtection();
        }

        public void ShowSettings()
        {
            this.m_AppContext.OpenScreen(ScreenKind.Settings, null);
        }

        public void ShowAbout()
        {
            this.m_AppContext.OpenScreen(ScreenKind.Updates, null);
        }

        public bool IsLicensed()
        {
            return AppState.Current.IsPersistent();
        }

        public bool CanShowNotification(NotificationKind kind)
        {
            return AppState.Current.CanShowNotification(kind);
        }

        public bool CheckConnection()
        {
            return AppState.Current.IsUnregistered();
        }

        public bool SetAutoScan(bool value)
        {
            return AppState.Current.TryRegister(value);
        }

        public bool IsBusy()
        {
            return AppState.Current.IsRegistered();
        }

        public bool StartUpdate(bool value)
        {
            return AppState.Current.TryStartUpdate(value);
        }

        public bool ProcessMessage(ref Microsoft.WindowsCE.Forms.Message msg)
        {
            return AppState.Current.HandleMessage(ref msg);
        }

        /// <summary>
        /// Shows the pending disclaimer and performs a pending device restart.
        /// </summary>
        /// <returns>True if the application may continue starting, false otherwise.</returns>
        public static bool CheckDisclaimerAndReboot()
        {
            uint disclaimer = 0;
            System.Windows.Forms.Form form;
            // The disclaimer step runs only when the Disclaimer value under the application key
            // reads as exactly 1. A missing value or any other number skips it.
            if (RegistryHelper.ReadDword(RegistryHelper.HkeyLocalMachine, GetRegistryKey(), "Disclaimer", ref disclaimer) && disclaimer == 1)
            {
                form = new AboutForm(null);
                try
                {
                    // Without a disclaimer file the form has closed itself: that declines too.
                    if (form.IsDisposed || form.ShowDialog() != System.Windows.Forms.DialogResult.Yes)
                    {
                        // Declining returns before the registry value is deleted, so the
                        // disclaimer is shown again on the next start.
                        return false;
                    }
                }
                finally
                {
                    form.Dispose();
                }
                // The value is removed and the key flushed only after the user accepts, so
                // acceptance is persisted before the reboot check.
                RegistryHelper.DeleteValue(RegistryHelper.HkeyLocalMachine, GetRegistryKey(), "Disclaimer");
                RegistryHelper.FlushKey(RegistryHelper.HkeyLocalMachine);
            }
            uint reboot = 0;
            // With no Reboot value, startup continues, and any value other than 1 also continues.
            // A value of 1 stops startup whether or not a restart is confirmed.
            if (!RegistryHelper.ReadDword(RegistryHelper.HkeyLocalMachine, GetRegistryKey(), "Reboot", ref reboot))
            {
                return true;
            }
            if (reboot == 1)
            {
                // If the restart is refused, the Reboot value is kept, so the prompt returns on
                // the next start and startup still stops.
                if (ScreenManager.ConfirmDeviceRestart())
                {
                    RegistryHelper.DeleteValue(RegistryHelper.HkeyLocalMachine, GetRegistryKey(), "Reboot");
                    RegistryHelper.FlushKey(RegistryHelper.HkeyLocalMachine);
                    // Runs a full collection and waits for pending finalizers before the
                    // KernelIoControl call, so finalizers that release native handles get to run
                    // first.
                    System.GC.Collect();
                    System.GC.WaitForPendingFinalizers();
                    Interop.KernelIo.KernelIoControl(Interop.KernelIo.IoctlCode, System.IntPtr.Zero, 0, System.IntPtr.Zero, 0, System.IntPtr.Zero);
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Releases the same services as a failed constructor, plus the notification queue. Each
        /// one is null-checked because this handler is registered before any of them exist.
        /// </summary>
        private void Engine_Shutdown(object sender, System.EventArgs e)
        {
            if (this.m_EventNotifier != null)
            {
                this.m_EventNotifier.Dispose();
            }
            if (this.m_DefinitionsUpdater != null)
            {
                this.m_DefinitionsUpdater.Close();
            }
            if (this.m_Scanner != null)
            {
                this.m_Scanner.Close();
            }
            if (this.m_NotificationQueue != null)
            {
                this.m_NotificationQueue.Dispose();
            }
        }

        private void Settings_onSettingsModified(object sender, System.EventArgs e)
        {
            // Re-reads the real-time scan setting on every settings publish, including those from
            // Save. SaveFullScanRequired writes without publishing, so it does not reach here.
            this.m_Scanner.RealTimeScanningEnabled = this.m_Settings.GetRealTimeScanEnabled();
        }

        private void EventNotifier_EventOccurred(object sender, System.EventArgs e)
        {
            // Runs on the hidden window's thread, because EventNotifier delivers its handler
            // through MarshalWindow.Invoke.
            this.m_Preferences.Refresh();
            this.m_DefinitionsUpdater.ResetUpdatesChecking();
        }
        
        private void DetectionsEngine_onDetectionsModified(object sender, System.EventArgs e)
        {
            bool hasDetections = this.GetHistory().Count > 0;
            // Setting the flag happens as soon as entries appear. Clearing it when the history
            // empties is allowed only if no infections were known at startup or a scan has since
            // been performed. Example: the app starts with known infections and the user deletes
            // all entries without scanning, so the flag stays true.
            if (this.GetScanService().GetKnownInfections() != hasDetections)
            {
                if (hasDetections)
                {
                    this.GetScanService().SetKnownInfections(true);
                    this.GetScanService().Save();
                    return;
                }
                if (!m_InfectionsKnownAtStartup || this.GetScanner().IsScanPerformed())
                {
                    this.GetScanService().SetKnownInfections(false);
                    this.GetScanService().Save();
                }
            }
        }

        private void AppState_StateChanged(object sender, System.EventArgs e)
        {
            // Listeners receive this application as sender, not the AppState object that raised
            // the change.
            if (m_StatusChanged != null)
            {
                m_StatusChanged(this, System.EventArgs.Empty);
            }
        }
    }

}
