using System;
using System.IO;
using Shell;


/**
 *
 * Reads the product's identity and custom ID from the key file
 *
 **/
namespace JalviBex.Mobile.AntiVirus.Updater
{
	/// <summary>
	/// Reads the key file lazily on first access to either property.
	/// </summary>
	public class DeviceIdentity
	{
		private string identity = null;
		private string customId = null;

		public DeviceIdentity()
		{
		}

		public string Identity
		{
			get
			{
				// A failed load leaves both values null, so each later access tries to read the
				// file again.
				if (identity == null)
					Load();
				return identity;
			}
		}

		public string CustomId
		{
			get
			{
				if (customId == null)
					Load();
				return customId;
			}
		}

		private void Load()
		{
			try
			{
				// Get product's customer identity
				using (StreamReader xr = new StreamReader(AppPaths.KeyFilePath))
				{

					string content = xr.ReadToEnd();
					// The first 28 characters are the identity and the rest is the custom ID; a
					// file shorter than 28 characters throws and is treated as not found.
					identity = content.Substring(0, 28);
					customId = content.Substring(28);
				}
			}
			catch (Exception)
			{
				// no identity & CustomID found
				identity = null;
				customId = null;
			}
		}
	}
}
