namespace Interop
{
	using System.Resources; 
	using System.Windows.Forms;

	/// <summary>
	/// Utility class for language functions.
	/// </summary>
	public class Localizer
	{
		/// <summary>
		/// Must be set before any lookup; every method here calls into it directly.
		/// </summary>
		private static ResourceManager resources;
		
		/// <summary>
		/// Location strings.
		/// </summary>
		public static ResourceManager ResourceManager
		{
			get {return resources;}
			set {resources = value;}
		}

		/// <summary>
		/// Gets a string from resources.
		/// </summary>
		/// <param name="name">The name of the string.</param>
		/// <returns>The value of the string resource.</returns>
		public static string GetString(string name) {return resources.GetString(name);}

		/// <summary>
		/// Applies captions to visual components.
		/// </summary>
		/// <param name="prefix">The base name of the query.</param>
		/// <param name="parent">The component to query against.</param>
		public static void ApplyToControls(string prefix, Control parent)
		{
			Control control; 
			string key,text;
			for(int i=0;i<parent.Controls.Count;i++)
			{
				control = parent.Controls[i]; 
				// The key is built from the current caption, so running this twice looks up the
				// translated text; for example prefix "Main" and caption "OK" gives the key
				// "Main.OK".
				if(prefix != null) {key = prefix + "." + control.Text;}
				else {key = control.Text;}
				text = resources.GetString(key);
				// Controls with no resource keep their caption.
				if(text != null) {control.Text = text;}
				// Recurses with the same prefix, so nested controls share the parent's key space.
				if(control.Controls.Count > 0) {ApplyToControls(prefix,control);}
			}
		}

		/// <summary>
		/// Applies captions to menu items.
		/// </summary>
		/// <param name="prefix">The base name of the query.</param>
		/// <param name="menu">The component to query against.</param>
		public static void ApplyToMenu(string prefix, Menu menu)
		{
			MenuItem item; 
			string key,text;
			for(int i=0;i<menu.MenuItems.Count;i++)
			{
				item = menu.MenuItems[i]; 
				// Separator items are skipped, along with their children.
				if (item.Text != "-")
				{
					if(prefix != null) {key = prefix + "." + item.Text;}
					else {key = item.Text;}
					text = resources.GetString(key);
					// Empty or missing translations leave the caption unchanged.
					if(text!=string.Empty && text!=null) {item.Text = text == null ? "" : text;}
					if(item.MenuItems.Count > 0) {ApplyToMenu(prefix,item);}
				}
			}
		}

		private Localizer()
		{
		}
	}
}
