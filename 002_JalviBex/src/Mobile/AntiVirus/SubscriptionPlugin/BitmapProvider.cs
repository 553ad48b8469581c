/*
 * Loads the logo image embedded as a manifest resource in the executing assembly. Each read of
 * Logo builds a new Bitmap from a fresh stream and then closes the stream. If building the bitmap
 * throws, the error is swallowed and null is returned, and callers own any bitmap they receive.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.IO;

namespace JalviBex.Mobile.AntiVirus.SubscriptionPlugin
{
    public class BitmapProvider
    {
        private BitmapProvider() { }
       
        public static Bitmap Logo
        {
            get
            {
                String resourceName = "JalviBex.Mobile.AntiVirus.SubscriptionPlugin.SmartPhone.Common.Resource.FS-Logo-SmartPhone.gif";
                Assembly assembly = Assembly.GetExecutingAssembly();
                Stream bitmapStream = assembly.GetManifestResourceStream(resourceName);
                Bitmap returnBitmap = null;
                try
                {
                    returnBitmap = new Bitmap(bitmapStream);
                }
                catch{}
                bitmapStream.Close();
                return returnBitmap;
            }
        }
    }
}
