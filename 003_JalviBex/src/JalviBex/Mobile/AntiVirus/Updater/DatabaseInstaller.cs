using System;
using System.Threading;

namespace JalviBex.Mobile.AntiVirus.Updater
{
	/// <summary>
	/// Installs a downloaded virus database.
	/// </summary>
	public class DatabaseInstaller : IRefreshable
	{
		private UpdateContext m_parent;

		public DatabaseInstaller(UpdateContext parent)
		{
			m_parent = parent;
		}

		public void Refresh()
		{
			RunDatabaseInstall();
		}

		public void RunDatabaseInstall()
		{
			m_parent.Listener.SetStatusText(Interop.Localizer.GetString("F.Update.InstallingDatabase"));

			if(m_parent.StopService) return;

			//start updater service
			m_parent.PostClientMessage(Shell.UpdateMessage.ApplyUpdate);

			//wait (for nothing when no client was found to post to)
			while(!m_parent.UpdateDone && m_parent.ClientWindow != IntPtr.Zero)
			{
				// Polls every 100 ms, with no timeout, until UpdateDone is set or the client
				// window handle becomes zero.
				Thread.Sleep(100);
			}

			// Any code but 1 counts as a failure, including when no client was posted to and
			// nothing waited. The new database file is deleted, errors ignored, before throwing.
			if(m_parent.UpdateDoneCode != 1)
			{
				//if update is cancelled the file is already deleted
				try
				{
				//delete it if the file did exist
				System.IO.File.Delete(Shell.AppPaths.NewDatabasePath);
				}
				catch {}

				throw new System.Exception(string.Format(Interop.Localizer.GetString("F.Update.VirusDefinitionsUpdateFailed")));
			}
		}
	}
}
