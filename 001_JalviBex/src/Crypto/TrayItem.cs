/*
 * Holds the status text, file name, numeric id, seen flag and icon of one tray entry as plain
 * read/write properties. The constructor sets the first three, Seen starts false and Icon stays
 * null until assigned.
 */
namespace Crypto
{
	/// <summary>
	/// Data holder for a tray entry. Seen starts as false.
	/// </summary>
	internal class TrayItem
	{
		public string Status
		{
			get { return m_strStatus; }
			set { m_strStatus = value; }
		}

		public string FileName
		{
			get { return m_strFileName; }
			set { m_strFileName = value; }
		}

		public uint Id
		{
			get { return m_dwId; }
			set { m_dwId = value; }
		}

		public bool Seen
		{
			get { return m_fSeen; }
			set { m_fSeen = value; }
		}

		public System.Drawing.Icon Icon
		{
			get { return m_iIcon; }
			set { m_iIcon = value; }
		}

		private string m_strStatus;
		private string m_strFileName;
		private uint m_dwId;
		private bool m_fSeen = false;
		private System.Drawing.Icon m_iIcon;

		public TrayItem(string strStatus, string strFileName, uint dwId)
		{
			m_strStatus = strStatus;
			m_strFileName = strFileName;
			m_dwId = dwId;
		}
	}
}
