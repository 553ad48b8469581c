/*
 * Models the app as one static current state that subclasses replace through Transition. Leave
 * runs on the old state before the new one becomes current, and Enter runs after it; if Enter
 * fails, the old state is restored. Each SetCurrent raises StateChanged with the current state as
 * sender. The base class turns down scan, registration, update and protection requests by default,
 * so each subclass opts in to the ones it supports.
 */
using JalviBex.Mobile.AntiVirus;
using Microsoft.WindowsCE.Forms;
using System;

namespace JalviBex.Mobile.AntiVirus {
   public abstract class AppState {
      private static EventHandler stateChanged;
      private IAntiVirusHost core;
      private static AppState current;

      public abstract bool Enter();
      public abstract void Leave();

      public static event EventHandler StateChanged {
         add {
            stateChanged += value;
         }
         remove {
            stateChanged -= value;
         }
      }

      public static AppState Current {
         get {
            return current;
         }
      }

      public static void SetCurrent(AppState value) {
         current = value;
         RaiseStateChanged();
      }

      public IAntiVirusHost Core {
         get {
            return core;
         }
      }

      public AppState(IAntiVirusHost core) {
         this.core = core;
      }

      public virtual void ShowUi() {
         core.GetAppContext().ShowTopScreen();
      }

      public virtual void OnScreenFocused() {
      }

      /// <summary>
      /// DatabaseCorrupted is held back while the task runner is updating, and it is also dismissed
      /// from the scheduler then so it does not fire later; every other kind is allowed.
      /// </summary>
      public virtual bool CanShowNotification(NotificationKind id) {
         if (id != NotificationKind.DatabaseCorrupted) {
            return true;
         }
         if (this.Core.GetTaskRunner().GetStatus() != ScanStatus.Updating) {
            return true;
         }
         this.Core.GetScheduler().Dismiss(new NotificationKind[] { id });
         return false;
      }

      public virtual bool CanStartScan() {
         return false;
      }

      public virtual bool TryStartScan() {
         return false;
      }

      public virtual bool IsUnregistered() {
         return false;
      }

      public virtual bool TryRegister(bool later) {
         return false;
      }

      public virtual bool IsRegistered() {
         return false;
      }

      public virtual bool TryStartUpdate(bool x) {
         return false;
      }

      public virtual bool IsPersistent() {
         return true;
      }

      public virtual bool TryEnableProtection() {
         return false;
      }

      public virtual bool TryDisableProtection() {
         return false;
      }

      public virtual void Initialize() {
      }

      /// <summary>
      /// Quits the message loop even when Transition declines because the current state is already
      /// a DisabledFeature.
      /// </summary>
      public void Quit() {
         Transition(new DisabledFeature(this.Core));
         global::Common.MessageLoop.Quit();
      }

      public virtual bool HandleMessage(ref Message message) {
         return false;
      }

      /// <summary>
      /// Requires current to be set. Types are compared, not instances, so moving to another
      /// instance of the current state's class returns false without calling Leave or Enter. When
      /// Enter fails, the new state is left, the old one is restored and entered again, and
      /// StateChanged fires twice.
      /// </summary>
      protected bool Transition(AppState newState) {
         if (newState.GetType() == current.GetType()) {
            return false;
         }
         current.Leave();

         AppState oldState = current;
         SetCurrent(newState);

         if (!newState.Enter()) {
            newState.Leave();
            SetCurrent(oldState);
            oldState.Enter();
            return false;
         }
         return true;
      }

      /// <summary>
      /// Default reaction to an update ending: return to SetupState.
      /// </summary>
      protected virtual void OnUpdateFinished(object sender, EventArgs e) {
         Transition(new SetupState(core));
      }

      private static void RaiseStateChanged() {
         if (AppState.stateChanged != null) {
            AppState.stateChanged(current, EventArgs.Empty);
         }
      }
   }
}
