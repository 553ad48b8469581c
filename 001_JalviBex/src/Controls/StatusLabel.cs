/*
 * A two-row list used as a one-line label: Text reads and writes Items[1], and Items[0] is never
 * drawn. OnPaint fills the whole control with the highlight color when row 1 is selected,
 * otherwise with the window color, and draws Items[1] underlined at x 22 in a contrasting or
 * blue-violet color. Key presses reach the base handler only while row 1 is selected.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Controls2;

namespace Controls
{
    class StatusLabel : ScrollableList
    {
        private const int LeftPadding = 22;

        public override string Text
        {
            get
            {
                return (String)Items[1];
            }
            set
            {
                Items[1] = value;
            }
        }

        public StatusLabel()
        {
            base.Items.Add(string.Empty);
            base.Items.Add(string.Empty);
            // Both rows fit the 16-pixel label, so the first resize keeps the scrollbar hidden.
            ItemHeight = 8;
            ScrollbarControl.Visible = false;
        }


        protected override void OnPaint(PaintEventArgs e)
        {
            Color textColor = Color.BlueViolet;

            // A new font is made on every paint and disposed before the buffer is copied to the
            // screen.
            Font font = new Font("Nina", 10, FontStyle.Underline);
            int itemTop = 0;
            Graphics imageBuffer = Graphics.FromImage(Buffer);
            for (int i = 0; i <= 1; i++)
            {
                if (SelectedIndex == 1)
                {
                    imageBuffer.FillRectangle(new SolidBrush(SystemColors.Highlight), ClientRectangle);
                    textColor = GetContrastColor(SystemColors.Highlight);
                }
                else
                {
                    imageBuffer.FillRectangle(new SolidBrush(SystemColors.Window), ClientRectangle);
                    textColor = Color.BlueViolet;
                }
            }


            imageBuffer.DrawString(Items[1].ToString(), font, new SolidBrush(textColor), LeftPadding, itemTop);


            font.Dispose();
            e.Graphics.DrawImage(Buffer, 0, 0);

            imageBuffer.Dispose();
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            // SelectedIndex starts at -1, so KeyPress handlers are not raised until row 1 is
            // selected.
            if (SelectedIndex == 1)
            {
                base.OnKeyPress(e);
            }
        }

    }
}
