/*
 * Shows the confirmation and error dialogs for deleting or releasing infected items, using the
 * host's app context and history. Item IDs are uints. Deletion failures are reported by file name
 * when there is one failure, and with a generic message otherwise. Message texts come from
 * ResourceLocalizer keys.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Collections;

using Common;

namespace JalviBex.Mobile.AntiVirus
{
  /// <summary>
  /// Dialogs.
  /// </summary>
  public class FileActions
  {
    /// <summary>
    /// Asks user before deleting an infected file. 
    /// Returns true if user decides to delete the file.
    /// </summary>
    static public bool ConfirmAndDelete(IAntiVirusHost host, uint id)
    {
      // The file name is fetched before the delete, for both the question and the error message.
      string filename = GetOriginalNameWithoutPath(host, id);
      string caption = ResourceLocalizer.Translate("M.ConfirmDelete.Caption");

      string txt = String.Format(ResourceLocalizer.Translate("M.ConfirmDelete.DeleteInfectedFileX"), filename);
      // The default button is No, so the user must choose Yes actively.
      DialogResult r = host.GetAppContext().ShowMessage(txt, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);

      if (r != DialogResult.Yes)
        return false;

      // A failed delete shows an error and also returns false, the same value as a refusal.
      if (!host.GetHistory().DeleteItem(id, -1))
      {
        caption = ResourceLocalizer.Translate("M.DeleteFailed.Caption");
        txt = String.Format(ResourceLocalizer.Translate("M.DeleteFailed.UnableToDeleteFile"), filename);
        host.GetAppContext().ShowMessage(txt, caption, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);            
        return false;      
      }

      return true;
    }

    /// <summary>
    /// Asks user before deleting a number of infected files.
    /// Returns list of non-deleted files.
    /// </summary>
    static public ArrayList ConfirmAndDeleteSelected(IAntiVirusHost host, ArrayList list)
    {
      string caption = ResourceLocalizer.Translate("M.ConfirmDelete.Caption");
      string txt = ResourceLocalizer.Translate("M.ConfirmDelete.DeleteSelectedInfectedFiles");
      DialogResult r = host.GetAppContext().ShowMessage(txt, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);

      if (r != DialogResult.Yes)
        return list;

      // Delete all infected files
      ArrayList failedDelete = new ArrayList();
      for (int i=0; i<list.Count; ++i)
      {
        // Each item must be a boxed uint. Any other element type makes the unboxing cast throw.
        if (!host.GetHistory().DeleteItem((uint) list[i], -1))
        {
          failedDelete.Add( (uint) list[i]);
        }
      }

      if (failedDelete.Count > 0)
      {
        caption = ResourceLocalizer.Translate("M.DeleteFailed.Caption");
        if (failedDelete.Count == 1)
        {
          string filename = GetOriginalNameWithoutPath(host, (uint) failedDelete[0]);              
          txt = String.Format(ResourceLocalizer.Translate("M.DeleteFailed.UnableToDeleteFile"), filename);
        }
        else
          txt = ResourceLocalizer.Translate("M.DeleteFailed.UnableToDeleteSomeOfTheSelectedFiles");

        host.GetAppContext().ShowMessage(txt, caption, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);            
      }

      // A new list holding only the failed IDs. It is empty when all deletions succeeded.
      return failedDelete;      
    }

    /// <summary>
    /// Asks, and in case of willingness, releases infected file.
    /// </summary>
    static public void ConfirmRelease(IAntiVirusHost host, uint id)
    {
      DialogResult r = host.GetAppContext().ShowMessage(ResourceLocalizer.Translate("M.ConfirmRelease.SelectedFile"), ResourceLocalizer.Translate("M.ConfirmRelease.Caption"), 
        MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2);

      // The result of ReleaseItem is not checked, and the user gets no message about it.
      if (r == DialogResult.Yes) host.GetHistory().ReleaseItem(id);
    }	

    /// <summary>
    /// Asks, and in case of willingness, releases all infected files in a passed ArrayList 
    /// whose items are uint file ID's.
    /// </summary>
    static public void ConfirmReleaseSelected(IAntiVirusHost host, ArrayList list)
    {
      DialogResult r = host.GetAppContext().ShowMessage(ResourceLocalizer.Translate("M.ConfirmRelease.SelectedFiles"), ResourceLocalizer.Translate("M.ConfirmRelease.Caption"), 
        MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2);
    
      if (r == DialogResult.Yes)
        foreach (uint item in list)
          host.GetHistory().ReleaseItem(item);
    }

    /// <summary>
    /// Gets original name without path.
    /// </summary>
    static private string GetOriginalNameWithoutPath(IAntiVirusHost host, uint id)
    {
      string path;
      UpdateResult type;
      bool packageInfected;
      string[] virusNames;
      // The success flag of TryGetDetails is ignored. Path.GetFileName returns null for a null
      // path, and String.Format then inserts an empty string.
      host.GetHistory().TryGetDetails(id, -1, out path, out type, out packageInfected, false, out virusNames);
      return Path.GetFileName(path);
    }
  }
}
