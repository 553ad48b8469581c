using System;
using System.Windows.Forms;
using System.Drawing;
using Controls;
using Controls2;

namespace Crypto
{
    /// <summary>
    /// Two-column list of LabelPair rows. The second column starts at a width derived from the last
    /// item's Text.
    /// </summary>
    class ItemList : ScrollableList
    {
        private const int LeftPadding = 5;

        private Font font;

        /// <summary>
        /// Event raised when the user presses Up on the first choice
        /// </summary>
        private EventHandler topReached;

        public ItemList()
        {
            font = new Font("Nina", 11, FontStyle.Regular);
            ItemHeight = 20;
        }
        /// <summary>
        /// Detach choise selecteion event
        /// </summary>
        /// <param name="handler"></param>
        public void RemoveTopReached(EventHandler handler)
        {
            topReached -= handler;
        }
        /// <summary>
        /// Attach choise selecteion event
        /// </summary>
        /// <param name="handler"></param>
        public void AddTopReached(EventHandler handler)
        {
            topReached += handler;
        }


 
        protected override void Dispose(bool disposing)
        {
            font.Dispose();
            base.Dispose(disposing);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (base.Items.Count == 0)
            {
                base.OnKeyDown(e);
                return;
            }

            Keys key = e.KeyCode;

            // Up on the first row raises the handlers added with AddTopReached. Base
            // handling still runs, but it does not move above row 0.
            if (key == Keys.Up && SelectedIndex == 0)
            {
                OnTopReached();

            }
            base.OnKeyDown(e);
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics imageBuffer = Graphics.FromImage(Buffer);

            int numberColumnWidth = GetNumberColumnWidth(imageBuffer);


            using (SolidBrush back = new SolidBrush(BackColor))
                imageBuffer.FillRectangle(back, ClientRectangle);
            int itemTop = 0;
            using (Pen line = new Pen(Color.Black))
                imageBuffer.DrawLine(line, 1, itemTop-4, ClientSize.Width - (ScrollbarControl.Visible ? ScrollbarControl.Width:2), itemTop-4);

            // data spesific vars
            int endRow = ((ScrollbarControl.Value + VisibleItemCount) < (base.Items.Count - 1) ? (ScrollbarControl.Value + VisibleItemCount) : base.Items.Count - 1);

            // Runs from the top row through endRow, which is clamped to the last item.
            for (int i = ScrollbarControl.Value; i <= endRow; i++)
            {
                // Items that are not LabelPair are skipped without advancing itemTop, so the rows
                // after them move up.
                if (base.Items[i] is LabelPair)
                {
                    LabelPair data = (LabelPair)base.Items[i];
                    Color textColor;
                    if (i == SelectedIndex)
                    {
                        using (SolidBrush highlight = new SolidBrush(SystemColors.Highlight))
                            imageBuffer.FillRectangle(highlight, 0, itemTop,
                                ClientSize.Width - (ScrollbarControl.Visible ? ScrollbarControl.Width : 0), ItemHeight);
                        textColor = GetContrastColor(SystemColors.Highlight);
                    }
                    else
                    {
                        textColor = SystemColors.WindowText;
                    }
                    using (SolidBrush text = new SolidBrush(textColor))
                    {
                        imageBuffer.DrawString(data.Text, font, text, LeftPadding, itemTop);
                        imageBuffer.DrawString(data.Label, font, text, numberColumnWidth, itemTop);
                    }
                    itemTop = itemTop + ItemHeight;

                }
            }
            e.Graphics.DrawImage(Buffer, 0, 0);

            imageBuffer.Dispose();
        }

        /// <summary>
        /// An empty list has no second column. Otherwise the last item must be a LabelPair with
        /// non-null Text. Every character of that Text but one becomes "0", then "." is added. For
        /// example, "12.5" is measured as "000." plus 10 px.
        /// </summary>
        private int GetNumberColumnWidth(Graphics g)
        {
            if (base.Items.Count == 0)
            {
                return 0;
            }
            LabelPair lastData = (LabelPair)base.Items[base.Items.Count - 1];
            String widest = lastData.Text;

            char[] chars = widest.ToCharArray();
            String zeros = string.Empty;
            for (int i = 0; i < chars.Length-1; i++)
            {
                zeros = zeros + "0";
            }

            return (int)g.MeasureString(zeros+ ".", font).Width + 10;

        }

        /// <summary>
        /// Send selection event handler
        /// </summary>
        private void OnTopReached()
        {
            if (topReached!= null)
            {
                topReached(this, new EventArgs());
            }
        }
    }
}
