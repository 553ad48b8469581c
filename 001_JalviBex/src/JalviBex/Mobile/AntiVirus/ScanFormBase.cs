namespace JalviBex.Mobile.AntiVirus
{
  using System;

  using Cipher;

  /// <summary>Base form for the application's screens.</summary>
  public abstract class ScanFormBase : System.Windows.Forms.Form
  {
    public abstract ScreenKind GetScanStatus();

    public IntPtr GetWindowHandle()
    {
      this.Capture = true;
      IntPtr handle = JalviBex.Common.PInvokeLibrary.Winuser.GetCapture();
      this.Capture = false;
      return handle;
    }

    public ScanFormBase()
    {
    }

    protected override void Dispose(bool disposing)
    {
      base.Dispose(disposing);
    }
  }
}
