/*
 * Base class for the owner-drawn lists: it keeps the items, a vertical scrollbar and an off-screen
 * bitmap, and subclasses draw rows into Buffer in OnPaint and copy it to the screen. The scrollbar
 * holds the position: Value is the top row, LargeChange the rows per page and Maximum the last
 * index, all recomputed by OnResize from the height and ItemHeight. Up and Down change
 * SelectedIndex and scroll it into view, Enter raises Clicked, and every scroll repaints.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace Controls2
{
    internal class ScrollableList : Control
    {
        private int scrollbarWidth;
        private Bitmap imageBuffer;
        private VScrollBar scrollbar;
        private ArrayList items;
        /// <summary>
        /// OnResize divides the height by this, so a subclass gives it a positive value before the
        /// control is first resized; zero would throw DivideByZeroException.
        /// </summary>
        private int itemHeight = -1;
        /// <summary>
        /// -1 means nothing selected; the SelectedIndex setter never stores it.
        /// </summary>
        private int selectedIndex = -1;

        /// <summary>
        /// Raised when the selected index changes
        /// </summary>
        public event EventHandler SelectionChanged;

        /// <summary>
        /// Raised when an item is clicked or Enter is pressed
        /// </summary>
        public event EventHandler Clicked;

        public ScrollableList()
        {
            scrollbar = new VScrollBar();
            scrollbarWidth = scrollbar.Width;
            scrollbar.Parent = this;
            scrollbar.Visible = false;
            scrollbar.SmallChange = 1;
            scrollbar.ValueChanged += new EventHandler(HandleScrollValueChanged);
            items = new ArrayList();
        }

        public ArrayList Items
        {
            get { return items; }
            set
            {
                items = value;
                // A new list changes the row count, so the scrollbar and buffer are recomputed.
                OnResize(EventArgs.Empty);
            }
        }

        public int SelectedIndex
        {
            get { return selectedIndex; }
            set
            {
                // Any out-of-range value, too large as well as negative, becomes 0: on five items,
                // 7 selects row 0. SelectionChanged is raised even when the index does not change.
                if (value < 0 || value > Items.Count - 1)
                {
                    selectedIndex = 0;
                }
                else
                {
                    selectedIndex = value;
                }
                OnSelectionChanged(EventArgs.Empty);
            }
        }

        public int TopIndex
        {
            get { return ScrollbarControl.Value; }
        }

        public int LastVisibleIndex
        {
            get
            {
                // The top row plus the page length, capped at the last index. With Value 3, a page
                // of 5 and 20 items it is 8; with 7 items it is 6; with no items it is -1, so
                // paint loops draw nothing.
                if (ScrollbarControl.Value + VisibleItemCount >= Items.Count - 1)
                {
                    return Items.Count - 1;
                }
                return ScrollbarControl.Value + VisibleItemCount;
            }
        }

        protected Bitmap Buffer
        {
            get { return imageBuffer; }
        }

        protected VScrollBar ScrollbarControl
        {
            get { return scrollbar; }
        }

        protected virtual int ItemHeight
        {
            get { return itemHeight; }
            set { itemHeight = value; }
        }

        protected int VisibleItemCount
        {
            get
            {
                // Near the end the page is shortened to the rows left: Maximum 19, page 5 and
                // Value 17 give 3.
                if (scrollbar.Value + scrollbar.LargeChange > scrollbar.Maximum)
                {
                    return scrollbar.Maximum - scrollbar.Value + 1;
                }
                return scrollbar.LargeChange;
            }
        }

        public void ScrollToIndex(int index)
        {
            // An index above the page becomes the top row, one below it the bottom row. With Value
            // 0 and a page of 5, index 5 sets Value 1.
            if (index < scrollbar.Value)
            {
                // No selection (-1) scrolls to the first row.
                scrollbar.Value = Math.Max(index, 0);
                Refresh();
                return;
            }
            if (index >= scrollbar.Value + VisibleItemCount)
            {
                scrollbar.Value = index - VisibleItemCount + 1;
                Refresh();
            }
        }

        protected virtual void OnSelectionChanged(EventArgs e)
        {
            if (SelectionChanged != null)
            {
                SelectionChanged(this, e);
            }
        }

        protected override void OnClick(EventArgs e)
        {
            if (Clicked != null)
            {
                Clicked(this, e);
            }
        }

        /// <summary>
        /// Left empty so the control is not erased before OnPaint copies the buffer over it.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        protected void HandleScrollValueChanged(object sender, EventArgs e)
        {
            Refresh();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            int index;
            switch (e.KeyCode)
            {
                case Keys.Down:
                    // Down stops at the last index and Up at 0; from no selection (-1), Down
                    // selects row 0.
                    if (SelectedIndex < scrollbar.Maximum)
                    {
                        index = SelectedIndex + 1;
                        SelectedIndex = index;
                        ScrollToIndex(index);
                        Refresh();
                    }
                    break;
                case Keys.Up:
                    if (SelectedIndex > scrollbar.Minimum)
                    {
                        index = SelectedIndex - 1;
                        SelectedIndex = index;
                        ScrollToIndex(index);
                        Refresh();
                    }
                    break;
                case Keys.Enter:
                    // Enter goes through OnClick, which raises Clicked but not the base Click
                    // event.
                    OnClick(EventArgs.Empty);
                    break;
            }
            base.OnKeyDown(e);
        }

        /// <summary>
        /// The device hands every key to the focused list; the desktop keeps the arrows for moving focus.
        /// </summary>
        protected override bool IsInputKey(Keys keyData)
        {
            return keyData == Keys.Up || keyData == Keys.Down || base.IsInputKey(keyData);
        }

        protected override void OnResize(EventArgs e)
        {
            // For example, height 100 and ItemHeight 20 give 5 rows; with 12 items the scrollbar
            // shows, the page is 5 and Maximum is 11.
            int rows = ClientSize.Height / ItemHeight;
            scrollbar.Bounds = new Rectangle(ClientSize.Width - scrollbarWidth, 0, scrollbarWidth, ClientSize.Height);
            // The buffer of the old size is released before one of the new size replaces it.
            if (imageBuffer != null)
            {
                imageBuffer.Dispose();
            }
            if (items.Count > rows)
            {
                scrollbar.Visible = true;
                scrollbar.LargeChange = rows;
                imageBuffer = new Bitmap(ClientSize.Width - scrollbarWidth, ClientSize.Height);
            }
            else
            {
                scrollbar.Visible = false;
                scrollbar.LargeChange = items.Count;
                imageBuffer = new Bitmap(ClientSize.Width, ClientSize.Height);
            }
            // An empty list keeps Maximum at 0: a Maximum of -1 would pull Minimum and Value down
            // to -1, and the top row index would stay -1 once items come.
            scrollbar.Maximum = Math.Max(items.Count - 1, 0);
        }

        /// <summary>
        /// Returns a text color that is readable on the given background
        /// </summary>
        protected Color GetContrastColor(Color color)
        {
            if (color.Equals(Color.Empty))
            {
                return Color.Black;
            }
            // Sums the channels: (0, 0, 128) gives 128 and white text, (200, 200, 0) gives 400 and
            // black text.
            int sum = color.R + color.G + color.B;
            if (sum > 256)
            {
                return Color.Black;
            }
            return Color.White;
        }
    }
}
