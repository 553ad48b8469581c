/*
 * Describes one row of a status menu: a priority category, a kind, a caption, a description fixed
 * at construction, detail text and message-box buttons. Assigning Kind looks up a localized
 * caption for that kind and overwrites whatever Caption held, so a caption set by hand lasts only
 * until the next Kind assignment. The constructor stores category and description first and then
 * sets Kind through its property, which is what fills the caption.
 */
using System.Windows.Forms;
using Common;
using Crypto;

namespace Cipher
{
    class MenuEntry
    {
        Priority _category;
        MenuKind _kind;
        string _title = null;
        string _description;
        string _detail=string.Empty;
        MessageBoxButtons _buttons;

        public Priority Category
        {
            get { return _category; }
            set { _category = value; }
        }

        public MenuKind Kind
        {
            get
            {
                return _kind; 
            }
            set
            {
                // Each of the four named kinds has a case; a value outside them leaves the caption
                // as it was.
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
                _kind = value;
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
            get { return _detail; }
            set { _detail = value; }
        }
        /// <summary>
        /// Buttons to be show in dlg
        /// </summary>
        public MessageBoxButtons Buttons
        {
            get { return _buttons; }
            set { _buttons = value; }
        }
        public string Description
        {
            get { return _description; }
        }


        public MenuEntry(MenuKind kind, Priority category, string description)
        {
            _category = category;
            _description = description;
            // Goes through the property, not the field, so the caption is looked up; _title is
            // null until then.
            Kind = kind;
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
