using System;
using System.Collections;
using System.Collections.Specialized;
using System.Windows.Forms;
using Common;
using Cipher;

namespace JalviBex.Mobile.AntiVirus
{
	/// <summary>
	/// Abstract class to be inherited by the UI handling classes, offering general helper methods.
	/// </summary>
	public abstract class ScreenManager : IAppContext
	{
		private IAntiVirusHost _uiEngine;
		private ScanFormBase topLevelForm;

		/// <summary>
		/// Abstract method to be overridden by implementing class, containing the logic for calling the specific dialog.
		/// </summary>
		/// <param name="type">Specifying the dialog to be constructed.</param>	
		/// <param name="parameter">Specifying the possible parameter passed for the dialog to be constructed.</param>
		/// <returns>The form that was created.</returns>
		protected abstract Form CreateScreen(ScreenKind type, object parameter);

		/// <summary>
		/// Abstract property to be overridden by implementing class, containing the title of the current form.
		/// </summary>
		protected abstract string Caption { get; }

		/// <summary>
		/// Yes is the default button; the result is true only for Yes.
		/// </summary>
		public static bool ConfirmDeviceRestart()
		{
			DialogResult res = MessageBox.Show(ResourceLocalizer.Translate("M.ConfirmDeviceRestart"), ResourceLocalizer.Translate("ApplicationTitle"), MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
			return (res == DialogResult.Yes);
		}

		public ScanFormBase GetCurrentScreen()
		{
			if (_uiForms.Count < 1)
				return null;
			else
				return (ScanFormBase)_uiForms[_uiForms.Count - 1];
		}

		private ArrayList _uiForms = new ArrayList();
		private readonly HybridDictionary _uiStackSortOrderList = new HybridDictionary();
		private bool m_UIWindowDeleteInProgress = false;


		/// <summary>
		/// Stack order per screen kind. A screen closes every screen with a higher number. Kinds of
		/// equal rank (for example, 1 for Settings, Updates and ScanProgress) replace each other on
		/// focus.
		/// </summary>
		public ScreenManager(IAntiVirusHost engine)
		{
			_uiEngine = engine;

			_uiStackSortOrderList[ScreenKind.Main] = 0;
			_uiStackSortOrderList[ScreenKind.ScanProgress] = 1;
			_uiStackSortOrderList[ScreenKind.Report] = 2;
			_uiStackSortOrderList[ScreenKind.ItemDetails] = 3;
			_uiStackSortOrderList[ScreenKind.InfectedFiles] = 2;
			_uiStackSortOrderList[ScreenKind.FileDetails] = 3;
			_uiStackSortOrderList[ScreenKind.Settings] = 1;
			_uiStackSortOrderList[ScreenKind.Updates] = 1;
			_uiStackSortOrderList[ScreenKind.Message2] = 4;
		}

		/// <summary>
		/// Implements the process for bringing the last displayed dialog in to foreground or
		/// opening the main window if there are no forms.
		/// </summary>
		public void ShowTopScreen()
		{
			if (_uiForms.Count < 1)
			{
				this.OpenScreen(ScreenKind.Main, null);
				return;
			}

			ScanFormBase frm = (ScanFormBase)_uiForms[_uiForms.Count - 1];
			// Sets the low bit of the handle before the call, then widens it through uint.
			JalviBex.Common.PInvokeLibrary.Winuser.SetForegroundWindow((IntPtr)(long)(uint)((int)frm.GetWindowHandle() | 0x00000001));
			// The device raises GotFocus for the form brought to the top; Mono's forms, whose focus
			// goes to a child control, do not.
			_UIWindow_GotFocus(frm, EventArgs.Empty);
		}


		/// <summary>
		/// Asks the user to confirm quitting the application when needed.
		/// </summary>
		/// <returns>Boolean value for specifiying if application can quit.</returns>
		public bool ConfirmExit()
		{
			string strMessage;

			// The long prompt takes priority when history has items. With no history and automatic
			// updates off, the app quits without asking.
			if (_uiEngine.GetHistory().Count > 0)
			{
				strMessage = ResourceLocalizer.Translate("M.ConfirmExit.Long");
			}
			else if (_uiEngine.GetScanService().GetAutomaticUpdate())
			{
				strMessage = ResourceLocalizer.Translate("M.ConfirmExit.Short");
			}
			else
			{
				return true;
			}

			// Display user confirmation dialog for the exit
			DialogResult res = this.ShowMessage(strMessage, ResourceLocalizer.Translate("M.ConfirmExit.Caption"),
				MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2);
			return (res == DialogResult.Yes);
		}


		/// <summary>
		/// The default method for confirmation dialog.
		/// </summary>
		/// <returns>Whether the user confirmed.</returns>
		public virtual bool ConfirmProductActivation()
		{
			DialogResult res = this.ShowMessage(ResourceLocalizer.Translate("M.ConfirmUpdate"), ResourceLocalizer.Translate("M.ConfirmProductActivation.Caption"),
				MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
			return (res == DialogResult.Yes);
		}

		public bool ConfirmUpdate()
		{
			DialogResult res = this.ShowMessage(ResourceLocalizer.Translate("M.ConfirmUpdate"), ResourceLocalizer.Translate("M.ConfirmUpdate.Caption"),
				MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
			return (res == DialogResult.Yes);
		}

		/// <summary>
		/// The method for displaying ShowMessage dialog that handles bringing of last dialog into foreground.
		/// </summary>
		/// <param name="text">Specifying the text that will be displayed in MessageBox.</param>
		/// <param name="caption">Specifying the caption that will be displayed in MessageBox.</param>
		/// <param name="buttons">Specifying the button configuration that will be displayed in MessageBox.</param>
		/// <param name="icon">Specifying the icon that will be displayed in MessageBox.</param>
		/// <param name="defaultButton">Specifying the default button.</param>
		/// <returns>MessageBox result as a DialogResult.</returns>
		public virtual DialogResult ShowMessage(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
		{
			this.ShowTopScreen();
			return MessageBox.Show(text, caption, buttons, icon, defaultButton);
		}


		/// <summary>
		/// The method for checking if the screen type is created already or not.
		/// </summary>
		/// <param name="type">Specifying the form type that is being constructed.</param>
		/// <returns>Whether the specified form type already exists.</returns>
		public bool IsScreenOpen(ScreenKind type)
		{
			if (_GetFormPointer(type) == null)
				return false;

			return true;
		}


		/// <summary>
		/// The method for creating or bringing into foreground the given form.
		/// </summary>
		/// <param name="type">Specifying the form type that is to be current.</param>
		/// <param name="parameter">Specifying the possible parameter passed for the dialog to be constructed.</param>
		/// <returns>Whether the creation and/or bringing into foreground the specified form type was succesful.</returns>
		public bool OpenScreen(ScreenKind type, object parameter)
		{
			return OpenScreen(type, parameter, null);
		}


		/// <summary>
		/// The method for creating or bringing into foreground the given form. Basic method.
		/// </summary>
		/// <param name="type">Specifying the form type that is to be current.</param>
		/// <param name="parameter">Specifying the possible parameter passed for the dialog to be constructed.</param>
		/// <param name="e">EventHandler for Disposed event handling.</param>
		/// <returns>Whether the creation and/or bringing into foreground the specified form type was succesful.</returns>
		public bool OpenScreen(ScreenKind type, object parameter, EventHandler e)
		{
			Form frm;
			uint itemId;
			ArrayList ids;

			try
			{
				Cursor.Current = Cursors.WaitCursor;

				// Close possible form of the same type before opening another one
				if (parameter != null)
				{
					this._RemoveFrm(type);
				}

				if (type == ScreenKind.Report)
				{
					// A report with exactly one history item opens that item's details directly.
					if (_uiEngine.GetHistory().Count == 1)
					{
						ids = _uiEngine.GetHistory().GetIds();
						if (ids.Count == 1)
						{
							itemId = (uint)ids[0];
							return this.OpenScreen(ScreenKind.ItemDetails, itemId, e);
						}
					}
				}
				else if (type == ScreenKind.InfectedFiles)
				{
					// The parameter must be an ArrayList here; a bad cast is caught and returns
					// false.
					ArrayList files = (ArrayList)parameter;

					if (files.Count == 1)
					{
						return this.OpenScreen(ScreenKind.FileDetails, files[0], e);
					}
				}
				else if (type == ScreenKind.ScanProgress)
				{
					this.CloseScreensAbove(ScreenKind.Main);
				}

				frm = _GetFormPointer(type);
				if (frm == null)
				{
					try
					{
						frm = CreateScreen(type, parameter);

						if (frm == null)
						{
							return false;
						}

						_Add(frm);
						if (e != null)
							frm.Disposed += e;

						frm.Show();
					}
					catch
					{
						throw;
					}
				}
				else
				{
					// An existing screen is moved to the top of the stack rather than recreated.
					_uiForms.Remove(frm);
					_uiForms.Add(frm);
				}

				this.ShowTopScreen();
				return true;
			}
			catch
			{
				return false;
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
		}


		/// <summary>
		/// The method for closing all forms from the stack if the form type is
		/// higher in the stack order.
		/// </summary>
		/// <param name="type">Specifying the form type that is to be current.</param>
		public void CloseScreensAbove(ScreenKind type)
		{
			int _index;
			int _formTypeOrder;

			ScanFormBase frm;
			// Walks backwards because _RemoveFrm shrinks the list.
			for (_index = (_uiForms.Count - 1); _index >= 0; _index--)
			{
				frm = (ScanFormBase)_uiForms[_index];
				// A screen kind not listed in the order table gives null and throws on unboxing.
				_formTypeOrder = (int)_uiStackSortOrderList[frm.GetScreenKind()];

				if (_formTypeOrder > (int)_uiStackSortOrderList[type])
				{
					_RemoveFrm(frm);
				}
			}
		}


		/// <summary>
		/// The method for closing all forms from the stack whether the form types are
		/// higher or lower in the stack order.
		/// </summary>
		public void CloseAllScreens()
		{
			for (int i = (_uiForms.Count - 1); i >= 0; i--)
			{
				_RemoveFrm((Form)_uiForms[i]);
			}
		}


		/// <summary>
		/// The method for closing all forms of the given type.
		/// </summary>
		/// <param name="type">Specifying the form type that is to be closed.</param>
		public void CloseScreens(ScreenKind type)
		{

			ScanFormBase frm;
			for (int i = (_uiForms.Count - 1); i >= 0; i--)
			{
				frm = (ScanFormBase)_uiForms[i];
				if (frm.GetScreenKind() == type)
				{
					_RemoveFrm(frm);
				}
			}
		}


		/// <summary>
		/// Method for adding a new form handler when a new form is constructed.
		/// Creates EventHandlers for form closing, form getting/losing focus and form disposing.
		/// </summary>
		/// <param name="frm">A new dialog object.</param>
		private void _Add(Form frm)
		{
			frm.Text = "";
			frm.Closed += new EventHandler(this._UIWindow_Closed);
			frm.Disposed += new EventHandler(this._UIWindow_Disposed);
			frm.GotFocus += new EventHandler(this._UIWindow_GotFocus);
			frm.Activated += new EventHandler(this._UIWindow_Activated);
			frm.Deactivate += new EventHandler(this._UIWindow_Deactivated);
			_uiForms.Add(frm);
		}

		/// <summary>
		/// The method for closing the dialog.
		/// </summary>
		/// <param name="sender">Form object that generated the Closed event.</param>
		/// <param name="e">Event arguments associated with the event. No arguments are expected.</param>
		private void _UIWindow_Closed(object sender, EventArgs e)
		{
			Form frm = (Form)sender;
			_uiForms.Remove(frm);

			// Records whether the closed form was the top one, so that the Disposed handler
			// refocuses the next screen.
			m_UIWindowDeleteInProgress = sender == topLevelForm;

			frm.Dispose();
		}

		/// <summary>
		/// The method for updating the stack after the dialog has been closed.
		/// </summary>
		/// <param name="sender">Form object that generated the Disposed event.</param>
		/// <param name="e">Event arguments associated with the event. No arguments are expected.</param>
		private void _UIWindow_Disposed(object sender, EventArgs e)
		{
			_uiForms.Remove(sender);

			// Disposing a screen also closes the screens ranked above it.
			int _closedFormSortOrder = (int)_uiStackSortOrderList[((ScanFormBase)sender).GetScreenKind()];
			
			for (int _index = (_uiForms.Count - 1); _index >= 0; _index--)
			{
				ScanFormBase form = (ScanFormBase)_uiForms[_index];

				if ((int)_uiStackSortOrderList[form.GetScreenKind()] > _closedFormSortOrder)
				{
					_RemoveFrm(form);
				}
			}
			
			if (m_UIWindowDeleteInProgress && _uiForms.Count > 0)
			{
				this.ShowTopScreen();
			}
			
			m_UIWindowDeleteInProgress = false;
		}

		/// <summary>
		/// The method for bringing the dialog into foreground and closing the forms that have
		/// the same or a higher stack order.
		/// </summary>
		/// <param name="sender">Form object that generated the GotFocus event.</param>
		/// <param name="e">Event arguments associated with the event. No arguments are expected.</param>
		private void _UIWindow_GotFocus(object sender, EventArgs e)
		{
			if (sender != null && sender is ScanFormBase)
			{
				// Move the active window to the of the FormList
				topLevelForm = (ScanFormBase)sender;
				topLevelForm.Text = this.Caption;

				// Moving the focused form to the end keeps GetCurrentScreen returning it.
				if (topLevelForm != this.GetCurrentScreen())
				{
					_uiForms.Remove(topLevelForm);
					_uiForms.Add(topLevelForm);
				}

				int _activePageOrderNumber = (int)_uiStackSortOrderList[topLevelForm.GetScreenKind()];

				ScanFormBase frm;
				// Starts below the top element: forms at the same or a higher rank than the
				// focused one are closed, and only the focused form keeps a caption.
				for (int _index = (_uiForms.Count - 2); _index >= 0; _index--)
				{
					frm = (ScanFormBase)_uiForms[_index];

					frm.Text = "";
					if ((int)_uiStackSortOrderList[frm.GetScreenKind()] >= _activePageOrderNumber)
					{
						_RemoveFrm(frm);
					}
				}
			}

			_uiEngine.OnScreenFocused();
		}

		/// <summary>
		/// The method for updating the topLevelForm when formerly deactivated form has been activated.
		/// </summary>
		/// <param name="sender">Form object that generated the Activated event.</param>
		/// <param name="e">Event arguments associated with the event. No arguments are expected.</param>
		private void _UIWindow_Activated(object sender, EventArgs e)
		{
			topLevelForm = (ScanFormBase)sender;
		}

		/// <summary>
		/// The method for updating the topLevelForm when current topLevelForm has been deactivated.
		/// </summary>
		/// <param name="sender">Form object that generated the Deactivate event.</param>
		/// <param name="e">Event arguments associated with the event. No arguments are expected.</param>
		private void _UIWindow_Deactivated(object sender, EventArgs e)
		{
			if (sender == topLevelForm)
				topLevelForm = null;
		}


		/// <summary>
		/// The method for getting the constructed dialog from the form stack.
		/// </summary>
		/// <param name="type">Specifying the dialog to be constructed.</param>
		/// <returns>The object pointer of the constructed dialog as a Form.</returns>
		private Form _GetFormPointer(ScreenKind type)
		{
			// Iterate through the dialog stack and look for the one that matches
			foreach (ScanFormBase frmu in _uiForms)
			{								
				if (frmu.GetScreenKind() == type)
				{
					return frmu;
				}
			}
			return null;
		}


		/// <summary>
		/// Method for closing the given Form if this form instance exists.
		/// </summary>
		/// <param name="type">Specifying the dialog to be closed.</param>
		private void _RemoveFrm(ScreenKind type)
		{
			// Disposes only the first match. Its Disposed handler removes it from the list during
			// the foreach.
			foreach (ScanFormBase frmu in _uiForms)
			{

				if (frmu.GetScreenKind() == type)
				{
					frmu.Dispose();
					return;
				}
			}
		}


		/// <summary>
		/// Method for closing the given Form and removing the form handlers.
		/// </summary>
		/// <param name="frm">The Form object of the constructed dialog.</param>
		private void _RemoveFrm(Form frm)
		{
			// Handlers are detached before disposal so the Disposed handler does not also act on
			// the stack.
			_uiForms.Remove(frm);
			
			frm.Closed -= new EventHandler(this._UIWindow_Closed);
			frm.Disposed -= new EventHandler(this._UIWindow_Disposed);
			frm.GotFocus -= new EventHandler(this._UIWindow_GotFocus);
			frm.Activated -= new EventHandler(this._UIWindow_Activated);
			frm.Deactivate -= new EventHandler(this._UIWindow_Deactivated);
			frm.Dispose();
		}

	}
}
