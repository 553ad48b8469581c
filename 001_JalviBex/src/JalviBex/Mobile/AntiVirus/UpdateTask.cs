/*
 * Application state that runs a virus definitions update. On entry it dismisses some queued
 * notifications and postpones others, optionally asks the user, then subscribes to the updater's
 * finish event and starts the update. Leave unsubscribes, dismisses the memory-card and scan
 * prompts when a database-updated notice is queued, and reloads the scan service. While this state
 * is active, only internal-error, notice and memory-card-removed notifications may show, and focus
 * changes bring the updater window forward.
 */
using System;

namespace JalviBex.Mobile.AntiVirus
{
	/// <summary>
	/// UI for update on startup and online installation
	/// </summary>
	public class UpdateTask : AppState
	{
		private readonly bool _silent;
		private bool ready;

		public UpdateTask(IAntiVirusHost engine, bool silent) : base(engine)
		{
			this._silent = silent;
		}

		public override bool Enter()
		{
			// Cleared on every entry and set only once the update is about to start;
			// OnUpdateFinished acts only while it is true.
			this.ready = false;

			NotificationKind[] postponedKinds = { NotificationKind.NewInfection, NotificationKind.ServiceExpiring, NotificationKind.ServiceExpired, NotificationKind.AutoUpdatesEnabled, NotificationKind.MemoryCardInserted, NotificationKind.ScanDevicePrompt };
			NotificationKind[] dismissedKinds = { NotificationKind.Welcome, NotificationKind.DatabaseUpdated, NotificationKind.UpdateFailed, NotificationKind.DatabaseOutdated, NotificationKind.DatabaseCorrupted, NotificationKind.Notice };
			
			Core.GetScheduler().Dismiss(dismissedKinds);
			Core.GetScheduler().Postpone(postponedKinds);
			
			if (!this._silent)
				Core.GetAppContext().CloseScreensAbove(ScreenKind.Main);
				
			// In silent mode no screens are closed and no confirmation is asked. A declined prompt
			// returns false before UpdateFinished is subscribed.
			if (!this._silent && !Core.GetAppContext().ConfirmUpdate())
				return false;

			this.ready = true;
			Core.GetDefinitionsUpdater().UpdateFinished += new EventHandler(this.OnUpdateFinished);
			return Core.GetDefinitionsUpdater().StartUpdate(this._silent);
		}

		public override void Leave()
		{
			Core.GetDefinitionsUpdater().UpdateFinished -= new EventHandler(this.OnUpdateFinished);
			if (Core.GetScheduler().Contains(NotificationKind.DatabaseUpdated))
			{
				NotificationKind[] promptKinds = { NotificationKind.MemoryCardInserted, NotificationKind.ScanDevicePrompt };
				Core.GetScheduler().Dismiss(promptKinds);
			}
			Core.GetScanService().TryLoad();
		}

		public override void ShowUi()
		{
			if (!Core.GetDefinitionsUpdater().BringUpdaterUiToFront())
				Core.GetAppContext().ShowTopScreen();
		}

		public override void OnScreenFocused()
		{
			Core.GetDefinitionsUpdater().BringUpdaterUiToFront();
		}

		public override bool CanShowNotification(NotificationKind update)
		{
			// For some of the reasons UI is activated
			// allow updater UI to show up.

			return (
				(update == NotificationKind.InternalError) ||
				(update == NotificationKind.Notice) ||
				(update == NotificationKind.MemoryCardRemoved));
		}

		public override bool IsPersistent()
		{
			return false;
		}

		override protected void OnUpdateFinished(object sender, EventArgs e)
		{
			if (ready)
			{
				base.OnUpdateFinished(sender, e);

				if (!_silent)
					AppState.Current.ShowUi();
			}
		}
	}
}
