using System;

namespace Controls
{
    /// <summary>
    /// Row data for ItemList. Text is drawn at the left edge and Label in the second column.
    /// </summary>
    class LabelPair
    {

        private String _text;
        /// <summary>
        /// Label to be shown
        /// </summary>
        public String Label
        {
            get { return _text; }
            set { _text = value; }
        }
        private String _value;
        /// <summary>
        /// Text to be shown
        /// </summary>
        public String Text
        {
            get { return _value; }
            set { _value = value; }
        }

        public LabelPair(String text, String value)
        {
            _text = text;
            _value = value;
        }
    }
}
