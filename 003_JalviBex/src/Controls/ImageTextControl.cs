namespace Controls
{
	using System;
	using System.Drawing;
	using System.Drawing.Imaging;
	using System.Windows.Forms;

	/// <summary>
	/// Draws one image of an image list (or a bitmap) at the left and the text beside it in the
	/// control's font and colour. The index may be set before the list.
	/// </summary>
	public class ImageTextControl : Control
	{
		/// <summary>
		/// Vertical place of the image; Middle centres it on the text line.
		/// </summary>
		public enum ImageAlignment
		{
			Middle
		}

		private ImageList imageList;
		private Bitmap bitmap;
		private int imageIndex = -1;
		private Color colorKey = Color.Empty;
		private ImageAlignment alignment = ImageAlignment.Middle;

		public void SetImageIndex(int index)
		{
			imageIndex = index;
			Invalidate();
		}

		public void SetImageList(ImageList list)
		{
			imageList = list;
			Invalidate();
		}

		public void SetBitmap(Bitmap image)
		{
			bitmap = image;
			Invalidate();
		}

		public void SetColorKey(Color key)
		{
			colorKey = key;
			Invalidate();
		}

		public void SetAlignment(ImageAlignment value)
		{
			alignment = value;
			Invalidate();
		}

		protected override void OnTextChanged(EventArgs e)
		{
			base.OnTextChanged(e);
			Invalidate();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Image image = bitmap;
			if (image == null && imageList != null && imageIndex >= 0 && imageIndex < imageList.Images.Count)
				image = imageList.Images[imageIndex];

			int x = 0;
			if (image != null)
			{
				int y = (Height - image.Height) / 2;
				Rectangle target = new Rectangle(0, y, image.Width, image.Height);
				if (colorKey.IsEmpty)
				{
					e.Graphics.DrawImage(image, target);
				}
				else
				{
					using (ImageAttributes attributes = new ImageAttributes())
					{
						attributes.SetColorKey(colorKey, colorKey);
						e.Graphics.DrawImage(image, target, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, attributes);
					}
				}
				x = image.Width + 4;
			}

			using (Brush brush = new SolidBrush(ForeColor))
			{
				SizeF size = e.Graphics.MeasureString(Text, Font);
				e.Graphics.DrawString(Text, Font, brush, x, (Height - size.Height) / 2);
			}
			base.OnPaint(e);
		}
	}
}
