/*
 * Installs a downloaded software package. It marks the self-update in the shared registry key and
 * asks the device management framework to uninstall the installed product. It then sets
 * StopService on the shared UpdateContext, launches wceload.exe on the cab file and blocks until
 * that process exits before deleting the cab. Failures of the uninstall request and of the delete
 * are swallowed, so the install still runs after a failed uninstall.
 */
using System;
using System.Runtime.InteropServices;

namespace JalviBex.Mobile.AntiVirus.Updater
{
	/// <summary>
	/// Installs a downloaded software update.
	/// </summary>
	public class SelfUpdateInstaller : IRefreshable
	{
		private const uint SeeMaskNoCloseProcess = 0x00000040;
		private const uint SeeMaskFlagNoUi = 0x00000400;
	
		private UpdateContext m_parent;

		public SelfUpdateInstaller(UpdateContext parent)
		{
			m_parent = parent;
		}

		public void Refresh()
		{
			RunSelfUpdate();
		}

		public void RunSelfUpdate()
		{
			m_parent.Listener.SetStatusText(Interop.Localizer.GetString("F.Update.InstallingSoftwareUpdate"));

			//tell the updater that we update software, so that the updater should not lose competition with us
			Controls.RegistryHelper.WriteDword(Controls.RegistryHelper.HkeyLocalMachine,@"Software\F-Secure\Anti-Virus","SelfUpdate",1);
			// Flushing commits the SelfUpdate value before the installer process starts.
			Controls.RegistryHelper.FlushKey(Controls.RegistryHelper.HkeyLocalMachine);


			string app;
			string par;

			//launch an installation
			AsyncSupport.ShellApi.ShellExecuteInfo psi;

			string xml = "<wap-provisioningdoc><characteristic type='UnInstall'><characteristic type='F-Secure Anti-Virus'><parm name='uninstall' value='1'/></characteristic></characteristic></wap-provisioningdoc>";
			try {
				ConfigXmlProcessor.ProcessConfigXml(xml);
			}
			catch(Exception)
			{
			}

			// DatabaseInstaller returns early when it sees this flag.
			m_parent.StopService = true;

			app = @"\Windows\wceload.exe";
			par = "\"" + Shell.AppPaths.CabPath + "\"";

			unsafe
			{
				// Both strings get an explicit terminator and stay pinned, because the struct
				// carries raw pointers that must remain valid while ExecuteShell reads them.
				fixed (char* parameters = (par + "\0").ToCharArray())
				{
					fixed (char* file = (app + "\0").ToCharArray())
					{	
						psi = new AsyncSupport.ShellApi.ShellExecuteInfo();

						psi.Size = (uint)Marshal.SizeOf(psi);
						// NoCloseProcess makes the shell return the process handle in psi.Process,
						// which the wait and CloseHandle below depend on.
						psi.Mask = SeeMaskFlagNoUi | SeeMaskNoCloseProcess;
						psi.WindowHandle = IntPtr.Zero;
						psi.Process = IntPtr.Zero;
						psi.Verb = IntPtr.Zero;
						psi.File = (IntPtr)file;
						psi.Parameters = (IntPtr)parameters;
						psi.Show = 0;
						psi.Directory = IntPtr.Zero;
						AsyncSupport.ShellApi.ExecuteShell(ref psi);
						Crypto.Kernel.WaitForObject(psi.Process,Crypto.Kernel.Infinite);
						Crypto.Kernel.CloseHandle(psi.Process);
					}

				}
			}
			try
			{
				//Remove the installation package
				System.IO.File.Delete(Shell.AppPaths.CabPath);
			}
			catch(Exception)
			{
			}


		}
	}
}
