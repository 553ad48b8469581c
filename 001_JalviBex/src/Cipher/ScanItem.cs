/*
 * Holds one file-list row: the path, an icon that stays null unless set, and a number in Count.
 */
using System;
using System.Drawing;

namespace Cipher
{
    public class ScanItem
    {
        /// <summary>
        /// Filename
        /// </summary>
        String fileName;
        public String Name
        {
            get { return fileName; }
            set { fileName = value; }
        }
        /// <summary>
        /// Icon
        /// </summary>
        Icon fileIcon;
        public Icon Icon
        {
            get { return fileIcon; }
            set { fileIcon = value; }
        }
        int id = 0;
        /// <summary>
        /// FileList sets this to the list's total row count when it builds the row, not to the
        /// row's position.
        /// </summary>
        public int Count
        {
            get { return id; }
            set { id = value; }
        }
        public ScanItem(String p_fileName)
        {
            fileName = p_fileName;
        }

    }
}
