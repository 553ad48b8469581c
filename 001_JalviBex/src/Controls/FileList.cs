/*
 * Draws a list of file paths, one row per path, showing an icon and the bare file name. Rows are
 * built lazily: OnPaint turns a null slot of Items into a ScanItem from the path at the same index
 * and keeps it there, so Items must hold one slot per path. Icons are cached by extension. Down
 * and Up can each clear one cached row before the base class moves the selection, so that row is
 * rebuilt the next time it is painted.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Collections;
using JalviBex.Mobile.AntiVirus;
using Common;
using Cipher;
using Controls2;

namespace Controls
{
    internal class FileList : ScrollableList
	{
		private const int LeftPadding = 5;
		private const int DefaultItemHeight = 25;
        private Font font;
        private ArrayList files = new ArrayList();

		Hashtable iconDictionary = new Hashtable();

        public FileList(ArrayList p_files)
		{
            files = p_files;
			font = new Font("Nina", 11, FontStyle.Regular);
            ItemHeight = 20;
		}

		protected override void Dispose(bool disposing)
		{
			font.Dispose();
			base.Dispose(disposing);
		}
 
		protected override void OnKeyDown(KeyEventArgs e)
		{
			switch (e.KeyCode)
			{
				case Keys.Down:
					// Down drops the cached row just above the view, if there is one; Up drops the
					// last visible row.
					if (TopIndex > 0)
					{
						base.Items[TopIndex - 1] = null;
					}
					break;
				case Keys.Up:
					if (LastVisibleIndex < base.Items.Count)
					{
						base.Items[LastVisibleIndex] = null;
					}
					break;
			}
			base.OnKeyDown(e);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = Graphics.FromImage(Buffer);

			using (SolidBrush back = new SolidBrush(BackColor))
				g.FillRectangle(back, ClientRectangle);

			int itemTop = 0;

			// Each visible row is drawn into the shared buffer, which is copied to the screen once
			// at the end.
			for (int i = TopIndex; i <= LastVisibleIndex; i++)
			{
                ScanItem fileObj;

				if (base.Items[i] == null)
				{
					fileObj = GetListItemObject(i);
					base.Items[i] = fileObj;
				}
				else
				{
					fileObj = (ScanItem)base.Items[i];
				}

				Color textColor;
				if (i == SelectedIndex)
				{
					using (SolidBrush highlight = new SolidBrush(SystemColors.Highlight))
						g.FillRectangle(highlight, 0, itemTop,
							ClientSize.Width - (ScrollbarControl.Visible ? ScrollbarControl.Width : 0), ItemHeight);
					textColor = GetContrastColor(SystemColors.Highlight);

				}
				else
				{
					textColor = SystemColors.WindowText;
				}


				// The icon is drawn at the row top and the name at x 25, both in one line of text.
				// A file whose icon could not be loaded gets no icon.
				if (fileObj.Icon != null)
					g.DrawIcon(fileObj.Icon, LeftPadding, itemTop);
                
                // Only the name part is shown, so two paths ending in the same file name look the
                // same.
                string shortenFile = Path.GetFileName(fileObj.Name);
                using (SolidBrush text = new SolidBrush(textColor))
                    g.DrawString(shortenFile, font, text, 25, itemTop);

				itemTop = itemTop + ItemHeight;
			}

			e.Graphics.DrawImage(Buffer, 0, 0);
			g.Dispose();
		}


        /// <summary>
        /// Get icon for given file
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
		private Icon GetIcon(string fileName)
		{
			string ext = Path.GetExtension(fileName);
			// The first file of an extension decides the icon for all later files of that
			// extension; a null result is stored too, so those files also get no icon.
			if (!iconDictionary.Contains(ext))
			{
				Icon i = IconLoader.LoadIconFromFile(fileName, false);
				iconDictionary.Add(Path.GetExtension(fileName), i);
				return i;
			}
			else
			{
				return (Icon)iconDictionary[ext];
			}

		}

        /// <summary>
        /// Get file data from file array
        /// </summary>
        /// <param name="itemIndex"></param>
        /// <returns></returns>
		private ScanItem GetListItemObject(int itemIndex)
		{
            string filePath = (string)files[itemIndex];
            ScanItem retval = new ScanItem(filePath);
            // Count receives the total row count, not itemIndex.
            retval.Count = base.Items.Count;
            retval.Icon = GetIcon(filePath);
            return retval;
        }
	}
}
