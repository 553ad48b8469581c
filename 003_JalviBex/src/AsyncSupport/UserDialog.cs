/*
 * Holds the MessageBox and EndDialog imports from coredll and the numbers that go with them:
 * button, icon, modality and option values that are OR-ed into MessageBox's type argument, and
 * ControlId values for the button a call returns. WindowLimits carries only a path length limit.
 * None of these classes can be instantiated.
 */
namespace AsyncSupport
{
	using System;
	using System.Runtime.InteropServices;

	/// <summary>
	/// Unsorted classes and structures.
	/// </summary>
	public class WindowLimits
	{
		/// <summary>
		/// Path length limit, in characters.
		/// </summary>
		public const int MaxPath = 260;

		private WindowLimits()
		{
		}
	}

	/// <summary>
	/// Utilities for message extensions.
	/// </summary>
	public class UserDialog
	{
		/// <summary>
		/// Button sets use the exclusive values 0 to 6, while Help is a separate bit, e.g. YesNo |
		/// Help = 0x4004.
		/// </summary>
		public class ButtonStyles
		{
			public const uint Ok = 0;
			public const uint OkCancel = 1;
			public const uint AbortRetryIgnore = 2;
			public const uint YesNoCancel = 3;
			public const uint YesNo = 4;
			public const uint RetryCancel = 5;
			public const uint CancelTryContinue = 6;
			public const uint Help = 0x4000;
		}

		public class IconStyles
		{
			/// <summary>
			/// Several names share a value. IconError and IconStop equal IconHand (0x10),
			/// IconWarning equals IconExclamation (0x30), and IconInformation equals IconAsterisk
			/// (0x40). Pass one icon per call, because OR-ing two of them gives a third: IconHand |
			/// IconQuestion = 0x30.
			/// </summary>
			public const uint IconHand = 0x00000010;
			public const uint IconQuestion = 0x00000020;
			public const uint IconExclamation = 0x00000010 | 0x00000020;
			public const uint IconAsterisk = 0x00000040;
			public const uint UserIcon = 0x00000080;
			public const uint IconWarning = 0x00000010 | 0x00000020;
			public const uint IconError = 0x00000010;
			public const uint IconInformation = 0x00000040;
			public const uint IconStop = 0x00000010;
		}

		/// <summary>
		/// Despite the class name, these are modality values. ApplicationModal is zero, so it
		/// applies whenever no other modality is OR-ed in.
		/// </summary>
		public class DefaultButtons
		{
			public const uint ApplicationModal = 0x00000000;
			public const uint SystemModal = 0x00001000;
			public const uint TaskModal = 0x00002000;
		}

		/// <summary>
		/// TopMost and ServiceNotificationNt3x share 0x40000, so a type value cannot tell them
		/// apart.
		/// </summary>
		public class ModalFlags
		{
			public const uint SetForeground = 0x00010000;
			public const uint DefaultDesktopOnly = 0x00020000;
			public const uint TopMost = 0x00040000;
			public const uint ServiceNotificationNt3x = 0x00040000;
			public const uint Right = 0x00080000;
			public const uint RtlReading = 0x00100000;
			public const uint ServiceNotification = 0x00200000;
		}

		// http://msdn.microsoft.com/library/en-us/wcedcpl/html/cerefMessageBox.asp
		[DllImport("coredll.Dll", EntryPoint = "MessageBox")] public static extern int MessageBox(IntPtr owner, string text, string caption, uint type);

		// http://msdn.microsoft.com/library/en-us/wcedcpl/html/cerfEndDialog.asp
		[DllImport("coredll.Dll", EntryPoint = "EndDialog")] public static extern bool EndDialog(IntPtr dialog, int result);

		private UserDialog()
		{
		}

		// http://msdn.microsoft.com/library/en-us/wcedcpl/html/_win32_MessageBox.asp
		public enum ControlId:int
		{
			/// <summary>
			/// These are the values MessageBox returns for the pressed button. Timeout (32000) lies
			/// outside the 1 to 11 range of the others.
			/// </summary>
			Ok = 1,
			Cancel = 0x2,
			Abort = 0x3,
			Retry = 0x4,
			Ignore = 0x5,
			Yes = 0x6,
			No = 0x7,
			Close = 0x8,
			Help = 0x9,
			TryAgain = 0xA,
			Continue = 0xB,
			Timeout = 32000,
		}
	}
}
