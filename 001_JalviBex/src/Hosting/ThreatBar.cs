/*
 * A fixed four-row status panel that draws one MenuEntry per row: an icon chosen by its priority,
 * the caption in bold and the description below it, with a separator under each row. The
 * constructor fills Items with four null slots, and each must hold a MenuEntry before the first
 * paint, which casts every slot and reads its fields. The row height comes from the Bounds setter
 * declared here, which splits the height into RowCount rows.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using JalviBex.Mobile.AntiVirus;
using System.Drawing.Imaging;
using Cipher;
using Controls2;
using Crypto;

namespace Hosting
{
    class ThreatBar : ScrollableList
    {
        private const int LeftPadding = 5;
        private const int DefaultItemHeight = 25;
        private const int RowCount = 4;

        private Font regularFont;
        private Font boldFont;

        private IAntiVirusHost _antiVirus;

        public ThreatBar(IAntiVirusHost p_antiVirus)
        {
            _antiVirus = p_antiVirus;
            regularFont = new Font("Nina", 10, FontStyle.Regular);
            boldFont = new Font("Nina", 10, FontStyle.Bold);


            // The four slots make OnResize see four items, so the scrollbar stays hidden while
            // four rows fit.
            base.Items.AddRange(new MenuEntry[] {null, null,null,null});
        }

        /// <summary>
        /// Set bounds
        /// </summary>
        public System.Drawing.Rectangle Bounds
        {
            set
            {
                // The height less one pixel is split over RowCount (4) rows. For example, a
                // height of 121 gives rows of 30. The setter hides the base one, so this runs only
                // through a ThreatBar reference. The row height is set before the bounds, whose
                // resize divides by it.
                this.ItemHeight = (value.Height - 1) / RowCount;
                base.Bounds = value;
            }
            get
            {
                return base.Bounds;
            }
        }


        protected override void Dispose(bool disposing)
        {
            regularFont.Dispose();
            boldFont.Dispose();

            base.Dispose(disposing);
        }

        protected override void OnPaint(PaintEventArgs e)
        {

            Graphics imageBuffer = Graphics.FromImage(Buffer);

            using (SolidBrush back = new SolidBrush(BackColor))
                imageBuffer.FillRectangle(back, ClientRectangle);

            int itemTop = 0;
            // data spesific vars
            int endRow = RowCount;

            // Draws rows from the scrollbar's Value up to RowCount - 1; the bound is RowCount, not
            // the item count.
            for (int i = ScrollbarControl.Value; i < endRow; i++)
            {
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
                    // Each row gets a dark gray line along its bottom edge.
                    using (Pen line = new Pen(Color.DarkGray))
                        imageBuffer.DrawLine(line, 1, itemTop + ItemHeight, ClientSize.Width - (ScrollbarControl.Visible ? ScrollbarControl.Width : 2), itemTop + ItemHeight);
                    
                    MenuEntry data = (MenuEntry)Items[i];

                    Bitmap icon;
                    // Priority picks the row icon. Any value not listed gets the OK icon.
                    switch (data.Category)
                    {
                        case Priority.Minimal:
                            icon = ImageResources.StatusWarning;
                            break;
                        case Priority.High:
                            icon = ImageResources.StatusCriticalWarning;
                            break;
                        case Priority.Maximum:
                            icon = ImageResources.StatusError;
                            break;
                        default:
                            icon = ImageResources.StatusOk;
                            break;
                    }
                    // The icon's top-left pixel color becomes a color key, so pixels of that color
                    // are not drawn and the background shows through.
                    ImageAttributes par = new ImageAttributes();
                    Color c1 = icon.GetPixel(0, 0);
                    par.SetColorKey(c1, c1);

                    // The icon keeps its own size, 5 px from the left and 3 px below the row top.
                    Rectangle rect = new Rectangle(LeftPadding, itemTop+3, icon.Width, icon.Height);

                    imageBuffer.DrawImage(icon, rect, 0, 0, icon.Width, icon.Height, GraphicsUnit.Pixel, par);
                    // The attributes object is made and disposed for each row.
                    par.Dispose();
                    using (SolidBrush text = new SolidBrush(textColor))
                    {
                        // Caption and description start at x 25, right of the icon; with rows of
                        // 30 px the description sits 15 px below the row top.
                        imageBuffer.DrawString(data.Caption, boldFont, text, 25, itemTop+3);
                        imageBuffer.DrawString(data.Description, regularFont, text, 25, itemTop + (ItemHeight / 2));
                    }
                
                    itemTop = itemTop + ItemHeight;
            }

            e.Graphics.DrawImage(Buffer, 0, 0);
            imageBuffer.Dispose();

        }


    }
}
