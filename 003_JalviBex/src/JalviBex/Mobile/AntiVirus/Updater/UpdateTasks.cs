/*
 * Three update tasks share one UpdateContext, and each one's Refresh simply runs Execute. The key
 * task posts subscription parameters to the update server. It then stores the server-supplied key
 * as current and the previously used key as last, even if the post throws. It marks the context
 * restarted only when the post succeeds. The software and database tasks build a query from the
 * platform, the current key, the IMEI and the subscription number, recreate a local file, and
 * stream a GET into it.
 */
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

		public void Refresh()
		{
			Execute();
		}

		public void Execute()
		{
			UpdateResponse kd = _updaterForm.Response;
			SettingsStore keys = _updaterForm.Service.Settings;

			// Built before the post, so the request carries the key state as it was before
			// UpdateKeys overwrites it.
			String reqParams = getKeyDownloadParameters();
			bool subscriptionSucceeded = false;

			try
			{
				// Get the server response for subscribing
				_updaterForm.Transfer.Post(
								keys.UpdateServer,
								reqParams,
								new MemoryStream()
								);
				// Reached only if Post returns without throwing.
				subscriptionSucceeded = true;
			}
			finally
			{
				// Runs even when Post throws; the keys are saved and the exception still
				// propagates afterwards.
				String subsKey = "";
				// An empty CurrentKey means no key yet, so UpdateContract stands in as the
				// subscription key.
				if (keys.CurrentKey.Length != 0)
				{
					subsKey = keys.CurrentKey;
				}
				else
				{
					subsKey = keys.UpdateContract;
				}

				//  Store the new subscriptions key we may have aquired
				UpdateKeys(kd.Key, subsKey);

				// Store the key if subscription succesful
				if (subscriptionSucceeded)
				{
					_updaterForm.HasRestarted = true;
				}
			}
		}


		// Construct the parameters to ask a new key with
		private String getKeyDownloadParameters()
		{
			SettingsStore keys = _updaterForm.Service.Settings;

			String subsKey = "";
			if (keys.CurrentKey.Length != 0)
			{
				subsKey = keys.CurrentKey;
			}
			else
			{
				subsKey = keys.UpdateContract;
			}


			// With Platform P, subscription key K and an empty LastKey, this yields
			// "PLATFORM=P&KEY=K&NEW_KEY=…" with no OLD_KEY pair.
			String url = "PLATFORM=" + _updaterForm.Platform + "&KEY=" + subsKey;
			if (keys.LastKey.Length > 0) {
				url += "&OLD_KEY=" + keys.LastKey;
			}

			url += "&NEW_KEY=" + _updaterForm.Response.Key;
			url += "&IMEI=" + _updaterForm.DeviceInfo.Imei();
			url += "&AVS_ID_CODE=";
			url += keys.SubscriptionNumber;

			return url;
		}

		// Save db for subscribe information
		private void UpdateKeys(String newKey, String key)
		{
			SettingsStore keys = _updaterForm.Service.Settings;

			// Shifts the keys: the response key becomes current, the key used for the request
			// becomes last, and Flush persists both.
			keys.CurrentKey = newKey;
			keys.LastKey = key;
			keys.Flush();
		}
	}

	public class SoftwareUpdateTask : IRefreshable
	{
		private UpdateContext _updaterForm;


		public SoftwareUpdateTask(UpdateContext form)
		{
			_updaterForm = form;
		}


		public void Refresh()
		{
			Execute();
		}

		public void Execute()
		{
			_updaterForm.Listener.SetStatusText(Localizer.GetString("F.Update.DownloadingNewSoftwareUpdate"));

			// The response's software size is converted to an int and used as the progress total.
			_updaterForm.Listener.SetTotalSteps(Convert.ToInt32(_updaterForm.Response.SoftwareSize));

			// Download the software update package
			String reqURL = "?PLATFORM=" + _updaterForm.Platform + "&KEY=" + _updaterForm.Service.Settings.CurrentKey + "&IMEI=" + _updaterForm.DeviceInfo.Imei() + "&AVS_ID_CODE=";
			reqURL += _updaterForm.Service.Settings.SubscriptionNumber;

			String filename = AppPaths.CabPath;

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
				// Any failure deleting or creating the file is replaced by a localized internal
				// error with code "22".
				throw new Exception(String.Format(Localizer.GetString("M.Error.InternalError"), "22"));
			}

			try
			{
				// The response's file name is joined directly to the query, which begins with "?".
				_updaterForm.Transfer.Get(
					_updaterForm.Response.SoftwareFileName + reqURL,
					fileStream
				);
			}
			finally
			{
				// Closes the file whether or not the download throws.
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

		public void Refresh()
		{
			Execute();
		}

		public void Execute()
		{
			_updaterForm.Listener.SetStatusText(Localizer.GetString("F.Update.DownloadingDatabase"));
			// The database task reports its total as bytes through SetTotalBytes.
			_updaterForm.Listener.SetTotalBytes(Convert.ToInt32(_updaterForm.Response.DatabaseSize));


			// Download the database file
			String reqURL = "?PLATFORM=" + _updaterForm.Platform + "&KEY=" + _updaterForm.Service.Settings.CurrentKey + "&IMEI=" + _updaterForm.DeviceInfo.Imei() + "&AVS_ID_CODE=";
			reqURL += _updaterForm.Service.Settings.SubscriptionNumber;

			String filename = AppPaths.NewDatabasePath;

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
			_updaterForm.Transfer.Get(
				_updaterForm.Response.DatabaseFileName + reqURL,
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
