/*
 * A borderless 0x0 form placed at (-10,-10) that hides itself when loaded and cancels every close
 * request, so only Dispose removes it.
 */
namespace JalviBex.Mobile.AntiVirus
{
  using System;

  /// <summary>
  /// A hidden form that is not shown.
  /// </summary>
  public class HiddenForm : System.Windows.Forms.Form
  {
    /// <summary>
    /// Constructor.
    /// </summary>
    public HiddenForm()
    {
      InitializeComponent();
    }

    protected override void Dispose(bool disposing)
    {
      base.Dispose(disposing);
    }


    void HiddenForm_Load(object sender, System.EventArgs e)
    {
        this.Visible = false;
    }

    void HiddenForm_Closing(object sender, System.ComponentModel.CancelEventArgs e) 
    {
      // Every close request is refused.
      e.Cancel = true;
    }

    private void InitializeComponent()
    {
      // 
      // HiddenForm
      // 
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
      this.ClientSize = new System.Drawing.Size(0, 0);
      this.ControlBox = false;
      this.Location = new System.Drawing.Point(-10, -10);
      this.Closing += new System.ComponentModel.CancelEventHandler(this.HiddenForm_Closing);
      this.Load += new System.EventHandler(this.HiddenForm_Load);

    }
  }
}
