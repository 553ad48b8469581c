namespace Crypto
{
	/// <summary>
	/// Data holder for a tray entry. Visible starts as false.
	/// </summary>
	internal class TrayItem
	{
		public string Name
		{
			get { return m_strName; }
			set { m_strName = value; }
		}

		public string Path
		{
			get { return m_strPath; }
			set { m_strPath = value; }
		}

		public uint Id
		{
			get { return m_dwId; }
			set { m_dwId = value; }
		}

		public bool Visible
		{
			get { return m_fVisible; }
			set { m_fVisible = value; }
		}

		public System.Drawing.Icon Icon
		{
			get { return m_iIcon; }
			set { m_iIcon = value; }
		}

		private string m_strName;
		private string m_strPath;
		private uint m_dwId;
		private bool m_fVisible = false;
		private System.Drawing.Icon m_iIcon;

		public TrayItem(string strName, string strPath, uint dwId)
		{
			m_strName = strName;
			m_strPath = strPath;
			m_dwId = dwId;
		}
	}
}
