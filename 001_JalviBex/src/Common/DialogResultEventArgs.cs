namespace Common
{
  using System;
  using System.Windows.Forms;

  /// <summary>EventArgs implementation for passing Dialog result to event</summary>
  public class DialogResultEventArgs : EventArgs
  {
    /// <summary>
    /// Fixed when the args are constructed; there is no setter.
    /// </summary>
    public DialogResult Result { get { return m_Result; } }

    public DialogResultEventArgs(DialogResult r) 
    {
      m_Result = r;
    }

    private DialogResult m_Result;
  }
}
