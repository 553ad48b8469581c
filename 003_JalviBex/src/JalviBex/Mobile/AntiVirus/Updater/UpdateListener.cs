/*
 * Lets the worker thread drive the form. Each public method wraps its data in an EventArgs
 * subclass and passes it to a WindowMessenger, which invokes OnDispatched with it, and
 * OnDispatched calls the matching IUpdateForm method. Confirm reads Answer from the same
 * ConfirmEventArgs after Dispatch returns, so it relies on the handler having run by then. The
 * EventArgs classes below only carry values between the two sides; Phase, Text and Answer are the
 * only ones that can be changed after construction.
 */
using System;


/**
 *
 * The listener utility class, used to inform the user interface about various
 * update events and properties
 *
 **/
namespace JalviBex.Mobile.AntiVirus.Updater
{
	public class UpdateListener
	{
		private IUpdateForm form = null;

		private global::Crypto.WindowMessenger dispatcher = new global::Crypto.WindowMessenger();

		/// <summary>
		/// Kept private so every listener is built with a form.
		/// </summary>
		private UpdateListener()
		{
		}

		public UpdateListener(IUpdateForm listener)
		{
			form = listener;
		}

		public void Notify(NotificationKind action)
		{
			Dispatch(new NotificationEventArgs(action, false));
		}

		/// <summary>
		/// visible true sends the kind to NotifyIgnored, and false sends it to HandleNotification.
		/// </summary>
		public void Notify(NotificationKind action, bool visible)
		{
			Dispatch(new NotificationEventArgs(action, visible));
		}

		public void SetStatusText(string stepIndicator)
		{
			Dispatch(new StatusTextEventArgs(stepIndicator));
		}

		public void SetPhase(UpdatePhase type)
		{
			Dispatch(new PhaseEventArgs(type));
		}

		/// <summary>
		/// Takes the running byte total for the current download, not the size of the latest chunk.
		/// </summary>
		public void ReportProgress(int bytesRead)
		{
			Dispatch(new ProgressEventArgs(bytesRead));
		}

		public void SetTotalSteps(int total)
		{
			Dispatch(new ProgressTotalEventArgs(total, false));
		}

		/// <summary>
		/// Both totals use ProgressTotalEventArgs; its Bytes flag tells OnDispatched whether to
		/// call SetTotalBytes or SetTotalSteps.
		/// </summary>
		public void SetTotalBytes(int total)
		{
			Dispatch(new ProgressTotalEventArgs(total, true));
		}

		/// <summary>
		/// Blocks the worker thread until the form has answered, then returns that answer.
		/// </summary>
		public bool Confirm(string question, string caption, bool defaultValue)
		{
			ConfirmEventArgs question_event = new ConfirmEventArgs(question, caption, defaultValue);
			Dispatch(question_event);
			return question_event.Answer;
		}

		public void SetOutcome(UpdateOutcome result)
		{
			Dispatch(new OutcomeEventArgs(result));
		}

		private void Dispatch(EventArgs e)
		{
			dispatcher.Invoke(new EventHandler(this.OnDispatched), null, e);
		}

		/// <summary>
		/// Notification and Outcome are tested with separate if statements and the rest with an
		/// else-if chain. Each argument is one of these unrelated classes, so only one branch runs
		/// for it.
		/// </summary>
		private void OnDispatched(object sender, EventArgs e)
		{
			if (e is NotificationEventArgs)
			{
				NotificationEventArgs ue = ((NotificationEventArgs)e);

				if (ue.Visible == true)
				{
					form.NotifyIgnored(ue.Kind);
				}
				else
				{
					form.HandleNotification(ue.Kind);
				}
			}

			if (e is OutcomeEventArgs)
			{
				OutcomeEventArgs ue = ((OutcomeEventArgs)e);
				form.ApplyOutcome(ue.Outcome);
			}

			if (e is PhaseEventArgs)
			{
				PhaseEventArgs ue = ((PhaseEventArgs)e);
				form.SetPhase(ue.Phase);
			}

			else if (e is StatusTextEventArgs)
			{
				StatusTextEventArgs ue = ((StatusTextEventArgs)e);
				form.SetStatusText(ue.Text);
			}

			else if (e is ProgressEventArgs)
			{
				ProgressEventArgs ue = ((ProgressEventArgs)e);
				form.UpdateProgress(ue.Value);
			}

			else if (e is ProgressTotalEventArgs)
			{
				ProgressTotalEventArgs ue = ((ProgressTotalEventArgs)e);
				if (ue.Bytes)
					form.SetTotalBytes(ue.Value);
				else
					form.SetTotalSteps(ue.Value);
			}

			else if (e is ConfirmEventArgs)
			{
				ConfirmEventArgs ue = ((ConfirmEventArgs)e);

				// The form's reply is written back into the event object that Confirm still holds.
				if (form.ConfirmAction(ue.Question, ue.Caption, ue.DefaultValue) == true)
				{
					ue.Answer = true;
				}
				else
				{
					ue.Answer = false;
				}
			}
		}
	}


	/// <summary>
	/// Visible chooses between the form's NotifyIgnored and HandleNotification.
	/// </summary>
	public class NotificationEventArgs : EventArgs
	{
		private NotificationKind kind;
		private bool visible = false;

		protected NotificationEventArgs()
		{
		}

		public NotificationEventArgs(NotificationKind action, bool visible)
		{
			kind = action;
			this.visible = visible;
		}

		public NotificationKind Kind
		{
			get { return kind; }
		}

		public bool Visible
		{
			get { return visible; }
		}
	}


	public class OutcomeEventArgs : EventArgs
	{
		private UpdateOutcome outcome;

		protected OutcomeEventArgs()
		{
		}

		public OutcomeEventArgs(UpdateOutcome result)
		{
			outcome = result;
		}

		public UpdateOutcome Outcome
		{
			get { return outcome; }
		}
	}


	public class PhaseEventArgs : EventArgs
	{
		private UpdatePhase phase;

		protected PhaseEventArgs()
		{
		}

		public PhaseEventArgs(UpdatePhase type)
		{
			phase = type;
		}

		public UpdatePhase Phase
		{
			get { return phase; }
			set { phase = value; }
		}
	}


	public class StatusTextEventArgs : EventArgs
	{
		private string text;

		protected StatusTextEventArgs()
		{
		}

		public StatusTextEventArgs(string stepIndicator)
		{
			text = stepIndicator;
		}

		public string Text
		{
			get { return text; }
			set { text = value; }
		}
	}


	public class ProgressEventArgs : EventArgs
	{
		private int value;

		protected ProgressEventArgs()
		{
		}

		public ProgressEventArgs(int bytesRead)
		{
			value = bytesRead;
		}

		public int Value
		{
			get { return value; }
		}
	}


	/// <summary>
	/// Total of a download: in bytes for the database, in steps for the software.
	/// </summary>
	public class ProgressTotalEventArgs : EventArgs
	{
		private int value;
		private bool bytes;

		public ProgressTotalEventArgs(int total, bool bytes)
		{
			value = total;
			this.bytes = bytes;
		}

		public int Value
		{
			get { return value; }
		}

		public bool Bytes
		{
			get { return bytes; }
		}
	}


	/// <summary>
	/// Carries a question to the form and the answer back; Answer defaults to false until
	/// OnDispatched sets it.
	/// </summary>
	public class ConfirmEventArgs : EventArgs
	{
		bool defaultValue = false;

		string question = "";
		string caption = "";

		bool answer = false;

		protected ConfirmEventArgs()
		{
		}

		public ConfirmEventArgs(string question, string caption, bool defaultValue)
		{
			this.question = question;
			this.caption = caption;
			this.defaultValue = defaultValue;
		}

		public bool DefaultValue
		{
			get { return defaultValue; }
		}

		public string Question
		{
			get { return question; }
		}

		public string Caption
		{
			get { return caption; }
		}

		public bool Answer
		{
			get { return answer; }
			set { answer = value; }
		}
	}
}
