using System;
using Common;

namespace Common
{
    /// <summary>
    /// Fetches language strings from resource dll.
    /// </summary>
    public class ResourceLocalizer
    {
        private static System.Resources.ResourceManager resourceMan;

        private ResourceLocalizer()
        {
        }

        /// <summary>
        /// Gets the ResourceManager to be used.
        /// </summary>
        public static System.Resources.ResourceManager GetResources()
        {
            return ResourceLocalizer.resourceMan;
        }

        /// <summary>
        /// Sets the ResourceManager to be used.
        /// </summary>
        public static void SetResources(System.Resources.ResourceManager value)
        {
            ResourceLocalizer.resourceMan = value;
        }

        /// <summary>
        /// Gets a string from the internal ResourceManager resource file.
        /// </summary>
        /// <param name="resource">The id of the resource to query.</param>
        /// <returns>The value of the resource, or null if no resource was found.</returns>
        public static string Translate(string resource)
        {
            // Throws if SetResources has not been called yet, since resourceMan starts out null.
            return ResourceLocalizer.resourceMan.GetString(resource);
        }

        /// <summary>
        /// Inserts the translated strings to the specified control.
        /// </summary>
        /// <param name="name">Name/Qualifier of the control.</param>
        /// <param name="ctrl">Control to localize.</param>
        public static void TranslateControls(string name, System.Windows.Forms.Control ctrl)
        {
            foreach (System.Windows.Forms.Control c in ctrl.Controls)
            {
                string id;
                if (name != null)
                {
                    // The resource id is the control's current design-time text, prefixed by the
                    // qualifier when one is given, e.g. "Main" and "OK" give "Main.OK".
                    id = name + "." + c.Text;
                }
                else
                {
                    id = c.Text;
                }
                String text = ResourceLocalizer.resourceMan.GetString(id);
                // A missing resource leaves the control's text unchanged, so untranslated ids fall
                // back to the design-time text.
                if (text != null)
                {                
                    c.Text = text;
                }
                if (c.Controls.Count > 0)
                {
                    // Control contains somewhat more control(s)... Parse those next.
                    ResourceLocalizer.TranslateControls(name, c);
                }
            }
        }

        /// <summary>
        /// Inserts the translated strings to the specified menu.
        /// </summary>
        /// <param name="menu">Menu to localize.</param>
        public static void TranslateMenu(string name, System.Windows.Forms.Menu menu)
        {
            foreach (System.Windows.Forms.MenuItem item in menu.MenuItems)
            {
                // Separator items are skipped so "-" is never looked up or replaced.
                if (item.Text == "-")
                {
                    continue;
                }
                    string id;
                if (name != null)
                {
                    id = name + "." + item.Text;
                }
                else
                {
                    id = item.Text;
                }
                String localText = ResourceLocalizer.resourceMan.GetString(id);
                // An empty translation is ignored as well as a missing one, so a menu item never
                // ends up with blank text.
                if (localText != null && localText != string.Empty)
                {
                    item.Text = (localText==null) ? "" : localText;
                }
                if (item.MenuItems.Count > 0)
                {
                    // Menu contains somewhat more menuitems... Parse those next.
                    ResourceLocalizer.TranslateMenu(name, item);
                }
            }
        }
    }

}
