/*
 * Defines the contract between the update service and its form: UpdateForm implements IUpdateForm.
 * The enums carry a run's outcome, the notice to show and the current step.
 */
namespace JalviBex.Mobile.AntiVirus.Updater
{
	public interface IRefreshable
	{
		void Refresh();
	}

	public enum UpdateFlags : uint
	{
		Primary = 1u,
		Secondary = 2u
	}

	public interface IUpdateForm
	{
		System.IntPtr GetWindowHandle();

		bool ConfirmAction(string question, string title, bool showCancelAlways);

		void HandleNotification(NotificationKind evt);

		void NotifyIgnored(NotificationKind evt);

		void OnIdle();

		void ApplyOutcome(UpdateOutcome outcome);

		void SetStatusText(string text);

		UpdatePhase GetPhase();

		void SetPhase(UpdatePhase phase);

		void UpdateProgress(int value);

		void SetTotalSteps(int value);

		void SetTotalBytes(int value);
	}

	public enum UpdateOutcome
	{
		None = 0,
		Cancelled = 1,
		Succeeded = 2,
		UpToDate = 3
	}

	public enum NotificationKind
	{
		None = 0,
		Ignored = 1,
		SubscriptionTransferred = 2,
		RestartRequired = 3
	}

	/// <summary>
	/// Values follow the order of a run. UpdateForm shows Downloading and Downloaded on one row,
	/// and Installing and Installed on another.
	/// </summary>
	public enum UpdatePhase
	{
		Idle = 0,
		Checking = 1,
		Downloading = 2,
		Downloaded = 3,
		Installing = 4,
		Installed = 5
	}
}
