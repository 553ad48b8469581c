/*
 * Abstract base form for the screens: subclasses report their ScreenKind, and the base provides
 * the native window handle and a shared header drawing.
 */
namespace JalviBex.Mobile.AntiVirus
{
  using System;

  using Cipher;

  /// <summary>Base form for the application's screens.</summary>
  public abstract class ScanFormBase : System.Windows.Forms.Form
  {
    public abstract ScreenKind GetScreenKind();

    public IntPtr GetWindowHandle()
    {
      // Taking mouse capture makes this form the capture window, so GetCapture returns its native
      // handle. Capture is released right after.
      this.Capture = true;
      IntPtr handle = JalviBex.Common.PInvokeLibrary.Winuser.GetCapture();
      this.Capture = false;
      return handle;
    }

    public ScanFormBase()
    {
    }

    /// <summary>The screen's header band: the logo, the title over it and the line under it.</summary>
    protected void DrawHeader(System.Drawing.Graphics g, string title)
    {
      using (System.Drawing.Pen pen = new System.Drawing.Pen(System.Drawing.Color.Black))
      {
        // The separator line is drawn first at y = 34 across the full width. The logo is then
        // drawn on top from the origin.
        g.DrawLine(pen, 0, 34, Width, 34);
      }
      g.DrawImage(ImageResources.Logo, 0, 0);
      using (System.Drawing.Font font = new System.Drawing.Font("Nina", 11, System.Drawing.FontStyle.Bold))
      {
        // The title is drawn last, at (8,12) over the logo.
        g.DrawString(title, font, System.Drawing.Brushes.Black, 8, 12);
      }
    }

    protected override void Dispose(bool disposing)
    {
      base.Dispose(disposing);
    }
  }
}
