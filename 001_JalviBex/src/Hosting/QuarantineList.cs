/*
 * Lists the antivirus host's history, newest entry first, as two-line rows: the file name, bold
 * until the entry is seen, over a quarantined or released status. Rows are built lazily: OnPaint
 * turns a null slot of Items into a TrayItem read under the history's lock and keeps it, so Items
 * must hold one slot per history entry. In List mode only the selected row is highlighted;
 * EnableSelectionMode highlights every row, and a key press then returns to List mode with row 0
 * selected, except Up while nothing is selected. Icons are cached by file extension.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using JalviBex.Mobile.AntiVirus;
using System.IO;
using Common;
using Controls2;
using Crypto;

namespace Hosting
{
	internal class QuarantineList : ScrollableList
	{
		private Font regularFont;
		private Font boldFont;
		private IAntiVirusHost _antiVirus;
		private OptionFlag _state = OptionFlag.List;

		public OptionFlag Mode
		{
			get { return _state; }
			set { _state = value; }
		}

		Hashtable iconDictionary = new Hashtable();

		public QuarantineList(IAntiVirusHost p_antiVirus)
		{
			_antiVirus = p_antiVirus;
			_state = OptionFlag.List;
			regularFont = new Font("Nina", 10, FontStyle.Regular);
			boldFont = new Font("Nina", 10, FontStyle.Bold);


			// Measured on a bitmap: CreateGraphics would create the handle, and its first resize
			// divides by the row height set below.
			using (Bitmap b = new Bitmap(1, 1))
			using (Graphics g = Graphics.FromImage(b))
			{
				// For example, a bold "A" 12 px high gives h = 13 (13.2 truncated) and rows of 26
				// px, one line of text in each half.
				int h = (int)(g.MeasureString("A", boldFont).Height * 1.1);
				ItemHeight = h * 2;
			}
		}


		protected override void Dispose(bool disposing)
		{
			regularFont.Dispose();
			boldFont.Dispose();

			base.Dispose(disposing);
		}

		public void EnableSelectionMode()
		{
			_state = OptionFlag.Selection;
			Refresh();
		}

		public void ChangeToListState()
		{
			_state = OptionFlag.List;
			SelectedIndex = 0;
			ScrollToIndex(SelectedIndex);

			Refresh();
		}


		protected override void OnKeyDown(KeyEventArgs e)
		{
			if (base.Items.Count == 0)
			{
				base.OnKeyDown(e);
				return;
			}
			switch (e.KeyCode)
			{
				case Keys.Down:
					// Down drops the cached row just above the view, if any, and Up the last
					// visible row; each is read again from the history when next painted.
					if (TopIndex > 0)
					{
						base.Items[TopIndex - 1] = null;
					}
					if (SelectedIndex > base.Items.Count)
					{
						SelectedIndex = base.Items.Count;
						return;
					}

					break;
				case Keys.Up:
					if (LastVisibleIndex < base.Items.Count)
					{
						base.Items[LastVisibleIndex] = null;
					}
					// With nothing selected yet, the first Up only selects row 0 and skips both
					// the base handling and the mode change.
					if (SelectedIndex < 0)
					{
						SelectedIndex = 0;
						return;
					}

					break;
			}

			// The key then acts from row 0: Down selects row 1, Up stays there, and Enter clicks
			// row 0.
			if (_state == OptionFlag.Selection)
			{
				ChangeToListState();
			}
			base.OnKeyDown(e);
		}


		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = Graphics.FromImage(Buffer);

			using (SolidBrush back = new SolidBrush(BackColor))
				g.FillRectangle(back, ClientRectangle);

			int itemTop = 0;

			for (int i = TopIndex; i <= LastVisibleIndex; i++)
			{
				TrayItem fromFile;

				// A null from GetListItemObject is stored back, so that slot is read again on
				// every paint.
				if (base.Items[i] == null)
				{
					fromFile = GetListItemObject(i);
					base.Items[i] = fromFile;
				}
				else
				{
					fromFile = (TrayItem)base.Items[i];
				}
				// An item whose details can no longer be read (its storage card was taken out) is
				// about to be pruned from the list: it is not drawn.
				if (fromFile == null)
				{
					// itemTop is not advanced, so the next row is drawn in this row's place.
					continue;
				}

				Color textColor;
				// List mode highlights only the selected row; Selection mode highlights every row.
				if (i == SelectedIndex && _state == OptionFlag.List)
				{
					using (SolidBrush highlight = new SolidBrush(SystemColors.Highlight))
						g.FillRectangle(highlight, 0, itemTop,
							ClientSize.Width - (ScrollbarControl.Visible ? ScrollbarControl.Width : 0), ItemHeight);
					textColor = GetContrastColor(SystemColors.Highlight);
				}
				else if (_state == OptionFlag.Selection)
				{
					using (SolidBrush highlight = new SolidBrush(SystemColors.Highlight))
						g.FillRectangle(
							highlight, 0, itemTop,
							ClientSize.Width - (ScrollbarControl.Visible ? ScrollbarControl.Width : 0), ItemHeight);
					textColor = GetContrastColor(SystemColors.Highlight);
				}
				else
				{
					textColor = SystemColors.WindowText;
				}
				Color c;

				// Separators are white in Selection mode, where they cross the highlight, and dark
				// gray in List mode.
				c = _state == OptionFlag.Selection ? Color.White : Color.DarkGray;
				using (Pen line = new Pen(c))
					g.DrawLine(line, 1, itemTop + ItemHeight, ClientSize.Width - (ScrollbarControl.Visible ? ScrollbarControl.Width : 2), itemTop + ItemHeight);

				// A file whose icon could not be loaded gets no icon.
				if (fromFile.Icon != null)
					g.DrawIcon(fromFile.Icon, 5, itemTop + 4);
				using (SolidBrush text = new SolidBrush(textColor))
				{
					if (fromFile.Seen)
					{
						g.DrawString(fromFile.FileName, regularFont, text, 25, itemTop + 3);
					}
					else
					{
						g.DrawString(fromFile.FileName, boldFont, text, 25, itemTop + 3);
					}

					g.DrawString(fromFile.Status, regularFont, text, 25, itemTop + (ItemHeight / 2));
				}

				itemTop = itemTop + ItemHeight;
			}

			e.Graphics.DrawImage(Buffer, 0, 0);
			g.Dispose();
		}


		private Icon GetIcon(string fileName)
		{
			string ext = Path.GetExtension(fileName);
			if (!iconDictionary.Contains(ext))
			{
				Icon i = IconLoader.LoadIconFromFile(fileName, false);
				// A null icon is not cached, so the next file of that extension tries loading
				// again.
				if (i != null)
				{
					iconDictionary.Add(Path.GetExtension(fileName), i);
				}
				return i;
			}
			else
			{
				return (Icon)iconDictionary[ext];
			}

		}


		private TrayItem GetListItemObject(int itemIndex)
		{
			// The count and the read happen under one lock, so other code holding the same lock
			// cannot change the history between them.
			lock (_antiVirus.GetHistory().SyncRoot)
			{
				int quarantinedCount = _antiVirus.GetHistory().Count;

				uint id;
				string filePath;
				UpdateResult quarantineOption;
				bool isUpdatable;

				string[] threatnames;

				bool isSeen;

				// Row 0 maps to the last history entry: with 10 entries, row 2 reads entry 7.
				_antiVirus.GetHistory().GetItemAt(quarantinedCount - 1 - itemIndex, out id, out filePath, out quarantineOption, out isUpdatable, false, out threatnames, out isSeen);
			
				// UpdateResult.Failure gets the quarantined text; any other result gets the
				// released text.
				string message = (quarantineOption == UpdateResult.Failure) ? ResourceLocalizer.Translate("F.InfectedFiles.Quarantined") : ResourceLocalizer.Translate("F.InfectedFiles.Released");

                if (filePath == null)
                {
                    return null;
                }
				TrayItem retval = new TrayItem(message, Path.GetFileName(filePath), id);
				retval.Seen = isSeen;
				retval.Icon = GetIcon(filePath);

				return retval;
			}
		}
	}
}
