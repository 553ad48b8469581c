using System;
using System.Text;
using System.IO;
using Shell;
using Interop;

namespace JalviBex.Mobile.AntiVirus.Updater
{
	public class KeyUpdateTask : IRefreshable
	{
		private UpdateContext _updaterForm;


		public KeyUpdateTask(UpdateContext form)
		{
			_updaterForm = form;
		}

		public void Execute()
		{
			UpdateResponse kd = _updaterForm.GetKeyDownloader();
			SettingsStore keys = _updaterForm.GetConfig().GetSettings();

			String reqParams = getKeyDownloadParameters();

			try
			{
				// Get the server response for subscribing
				_updaterForm.GetMASubMgr().Download(
								keys.UpdateServer(),
								reqParams,
								null
								);
			}
			finally
			{
				String subsKey = "";
				if (keys.CurrentKey().Length != 0)
				{
					subsKey = keys.CurrentKey();
				}
				else
				{
					subsKey = keys.UpdateContract();
				}

				//  Store the new subscriptions key we may have aquired
				UpdateKeys(kd.GetNewKey(), subsKey);

				// Store the key if subscription succesful
				if (_updaterForm.GetMASubMgr().SubscriptionSucceeded())
				{
					_updaterForm.StoreNewKey(true);
				}
			}
		}


		// Construct the parameters to ask a new key with
		private String getKeyDownloadParameters()
		{
			SettingsStore keys = _updaterForm.GetConfig().GetSettings();

			String subsKey = "";
			if (keys.CurrentKey().Length != 0)
			{
				subsKey = keys.CurrentKey();
			}
			else
			{
				subsKey = keys.UpdateContract();
			}


			String url = "PLATFORM=" + _updaterForm.GetConfig().GetPlatform() + "&KEY=" + subsKey;
			if (keys.LastKey().Length > 0) {
				url += "&OLD_KEY=" + keys.LastKey();
			}

			url += "&NEW_KEY=" + _updaterForm.GetKeyDownloader().GetNewKey();
			url += "&IMEI=" + _updaterForm.GetConfig().GetImei();
			url += "&AVS_ID_CODE=";
			url += keys.SubscriptionNumber();

			return url;
		}

		// Save db for subscribe information
		private void UpdateKeys(String newKey, String key)
		{
			SettingsStore keys = _updaterForm.GetConfig().GetSettings();

			keys.CurrentKey(newKey);
			keys.LastKey(key);
			keys.Flush2();
		}
	}

	public class SoftwareUpdateTask : IRefreshable
	{
		private UpdateContext _updaterForm;


		public SoftwareUpdateTask(UpdateContext form)
		{
			_updaterForm = form;
		}


		public void Execute()
		{
			_updaterForm.GetPortalDownloader().NotifyUser(Localizer.GetString("F.Update.DownloadingNewSoftwareUpdate"));

			_updaterForm.GetPortalDownloader().GetProgressBar().Max = Convert.ToInt32(_updaterForm.GetConfig().GetMaxProgress());

			// Download the software update package
			String reqURL = "?PLATFORM=" + _updaterForm.GetConfig().GetPlatform() + "&KEY=" + _updaterForm.GetConfig().GetSettings().CurrentKey() + "&IMEI=" + _updaterForm.GetConfig().GetImei() + "&AVS_ID_CODE=";
			reqURL += _updaterForm.GetConfig().GetSettings().SubscriptionNumber();

			String filename = AppPaths.CabPath();

			FileStream fileStream = null;

			try
			{
				if (File.Exists(filename))
				{
					File.Delete(filename);
				}

				fileStream = File.Create(filename);

			}
			catch
			{
				throw new Exception(String.Format(Localizer.GetString("M.Error.InternalError"), "22"));
			}

			try
			{
				_updaterForm.GetPortalDownloader().Download(
					_updaterForm.GetConfig().GetPortal() + reqURL,
					fileStream
				);
			}
			finally
			{
				fileStream.Close();
			}
		}
	}


	public class DatabaseUpdateTask : IRefreshable
	{
		private UpdateContext _updaterForm;

		public DatabaseUpdateTask(UpdateContext form)
		{
			_updaterForm = form;
		}

		public void Execute()
		{
			_updaterForm.GetPortalDownloader().NotifyUser(Localizer.GetString("F.Update.DownloadingDatabase"));
			_updaterForm.GetPortalDownloader().GetProgressBar().Max = Convert.ToInt32(_updaterForm.GetConfig().GetMaxDbProgress());


			// Download the database file
			String reqURL = "?PLATFORM=" + _updaterForm.GetConfig().GetPlatform() + "&KEY=" + _updaterForm.GetConfig().GetSettings().CurrentKey() + "&IMEI=" + _updaterForm.GetConfig().GetImei() + "&AVS_ID_CODE=";
			reqURL += _updaterForm.GetConfig().GetSettings().SubscriptionNumber();

			String filename = AppPaths.NewDatabasePath();

			FileStream fileStream = null;

			try
			{
				if (File.Exists(filename))
				{
					File.Delete(filename);
				}

				fileStream = File.Create(filename);

			}
			catch
			{
				throw new Exception(String.Format(Localizer.GetString("M.Error.InternalError"), "22"));
			}

			try
			{
			_updaterForm.GetPortalDownloader().Download(
				_updaterForm.GetConfig().GetDatabases() + reqURL,
				fileStream
			);

			}


			finally
			{
				fileStream.Close();
			}
		}
	}
}
