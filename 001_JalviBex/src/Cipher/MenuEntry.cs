using System.Windows.Forms;
using Common;
using Crypto;

namespace Cipher
{
    /// <summary>
    /// Data for one ThreatBar row. Category picks the icon, Caption is the bold first line and
    /// Description is the second line.
    /// </summary>
    class MenuEntry
    {
        Priority type;
        MenuKind _state;
        string _title = null;
        string message;
        string _description=string.Empty;
        MessageBoxButtons _buttons;

        public Priority Category
        {
            get { return type; }
            set { type = value; }
        }

        public MenuKind Kind
        {
            get
            {
                return _state; 
            }
            set
            {
                // Setting Kind overwrites Caption with the translated title for that kind. Set
                // Caption after Kind to keep a custom title.
                switch (value)
                {
                    case MenuKind.RealTimeScanning:
                        _title = ResourceLocalizer.Translate("F.Main.RealTimeScanning");
                        break;
                    case MenuKind.Subscription:
                        _title = ResourceLocalizer.Translate("F.Main.Subscription");
                        break;
                    case MenuKind.Updates:
                        _title = ResourceLocalizer.Translate("F.Main.Updates");
                        break;
                    case MenuKind.Infections:
                        _title = ResourceLocalizer.Translate("F.Main.Infections");
                        break;
                }
                _state = value;
            }
        }

        /// <summary>
        /// Title of dlg
        /// </summary>
        public string Caption
        {
            get { return _title; }
            set { _title = value; }
        }
        /// <summary>
        /// Description of dlg
        /// </summary>
        public string Detail
        {
            get { return _description; }
            set { _description = value; }
        }
        /// <summary>
        /// Buttons to be show in dlg
        /// </summary>
        public MessageBoxButtons Buttons
        {
            get { return _buttons; }
            set { _buttons = value; }
        }
        /// <summary>
        /// Read-only and fixed at construction. Detail is a separate field that starts empty.
        /// </summary>
        public string Description
        {
            get { return message; }
        }


        public MenuEntry(MenuKind p_state, Priority p_fileType, string p_message)
        {
            type = p_fileType;
            message = p_message;
            // Assigned through the property so Caption starts as the translated title.
            Kind = p_state;
        }


        public enum MenuKind
        {
            RealTimeScanning,
            Updates,
            Subscription,
            Infections,
        }
    }
}
