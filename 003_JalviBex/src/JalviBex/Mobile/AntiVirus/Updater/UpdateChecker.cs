/*
 * Runs the server side of an update. It stops with UpdateCancelledException if a stop is requested
 * before or after Connect, then posts the device and key parameters to the update server. The
 * reply is parsed into the shared UpdateResponse, and the subscription and notification values are
 * stored and flushed. It then sets flags on the shared UpdateContext: SubscriptionExpired,
 * UpdateDatabase, UpdateSoftware and NewSoftwareOffered.
 */
using System;

namespace JalviBex.Mobile.AntiVirus.Updater
{
	/// <summary>
	/// Queries the update server for subscription and version information.
	/// </summary>
	public class UpdateChecker : IRefreshable
	{
		private UpdateContext m_parent;

		public UpdateChecker(UpdateContext parent)
		{
			m_parent = parent;
		}

		public void Refresh()
		{
			RunUpdateCheck();
		}

		public void RunUpdateCheck()
		{
			m_parent.Listener.SetStatusText(Interop.Localizer.GetString("F.Update.Initializing"));
			//init path session
			string dataFolder = Shell.AppPaths.EnsureDataFolder;

			Shell.SettingsStore settings = m_parent.Service.Settings;

			//check if canceled
			if(m_parent.StopRequested)
			{
				throw new UpdateContext.UpdateCancelledException();
			}

			m_parent.Listener.SetStatusText(Interop.Localizer.GetString("F.Update.CheckingForUpdates"));

			//update files
			m_parent.Connect();

			//check if canceled
			if(m_parent.StopRequested)
			{
				throw new UpdateContext.UpdateCancelledException();
			}

			//parameters
			string requestParameters = GetParameters();

			System.IO.MemoryStream memory = new System.IO.MemoryStream();

			m_parent.Transfer.Post(settings.UpdateServer,requestParameters,memory);

			// GetBuffer may return more bytes than were written, so only memory.Length bytes are
			// decoded.
			byte[] raw = memory.GetBuffer();

			string cgi_result = System.Text.Encoding.ASCII.GetString(raw,0,(int)memory.Length);

			UpdateResponse res = m_parent.Response;

			res.Parse(cgi_result);

			if(res.DeviceChanged == 1)
			{
				m_parent.Listener.Notify(NotificationKind.SubscriptionTransferred);
			}

			// ParseExact throws if the date is empty or in another format, which aborts the check
			// before any setting is stored. The setter keeps the last second of that day.
			m_parent.Service.Settings.SubscriptionExpiry = DateTime.ParseExact(res.SubscriptionExpires,"dd.MM.yyyy",null);
			m_parent.Service.Settings.SubscriptionNumber = res.TicketNumber;
			m_parent.Service.Settings.ServiceState = res.ServiceState;
			m_parent.Service.Settings.ServiceWarningNotification = System.Convert.ToUInt32(res.ServiceWarningNotification);
			m_parent.Service.Settings.ServiceCriticalWarningNotification = System.Convert.ToUInt32(res.ServiceCriticalWarningNotification);
			m_parent.Service.Settings.UpdateWarningNotification = System.Convert.ToUInt32(res.UpdateWarningNotification);
			m_parent.Service.Settings.UpdateCriticalWarningNotification = System.Convert.ToUInt32(res.UpdateCriticalWarningNotification);

			//remember
			m_parent.Service.Settings.Flush();

			//check if subscription have already expired
			if(System.DateTime.Now.Date > m_parent.Service.Settings.SubscriptionExpiry)
			{
				// Expiry 31.12 is stored as 31.12 23:59:59. On 31.12 the date is not later, so
				// nothing happens; on 1.1 the flag is set.
				m_parent.SubscriptionExpired = true;
			}

			//check if newer version is available from AV1 service
			if(res.LastSignatureId != "" && System.Convert.ToInt32(res.LastSignatureId) > m_parent.Service.InstalledDatabaseVersion)
			{
				// An empty LastSignatureId skips this test, and a non-numeric one throws. Server
				// 1205 against installed 1200 sets UpdateDatabase.
				m_parent.UpdateDatabase = true;
			}

			//check if the software need to be updated
			string[] cgi=res.SoftwareVersion.Split(".".ToCharArray());
			// Only the first three parts are compared. A version with fewer parts throws once the
			// comparison reaches the missing part.
			string[] required=res.SoftwareVersionRequired.Split(".".ToCharArray());
			string[] actual=m_parent.Service.InstalledSoftwareVersion.Split(".".ToCharArray());


			//first, compare the versions from cgi output(need to be upgraded/downgraded?)
			if(m_parent.UpdateDatabase && (System.Convert.ToInt32(required[0])>=System.Convert.ToInt32(actual[0])))
			{	
				// A software update is needed only when a database update is pending and the
				// required version beats the installed one part by part. Required 2.1.0 against
				// installed 2.0.5 sets it at the minor part; 1.9.9 against 2.0.0 stops at the
				// major part.
				if(System.Convert.ToInt32(required[0])>System.Convert.ToInt32(actual[0])) {
					m_parent.UpdateSoftware = true;
				}
				else if(System.Convert.ToInt32(required[1])>=System.Convert.ToInt32(actual[1])) {
					if(System.Convert.ToInt32(required[1])>System.Convert.ToInt32(actual[1])) {
						m_parent.UpdateSoftware = true;
					}
					else if(System.Convert.ToInt32(required[2])>System.Convert.ToInt32(actual[2])) {
						m_parent.UpdateSoftware = true;
					}
				}
			}
			//is already up to date
			bool up_to_date = false;

			// Compares the two server values, not the installed version. Version throws unless a
			// string has two to four parts.
			if(new System.Version(res.SoftwareVersion) >= new System.Version(res.SoftwareVersionRequired)) {
				up_to_date = true;
			}

			// The same part-by-part test against the offered version. Equal versions set nothing.
			if(System.Convert.ToInt32(cgi[0])>=System.Convert.ToInt32(actual[0])) {
				if(System.Convert.ToInt32(cgi[0])>System.Convert.ToInt32(actual[0])) {
					m_parent.NewSoftwareOffered = true;
				}
				else if(System.Convert.ToInt32(cgi[1])>=System.Convert.ToInt32(actual[1])) {
					if(System.Convert.ToInt32(cgi[1])>System.Convert.ToInt32(actual[1])) {
						m_parent.NewSoftwareOffered = true;
					}
					else if(System.Convert.ToInt32(cgi[2])>System.Convert.ToInt32(actual[2])) {
						m_parent.NewSoftwareOffered = true;
					}
				}	
			}

			// SelfUpdateInstaller sets StopService. If the offered version is still below the
			// required one, the check fails with error code 20.
			if(m_parent.StopService && !up_to_date)
			{
				throw new System.Exception(string.Format(Interop.Localizer.GetString("M.Error.InternalError"),"20"));
			}

		}

		//build up the parameter set for cgi-server
		private string GetParameters()
		{
			Shell.SettingsStore g=m_parent.Service.Settings;
			Crypto.DeviceInfo config = m_parent.DeviceInfo;
			string s = "";
			string p;

			s += "PLATFORM=";
			s += m_parent.Platform;
			p= g.CurrentKey;
			if(p=="") p= g.UpdateContract;
			s += "&KEY=";
			s += p;

			if(g.LastKey.Length>0) {
				s += "&OLD_KEY=";
				s += g.LastKey;
			}

			//imei
	    	s += "&IMEI=";
			s += config.Imei();

			//imsi
			s += "&IMSI=";
			s += config.Imsi();

			//device_id
			s += "&DEVICE_ID=";
			s += config.DeviceId();

			//os
			s += "&OS=";
			s += config.OsVersion();

			//firmw
			s += "&FIRMW=";
			s += config.Firmware();

			//vendor
			s += "&VENDOR=";
			s += config.Vendor();

			//language
			s += "&DEV_LANG=";
			s += config.Language();

			//AV_LANG
			string curr_lang = "";


			string tempDir = Shell.AppPaths.AntiVirusFolder+"\\"+config.Language();

			string resFile = tempDir+"\\Anti-Virus.resources.dll";

			// With no resource dll for the device language, en is sent instead.
			if(System.IO.File.Exists(resFile) == false)
			{
				curr_lang = "en";
			}
			else
			{
				curr_lang = config.Language();
			}

			//AV_LANG
			s += "&AV_LANG=";
			s += curr_lang;

			// RunUpdateCheck stores this value from TicketNumber, so the code is sent only after a
			// successful check.
			if(g.SubscriptionNumber != "")
			{
				s += "&AVS_ID_CODE=";//use still avs_id_code
				s += g.SubscriptionNumber;
			}
			return s;
		}
	}
}
