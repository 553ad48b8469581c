/*
 * Runs product activation as an app state. Enter dismisses or postpones most notifications, closes
 * the screens above the main one, and then takes one of two paths. When SubscriptionPluginProxy
 * reports that preparing activation is needed, the state waits in Activating for the worker to
 * finish. Otherwise it goes straight to AwaitingUpdater and starts activation on the definitions
 * updater. UpdateFinished then moves the app to SetupState, and Leave detaches from the updater,
 * calls Begin on the worker and asks the scan service to load.
 */
using Common;
using Microsoft.WindowsCE.Forms;
using System;

namespace JalviBex.Mobile.AntiVirus {
   public class UpdateActivationState : AppState {
      /// <summary>
      /// When true, Enter asks the user to confirm activation unless preparation is needed, and a
      /// refusal makes Enter fail.
      /// </summary>
      private readonly bool later;
      /// <summary>
      /// OnUpdateFinished acts only when this is true.
      /// </summary>
      private bool started;
      private IBackgroundWorker worker;
      private Phase phase = Phase.Idle;

      public UpdateActivationState(IAntiVirusHost core, bool later)
         :
         base(core) {
         this.later = later;
      }

      public override bool Enter() {
         started = false;
         NotificationKind[] active = new NotificationKind[6] { 
                                  NotificationKind.Welcome, 
                                  NotificationKind.DatabaseUpdated, 
                                  NotificationKind.UpdateFailed, 
                                  NotificationKind.DatabaseOutdated, 
                                  NotificationKind.DatabaseCorrupted, 
                                  NotificationKind.Notice 
                               };
         // Dismissed kinds leave the scheduler; the postponed ones below are only hidden and stay
         // queued.
         this.Core.GetScheduler().Dismiss(active);

         NotificationKind[] idle = new NotificationKind[6] { 
                                NotificationKind.NewInfection, 
                                NotificationKind.ServiceExpiring, 
                                NotificationKind.ServiceExpired, 
                                NotificationKind.AutoUpdatesEnabled, 
                                NotificationKind.MemoryCardInserted, 
                                NotificationKind.ScanDevicePrompt 
                             };
         this.Core.GetScheduler().Postpone(idle);

         this.Core.GetAppContext().CloseScreensAbove(ScreenKind.Main);

         worker = new SubscriptionPluginProxy();
         // Returning false here makes Transition call Leave and restore the previous state.
         if (later && !SubscriptionPluginProxy.IsPreparingActivationNeeded() && !this.Core.GetAppContext().ConfirmProductActivation()) {
            return false;
         }

         started = true;
         if (SubscriptionPluginProxy.IsPreparingActivationNeeded()) {
            phase = Phase.Activating;
            worker.AddCompletedHandler(new EventHandler(this.OnPreparationCompleted));
            return true;
         }

         phase = Phase.AwaitingUpdater;
         this.Core.GetDefinitionsUpdater().UpdateFinished += new EventHandler(this.OnUpdateFinished);
         // Enter's result is whatever StartProductActivation returns, so a failed start also rolls
         // the transition back.
         return this.Core.GetDefinitionsUpdater().StartProductActivation();
      }

      public override void Leave() {
         if (worker != null) {
            worker.Begin();
            worker = null;
         }
         // Removing a new delegate works because delegates with the same target and method compare
         // equal; it does nothing when none was added.
         this.Core.GetDefinitionsUpdater().UpdateFinished -= new EventHandler(this.OnUpdateFinished);

         // MemoryCardInserted and ScanDevicePrompt were postponed in Enter; they are dismissed
         // only when a DatabaseUpdated notification is queued.
         if (this.Core.GetScheduler().Contains(NotificationKind.DatabaseUpdated)) {
            NotificationKind[] idle = new NotificationKind[2];
            idle[0] = NotificationKind.MemoryCardInserted;
            idle[1] = NotificationKind.ScanDevicePrompt;
            this.Core.GetScheduler().Dismiss(idle);
         }
         this.Core.GetScanService().TryLoad();
      }

      /// <summary>
      /// ShowUi and OnScreenFocused act the same: cancel the worker or bring the updater to the front.
      /// </summary>
      public override void ShowUi() {
         this.OnScreenFocused();
      }

      public override void OnScreenFocused() {
         switch (phase) {
            case Phase.Activating:
               if (worker != null) {
                  worker.Cancel();
               }
               break;

            case Phase.AwaitingUpdater:
               if (!this.Core.GetDefinitionsUpdater().BringUpdaterUiToFront()) {
                  this.Core.GetAppContext().ShowTopScreen();
               }
               break;
         }
      }

      public override bool HandleMessage(ref Message message) {
         return (worker != null) && worker.HandleMessage(ref message);
      }

      /// <summary>
      /// While activation runs only these three kinds may be shown; the scheduler retries the
      /// others every minute.
      /// </summary>
      public override bool CanShowNotification(NotificationKind id) {
         return ((id == NotificationKind.InternalError) || (id == NotificationKind.Notice) || (id == NotificationKind.MemoryCardRemoved));
      }

      public override bool IsPersistent() {
         return false;
      }

      /// <summary>
      /// Once started, the base handler moves to SetupState, and OnScreenFocused is then called on
      /// whichever state is current.
      /// </summary>
      protected override void OnUpdateFinished(object sender, EventArgs e) {
         if (started) {
            base.OnUpdateFinished(sender, e);
            AppState.Current.OnScreenFocused();
         }
      }

      /// <summary>
      /// If the worker is still active, its status text, when not null, is stored as the
      /// subscription number and saved before activation starts on the updater; otherwise the state
      /// finishes at once as though the update had ended.
      /// </summary>
      private void OnPreparationCompleted(object sender, EventArgs e) {
         phase = Phase.Idle;

         if (worker.IsActive()) {
            string updateType = worker.GetStatusText();
            if (updateType != null) {
               this.Core.GetScanService().SetSubscriptionNumber(updateType);
               this.Core.GetScanService().Save();
            }
            this.Core.GetDefinitionsUpdater().UpdateFinished += new EventHandler(this.OnUpdateFinished);

            phase = Phase.AwaitingUpdater;
            this.Core.GetDefinitionsUpdater().StartProductActivation();
         } else {
            this.OnUpdateFinished(this, EventArgs.Empty);
         }
      }

      private enum Phase {
         Idle = 0,
         Activating = 1,
         AwaitingUpdater = 2,
      }
   }
}
