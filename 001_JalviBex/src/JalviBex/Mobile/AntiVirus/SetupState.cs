/*
 * The resting state from which scans, registration, updates and protection changes start. Entering
 * it clears the scheduler. Each Try method checks its condition first and only then asks
 * Transition for the matching state, so false can mean either that the check failed or that the
 * move was refused.
 */
using JalviBex.Mobile.AntiVirus;
using Microsoft.WindowsCE.Forms;

namespace JalviBex.Mobile.AntiVirus {
   public class SetupState : AppState {
      public SetupState(IAntiVirusHost core)
         :
         base(core) {
      }

      public override bool Enter() {
         this.Core.GetScheduler().Clear();
         return true;
      }

      public override void Leave() {
      }

      public override bool CanStartScan() {
         return this.Core.GetScanner().IsInitialized();
      }

      public override bool TryStartScan() {
         return CanStartScan() && Transition(new FullProtectionFeature(this.Core));
      }

      /// <summary>
      /// IsUnregistered and IsRegistered compare the scan service's current key with an empty
      /// string, so for a non-null key exactly one of them holds.
      /// </summary>
      public override bool IsUnregistered() {
         return this.Core.GetScanService().GetCurrentKey() == "";
      }

      public override bool TryRegister(bool later) {
         return IsUnregistered() && Transition(new UpdateActivationState(this.Core, later));
      }

      public override bool IsRegistered() {
         return this.Core.GetScanService().GetCurrentKey() != "";
      }

      public override bool TryStartUpdate(bool x) {
         return IsRegistered() && Transition(new UpdateTask(this.Core, x));
      }

      public override bool TryEnableProtection() {
         return Transition(new SubscriptionFeature(this.Core, true));
      }

      public override bool TryDisableProtection() {
         return Transition(new SubscriptionFeature(this.Core, false));
      }
   }
}
