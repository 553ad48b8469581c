using System;
using System.Drawing;
using System.Windows.Forms;
using Hosting;
using Common;
using Controls2;
using Crypto;
using System.Collections;

namespace JalviBex.Mobile.AntiVirus
{
	/// <summary>
	/// Shows the list of infected files.
	/// </summary>
	public class InfectedFilesForm : ScanFormBase
	{
		// Controls
		private MainMenu mainMenu1;
		private MenuItem menuItem3;
		private MenuItem menuSettings;
		private MenuItem menuInfectedFileDetails;
		private Label labelNoInfections;
		private MenuItem menuItem5;
		private MenuItem menuRelease;
		private MenuItem menuDelete;
		private MenuItem menuSelectAll;
		private MenuItem menuSelectNone;
		private MenuItem menuQuarantine;

		// Members
		private IAntiVirusHost antiVirusNotifier;
		private QuarantineList FilesList;
		private int filesInList;
		private EventHandler antiVirusResetEventHandler;
		private EventHandler antiVirusListChangedHandler;


		#region DialogProperties

		public override ScreenKind GetScreenKind()
		{
			return ScreenKind.Report;
		}

		#endregion


		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="instance">Anti-virus host</param>
		public InfectedFilesForm(IAntiVirusHost instance)
		{
			this.DialogInit();
			this.MenuInit();

			antiVirusNotifier = instance;

			antiVirusResetEventHandler = new EventHandler(this.AntiVirusReset);
			antiVirusListChangedHandler = new EventHandler(this.InfectedFilesListChanged);

			this.EventHandlerInit();

			FilesList = new QuarantineList(instance);
			FilesList.Parent = this;
			// The list starts below the caption line at y 34 and fills the rest of the client
			// area.
			FilesList.Bounds = new Rectangle(0, 35, ClientSize.Width, ClientSize.Height-35);
			FilesList.SelectedIndex = 0;
			FilesList.Clicked += new System.EventHandler(this.FilesListActivated);
		}

		
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				this.EventHandlersRemove();
			}
			base.Dispose(disposing);
		}


		private void DefaultAction(object o, EventArgs e)
		{
			this.DataUpdate(null, EventArgs.Empty);
		}


		/// <remarks>
		/// Draw database information screen
		/// </remarks>
		private void DrawScreen(object o, PaintEventArgs ea)
		{
			Brush blackBrush = new SolidBrush(Color.Black);

			// Draw border lines of the caption
			using (Pen blackPen = new Pen(Color.Black))
			{
				// Upper line
				ea.Graphics.DrawLine(
					blackPen,
					0,
					34,
					Width,
					34);
			}

			using (Font titleFont = new Font("Nina", 11, FontStyle.Bold))
			{
				ea.Graphics.DrawImage(ImageResources.Logo, 0, 0);
				ea.Graphics.DrawString(ResourceLocalizer.Translate("F.InfectedFiles.InfectedFiles"), titleFont, blackBrush, 8, 12);
			}
			blackBrush.Dispose();
		}


		/// <remarks>
		/// Form is closing, remove the event handlers
		/// </remarks>
		private void Form_Closing(object o, System.ComponentModel.CancelEventArgs e)
		{
			this.EventHandlersRemove();
			// The item count seen on this screen is handed back on close. It comes from the last
			// DataUpdate.
			this.antiVirusNotifier.GetHistory().FlagFirst(this.filesInList);
		}


		/// <remarks>
		/// Used when OK button on the list control is clicked
		/// </remarks>
		private void FilesListActivated(object o, System.EventArgs e)
		{
			InfFileDetailsMenuOptions_Click(o, EventArgs.Empty);
		}

		/// <remarks>
		/// OK button clicked
		/// </remarks>
		private void MenuOk_Click(object o, EventArgs e)
		{
			// The menu is detached before Close.
			this.Menu = null;

			this.Close();
		}


		/// <remarks>
		/// Delete infected files
		/// </remarks>
		private void MenuDelete_Click(object o, EventArgs e)
		{
			ArrayList selectedItems = this.GetSelectedItems();
			switch (selectedItems.Count)
			{
				case 1:
					// Single file was deleted
					try
					{
						FileActions.ConfirmAndDelete(this.antiVirusNotifier, (uint)selectedItems[0]);
					}
					catch
					{
					}
					break;

				case 0:
					// No files was selected
					break;

				default:
					// Multiple files was deleted
					try
					{
						// The list-changed handler is detached while several files are deleted, so
						// one DataUpdate follows instead of one refresh per file. It is attached
						// again afterwards, also when the delete fails.
						this.antiVirusNotifier.GetHistory().ListChanged -= this.antiVirusListChangedHandler;
						FileActions.ConfirmAndDeleteSelected(this.antiVirusNotifier, selectedItems);
					}
					catch
					{
					}
					finally
					{
						this.antiVirusNotifier.GetHistory().ListChanged += this.antiVirusListChangedHandler;
					}

					// Draw the screen
					this.DataUpdate(o, e);
					break;
			}
		}


		/// <remarks>
		/// Select all items
		/// </remarks>
		private void menuItem19_Click(object o, EventArgs e)
		{
			this.FilesList.EnableSelectionMode();
		}


		/// <remarks>
		/// Release an infected file
		/// </remarks>
		private void menuRelease_Click(object o, EventArgs e)
		{
			ArrayList selectedItems = this.GetSelectedItems();
			switch (selectedItems.Count)
			{
				case 1:
					// Release single file
					FileActions.ConfirmRelease(this.antiVirusNotifier, (uint)selectedItems[0]);
					// A single release returns here without the DataUpdate done for multiple
					// files.
					return;

				case 0:
					// No files was selected
					break;

				default:
					// Release multiple files
					this.antiVirusNotifier.GetHistory().ItemChanged -= this.antiVirusResetEventHandler;
					FileActions.ConfirmReleaseSelected(this.antiVirusNotifier, selectedItems);
					this.antiVirusNotifier.GetHistory().ItemChanged += this.antiVirusResetEventHandler;
					this.DataUpdate(o, e);
					break;
			}
		}


		/// <remarks>
		/// Select no items
		/// </remarks>
		private void menuSelectNone_Click(object o, EventArgs e)
		{
			this.FilesList.ChangeToListState();
		}


		/// <remarks>
		/// Show infection status window
		/// </remarks>
		private void InfFileDetailsMenuOptions_Click(object o, EventArgs e)
		{
			uint key;
			if (this.selectedItem(out key))
			{
				this.antiVirusNotifier.ShowInfectedFileDetails(key);
			}
		}


		/// <remarks>
		/// Infection data was reset, update this window
		/// </remarks>
		private void AntiVirusReset(object o, System.EventArgs e)
		{
			// Invoke runs DataUpdate on the form's UI thread, because this notification may be
			// raised on another thread.
			this.Invoke(new EventHandler(this.DataUpdate));
		}


		/// <remarks>
		/// Infection files list has changed, update this window
		/// </remarks>
		private void InfectedFilesListChanged(object o, System.EventArgs e)
		{
			this.Invoke(new EventHandler(this.DataUpdate));

		}


		/// <remarks>
		/// Return selected items as an array list
		/// </remarks>
		private ArrayList GetSelectedItems()
		{
			ArrayList items = new ArrayList();
			// In multi-select mode the keys come from the history. Otherwise at most the one
			// highlighted key is returned.
			if (FilesList.Mode == OptionFlag.Selection)
			{
				// Multiple items selected
				items = this.antiVirusNotifier.GetHistory().GetIds();
			}
			else
			{
				// Single threat selected, clear existing items, if there are any
				items.Clear();
				uint key;
				if (this.selectedItem(out key))
				{
					items.Add(key);
				}
			}
			return items;
		}


		/// <remarks>
		/// If something is selected, return a key
		/// </remarks>
		private bool selectedItem(out uint key)
		{
			key = 0;
			// With an empty list this returns false and the key stays 0, so no action receives a
			// key.
			if (FilesList.Items.Count == 0)
			{
				// Nothing in the list
				return false;
			}

			// Something is selected
			int index = FilesList.SelectedIndex;
			TrayItem item = (TrayItem)FilesList.Items[index];
			key = item.Id;
			return true;
		}


		private void DataUpdate(object o, System.EventArgs e)
		{
			DataUpdate();
		}


		/// <remarks>
		/// Infection data will be updated
		/// </remarks>
		private void DataUpdate()
		{
			Cursor.Current = Cursors.WaitCursor;
			this.filesInList = antiVirusNotifier.GetHistory().Count;

			// The list is given filesInList empty slots. Its count decides below whether the list
			// or the "no infections" label is shown.
			this.FilesList.Items = new ArrayList(new TrayItem[this.filesInList]);
			// A selection past the end of the shorter list, after a deletion, is put on row 0.
			this.FilesList.SelectedIndex = this.FilesList.SelectedIndex;

			// Check if there are any infected files
			if (this.FilesList.Items.Count == 0)
			{
				this.FilesList.Visible = false;
				this.labelNoInfections.Visible = true;
				this.menuSettings.Enabled = false;
				this.labelNoInfections.Text = "(" + ResourceLocalizer.Translate("F.Main.NoInfections") + ")";
			}
			else
			{
				this.FilesList.Visible = true;
				this.menuSettings.Enabled = true;
				this.labelNoInfections.Visible = false;
				this.labelNoInfections.Text = "";
				this.FilesList.Invalidate();
				// The bounds are reset to the same layout as in the constructor before scrolling
				// to the selection.
				this.FilesList.Bounds = new Rectangle(0, 35, ClientSize.Width, ClientSize.Height-35);
				this.FilesList.ScrollToIndex(this.FilesList.SelectedIndex);
			}

			Cursor.Current = Cursors.Default;
		}

		/// <remarks>
		/// Set event handler methods
		/// </remarks>
		private void EventHandlerInit()
		{
			// Both handlers are stored in fields so EventHandlersRemove can remove the same
			// instances.
			this.antiVirusNotifier.GetHistory().ItemChanged += this.antiVirusResetEventHandler;
			this.antiVirusNotifier.GetHistory().ListChanged += this.antiVirusListChangedHandler;
		}


		/// <remarks>
		/// Remove event handler methods
		/// </remarks>
		private void EventHandlersRemove()
		{
			this.antiVirusNotifier.GetHistory().ItemChanged -= this.antiVirusResetEventHandler;
			this.antiVirusNotifier.GetHistory().ListChanged -= this.antiVirusListChangedHandler;
		}


		/// <remarks>
		/// Initialize menus
		/// </remarks>
		private void MenuInit()
		{
			this.menuInfectedFileDetails.Text = ResourceLocalizer.Translate("F.InfectedFiles.MI.Details");
			this.menuSelectAll.Text =  ResourceLocalizer.Translate("F.InfectedFiles.SelectAll");
			this.menuSelectNone.Text = ResourceLocalizer.Translate("SP.InfectedFiles.SelectNone");
			this.menuSettings.Text = ResourceLocalizer.Translate("SP.Menu.Menu");
			this.menuRelease.Text = ResourceLocalizer.Translate("F.InfectedFiles.MI.Release");
			this.menuQuarantine.Text = ResourceLocalizer.Translate("F.InfectedFiles.MI.Quarantine");
			this.menuDelete.Text = ResourceLocalizer.Translate("F.InfectedFiles.MI.Delete");
			this.menuItem3.Text = ResourceLocalizer.Translate("SP.Menu.Done");
		}


		/// <remarks>
		/// Initialize dialog controls
		/// </remarks>
		private void DialogInit()
		{
			this.mainMenu1 = new MainMenu();
			this.menuItem3 = new MenuItem();
			this.menuSettings = new MenuItem();
			this.menuInfectedFileDetails = new MenuItem();
			this.menuRelease = new MenuItem();
			this.menuQuarantine = new MenuItem();
			this.menuDelete = new MenuItem();
			this.menuItem5 = new MenuItem();
			this.menuSelectAll = new MenuItem();
			this.menuSelectNone = new MenuItem();

			this.labelNoInfections = new Label();
			this.labelNoInfections.Parent = this;

			this.mainMenu1.MenuItems.Add(this.menuItem3);
			this.mainMenu1.MenuItems.Add(this.menuSettings);
			this.menuItem3.Text = "Done";
			this.menuItem3.Click += new EventHandler(this.MenuOk_Click);
			this.menuSettings.MenuItems.Add(this.menuInfectedFileDetails);
			this.menuSettings.MenuItems.Add(this.menuRelease);
			this.menuSettings.MenuItems.Add(this.menuQuarantine);
			this.menuSettings.MenuItems.Add(this.menuDelete);
			this.menuSettings.MenuItems.Add(this.menuItem5);
			this.menuSettings.MenuItems.Add(this.menuSelectAll);
			this.menuSettings.MenuItems.Add(this.menuSelectNone);
			this.menuSettings.Text = "Menu";
			this.menuInfectedFileDetails.Text = "Details";
			this.menuInfectedFileDetails.Click += new EventHandler(this.InfFileDetailsMenuOptions_Click);
			this.menuRelease.Text = "Release";
			this.menuRelease.Click += new EventHandler(this.menuRelease_Click);
			this.menuQuarantine.Text = "Quarantine";
			this.menuQuarantine.Click += new EventHandler(this.menuQuarantine_Click);
			this.menuDelete.Text = "Delete";
			this.menuDelete.Click += new EventHandler(this.MenuDelete_Click);
			this.menuItem5.Text = "-";
			this.menuSelectAll.Text = "Select All";
			this.menuSelectAll.Click += new EventHandler(this.menuItem19_Click);
			this.menuSelectNone.Text = "Select None";
			this.menuSelectNone.Click += new EventHandler(this.menuSelectNone_Click);

			this.labelNoInfections.Font = new Font("Nina", 11, FontStyle.Regular);
			this.labelNoInfections.ForeColor = SystemColors.WindowText;
			this.labelNoInfections.Location = new Point(8, 96);
			this.labelNoInfections.Size = new Size(160, 24);
			this.labelNoInfections.TextAlign = ContentAlignment.TopCenter;
			this.Menu = this.mainMenu1;
			this.Text = "";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.Form_Closing);
			// The list is first filled on Load, after the constructor has created FilesList.
			this.Load += new EventHandler(this.DefaultAction);
			this.Paint += new PaintEventHandler(this.DrawScreen);
		}

		private void menuQuarantine_Click(object sender, EventArgs e)
		{
			ArrayList selectedItems = this.GetSelectedItems();
			// The reset handler is detached while each key is quarantined and attached again
			// before one final refresh.
			this.antiVirusNotifier.GetHistory().ItemChanged -= this.antiVirusResetEventHandler;
			// Each element of the ArrayList is unboxed as a uint key.
			foreach (uint key in selectedItems)
			{
				// Quarantine each selected file
				this.antiVirusNotifier.GetHistory().QuarantineItem(key);
			}
			this.antiVirusNotifier.GetHistory().ItemChanged += this.antiVirusResetEventHandler;
			this.DataUpdate();
		}
	}
}
