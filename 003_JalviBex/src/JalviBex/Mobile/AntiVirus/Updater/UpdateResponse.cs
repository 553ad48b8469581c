/*
 * Parses the server's XML reply into read-only values. Parse reads each value from a fixed path
 * under avupdate/product and needs exactly one match for each, so a missing, repeated or
 * non-numeric value stops the parse. Nothing is reset first: fields read before the failure keep
 * their new values, and later fields keep their old ones. Every failure reaches the caller as
 * internal error 23.
 */
using System;
using System.Xml.Schema;
using System.Xml.XPath;
using Drawing;
using Interop;


/**
 *
 * Utility to parse XML update and license information (used in updates and license transfers)
 *
 **/
namespace JalviBex.Mobile.AntiVirus.Updater
{
	public class UpdateResponse
	{
		/// <summary>
		/// Values are kept as the text found in the reply; only devicechanged and servicestate are
		/// converted to int.
		/// </summary>
		string key = "";
		string databaseFileName = "";
		string softwareFileName = "";
		string databaseSize = "";
		string softwareSize = "";
		string lastSignatureId = "";
		string softwareVersionRequired = "";
		string softwareVersion = "";
		string serviceWarningNotification = "";
		string serviceCriticalWarningNotification = "";
		string updateWarningNotification = "";
		string updateCriticalWarningNotification = "";
		string subscriptionExpires = "";

		int deviceChanged = 0;
		int serviceState = 0;

		string ticketNumber = "";

		public UpdateResponse()
		{
		}

		/// <summary>
		/// Element order in the XML does not matter, because each value is found by its own path.
		/// For example, a reply with two key elements under license_information fails the key
		/// check, and Parse throws.
		/// </summary>
		public void Parse(string reply)
		{
			try
			{
				// XmlConfig takes the whole reply as Content, and SelectNodes returns the text of
				// each matching node.
				XmlConfig cxp = new XmlConfig();
				cxp.Content = reply;

				string[] values = cxp.SelectNodes("avupdate/product/license_information/devicechanged");
				// Zero matches means the element is missing; more than one is rejected too.
				if (values.Length != 1)
					throw new Exception(String.Format(Localizer.GetString("M.Error.InternalError"), "4"));
				// Convert.ToInt32 throws on non-numeric text such as "yes", which also ends the
				// parse.
				deviceChanged = Convert.ToInt32(values[0]);

				values = cxp.SelectNodes("avupdate/product/license_information/ticketnumber");
				if (values.Length != 1)
					throw new Exception(String.Format(Localizer.GetString("M.Error.InternalError"), "5"));
				ticketNumber = values[0];

				values = cxp.SelectNodes("avupdate/product/license_information/servicestate");
				if (values.Length != 1)
					throw new Exception(String.Format(Localizer.GetString("M.Error.InternalError"), "6"));
				serviceState = Convert.ToInt32(values[0]);

				values = cxp.SelectNodes("avupdate/product/software/version");
				if (values.Length != 1)
					throw new Exception(String.Format(Localizer.GetString("M.Error.InternalError"), "7"));
				softwareVersion = values[0];

				values = cxp.SelectNodes("avupdate/product/software/size");
				if (values.Length != 1)
					throw new Exception(String.Format(Localizer.GetString("M.Error.InternalError"), "8"));
				softwareSize = values[0];

				values = cxp.SelectNodes("avupdate/product/software/filename");
				if (values.Length != 1)
					throw new Exception(String.Format(Localizer.GetString("M.Error.InternalError"), "9"));
				softwareFileName = values[0];

				values = cxp.SelectNodes("avupdate/product/database/lastsignatureid");
				if (values.Length != 1)
					throw new Exception(String.Format(Localizer.GetString("M.Error.InternalError"), "10"));
				lastSignatureId = values[0];

				values = cxp.SelectNodes("avupdate/product/database/softwareversionrequired");
				if (values.Length != 1)
					throw new Exception(String.Format(Localizer.GetString("M.Error.InternalError"), "11"));
				softwareVersionRequired = values[0];

				values = cxp.SelectNodes("avupdate/product/database/size");
				if (values.Length != 1)
					throw new Exception(String.Format(Localizer.GetString("M.Error.InternalError"), "12"));
				databaseSize = values[0];

				values = cxp.SelectNodes("avupdate/product/database/filename");
				if (values.Length != 1)
					throw new Exception(String.Format(Localizer.GetString("M.Error.InternalError"), "13"));
				databaseFileName = values[0];

				values = cxp.SelectNodes("avupdate/product/license_information/key");
				if (values.Length != 1)
					throw new Exception(String.Format(Localizer.GetString("M.Error.InternalError"), "14"));
				key = values[0];

				values = cxp.SelectNodes("avupdate/product/license_information/servicewarningnotification");
				if (values.Length != 1)
					throw new Exception(String.Format(Localizer.GetString("M.Error.InternalError"), "15"));
				serviceWarningNotification = values[0];

				values = cxp.SelectNodes("avupdate/product/license_information/servicecriticalwarningnotification");
				if (values.Length != 1)
					throw new Exception(String.Format(Localizer.GetString("M.Error.InternalError"), "16"));
				serviceCriticalWarningNotification = values[0];

				values = cxp.SelectNodes("avupdate/product/license_information/updatewarningnotification");
				if (values.Length != 1)
					throw new Exception(String.Format(Localizer.GetString("M.Error.InternalError"), "17"));
				updateWarningNotification = values[0];

				values = cxp.SelectNodes("avupdate/product/license_information/updatecriticalwarningnotification");
				if (values.Length != 1)
					throw new Exception(String.Format(Localizer.GetString("M.Error.InternalError"), "18"));
				updateCriticalWarningNotification = values[0];

				values = cxp.SelectNodes("avupdate/product/subscriptionexpires");
				if (values.Length != 1)
					throw new Exception(String.Format(Localizer.GetString("M.Error.InternalError"), "19"));
				subscriptionExpires = values[0];
			}
			catch
			{
				// The catch takes every exception, including the numbered ones thrown above, so
				// callers see internal error 23 whichever check failed.
				throw new Exception(String.Format(Localizer.GetString("M.Error.InternalError"), "23"));
			}
		}

		public string TicketNumber
		{
			get { return ticketNumber; }
		}

		public int DeviceChanged
		{
			get { return deviceChanged; }
		}

		public int ServiceState
		{
			get { return serviceState; }
		}

		public string SubscriptionExpires
		{
			get { return subscriptionExpires; }
		}

		public string UpdateCriticalWarningNotification
		{
			get { return updateCriticalWarningNotification; }
		}

		public string UpdateWarningNotification
		{
			get { return updateWarningNotification; }
		}

		public string ServiceCriticalWarningNotification
		{
			get { return serviceCriticalWarningNotification; }
		}

		public string ServiceWarningNotification
		{
			get { return serviceWarningNotification; }
		}

		public string SoftwareVersion
		{
			get { return softwareVersion; }
		}

		public string SoftwareVersionRequired
		{
			get { return softwareVersionRequired; }
		}

		public string LastSignatureId
		{
			get { return lastSignatureId; }
		}

		public string Key
		{
			get { return key; }
		}

		public string DatabaseFileName
		{
			get { return databaseFileName; }
		}

		public string SoftwareFileName
		{
			get { return softwareFileName; }
		}

		/// <summary>
		/// The raw text from the reply; Run converts it with Convert.ToInt32 and divides it by 1024
		/// for the download prompt.
		/// </summary>
		public string SoftwareSize
		{
			get { return softwareSize; }
		}

		public string DatabaseSize
		{
			get { return databaseSize; }
		}
	}
}
