using System;
using System.Windows.Forms;
using System.Resources;

namespace JalviBex.Common
{
	/// <summary>
	/// Generic utility class to handle localized message boxes, form labels and error messages
	/// </summary>
	public class Translator
	{
        /// <summary>
        /// Must be set through ResourceManager before GetString or Translate is called, otherwise
        /// those calls throw a NullReferenceException.
        /// </summary>
        private static ResourceManager resourceManager;

        /// <summary>
		/// Sets the ResourceManager that will be used to acquire localized text
		/// </summary>
		public static ResourceManager ResourceManager { get { return resourceManager; } set { resourceManager = value; } } 

		/// <summary>
		/// Gets the localized text
		/// </summary>
		/// <returns> Localized text</returns>
		public static string GetString(string name) { return resourceManager.GetString(name); } 

		/// <summary>
		/// Replaces the text of the children of a Control with their localized
		/// counterparts.
		/// </summary>
		/// <param name="baseResourceName">the base resource name used to construct resource name of menu item</param>
		/// <param name="parent"> Control </param>
		/// <remarks> Get localized text resource id from Control's Text property (usually identical with the original text) </remarks> 
		public static void Translate(string baseResourceName, Control parent)
		{
			// translate all child controls too
			foreach (Control c in parent.Controls)
			{
                // The key is the base name and the control's current text joined by a dot, for
                // example "Form1.OK"; with a null base the text alone is the key.
                string fullBaseResourceName;
                if (baseResourceName != null)
                    fullBaseResourceName = baseResourceName + "." + c.Text;
                else
                    fullBaseResourceName = c.Text;

				String translatedText = GetString(fullBaseResourceName);
				// A missing resource returns null, and then the original text is kept.
				if (translatedText != null)
				{
					c.Text = translatedText;
				}
					
				// Recurses with the same base name, so nested controls use keys built from the
				// top-level base name.
				if (c.Controls.Count > 0)
					Translate(baseResourceName, c);
			}
		}

		/// <summary>
		/// Replaces the text of the MenuItems of the main menu and its context
		/// menu items with their localized counterparts.
		/// </summary>
		/// <param name="baseResourceName">the base resource name used to construct the resource name of the menu item</param>
		/// <param name="menu"> the menu to be translated (either a MainMenu or context menu (ContextMenu)</param>
		/// <remarks> Get the localized text using a resource name constructed using the base resource name and  Text property </remarks> 
		public static void Translate(string baseResourceName, Menu menu)
		{
			// translate all child menu items too
			foreach (MenuItem item in menu.MenuItems)
			{
				// Don't attempt to translate a menu separator
				if (item.Text != "-")
				{
					string fullBaseResourceName;
					if (baseResourceName != null)
						fullBaseResourceName = baseResourceName + "." + item.Text;
					else
						fullBaseResourceName = item.Text;
					
					string translatedText = GetString(fullBaseResourceName);
					// Both null and empty results leave the original text in place, so the null
					// branch on the next line never chooses "".
					if (translatedText != String.Empty && translatedText != null)
					{
						item.Text = translatedText == null ? "" : translatedText;
					}

					// The recursion happens only for items that are not separators.
					if (item.MenuItems.Count > 0)
						Translate(baseResourceName, item);
				}
			}
		}

		private Translator() { }
	}
}
