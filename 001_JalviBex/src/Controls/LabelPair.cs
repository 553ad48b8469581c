using System;

namespace Controls
{
    /// <summary>
    /// Row data for ItemList. Text is drawn at the left edge and Label in the second column.
    /// </summary>
    class LabelPair
    {

        private String _label;
        /// <summary>
        /// Label to be shown
        /// </summary>
        public String Label
        {
            get { return _label; }
            set { _label = value; }
        }
        private String _text;
        /// <summary>
        /// Text to be shown
        /// </summary>
        public String Text
        {
            get { return _text; }
            set { _text = value; }
        }

        public LabelPair(String label, String text)
        {
            _label = label;
            _text = text;
        }
    }
}
