using System;
using System.Resources;
using System.Reflection;
using System.IO;
using System.Globalization;

namespace JalviBex.Mobile.AntiVirus.SubscriptionPlugin
{
    public class ResourceHelper
    {
        /// <summary>
        /// Returns the applicable Resource Manager to use based on the current culture
        /// </summary>
        /// <param name="resourceManager">Resource Manager instance to create</param>
        /// <param name="clientName">client name used in the resource base name</param>
        /// <returns>True if all went ok</returns>
        public static bool GetResourceManager(out ResourceManager resourceManager, string clientName)
        {
            // Stays false when no culture folder is found, and then the built-in resources are
            // used.
            bool assemblyFileExists = false;
            string assemblyPath = "";
            CultureInfo currentUICultureInfo = CultureInfo.CurrentUICulture;

            // iterate through all possible culture parents, starting from current 
            // ui culture (for the runnig thread). For example, if the culture is zh-HK
			// then parent cultures checked out are zh-CHS and zh. en-US 
			// parent culture is en.
            while (currentUICultureInfo.Name != String.Empty)
            {
                assemblyPath = FileNameProvider.PluginFolderPath + @"\" + currentUICultureInfo.Name + @"\" + FileNameProvider.PluginResourceFileName;

                assemblyFileExists = File.Exists(assemblyPath);

                // The walk stops at the first neutral culture even if no file exists there, so a
                // neutral culture's parent is never checked.
                if (assemblyFileExists || (currentUICultureInfo.IsNeutralCulture))
                    // break if we found the applicable assembly with resources for 
                    // this culture or reach a neutral culture
                    break;

                currentUICultureInfo = currentUICultureInfo.Parent;
                continue;
            }

            bool successManifest = true;
            Assembly resourceAssembly = null;
            string baseName = "JalviBex.Mobile.AntiVirus.SubscriptionPlugin.Common." + clientName + ".Resource.strings";

            if (assemblyFileExists)
            {
                try
                {
                    resourceAssembly = Assembly.LoadFrom(assemblyPath);
                    // The satellite resource base name carries the culture suffix, for example
                    // "...strings.de".
                    baseName += "." + currentUICultureInfo.Name;
                }
                catch
                {
                    // default to the base resource assembly if there was something wrong with the 
                    // alternative assembly...
                    resourceAssembly = Assembly.GetExecutingAssembly();
                    // On a load failure the ResourceManager is created with the base name against
                    // the executing assembly, and the method returns false.
                    successManifest = false;
                }
            }
            else
            {
                // if resource for current (or parent) culture could not be found, use the base resource assembly 
                resourceAssembly = Assembly.GetExecutingAssembly();
            }
            
            // create the resourcemanager instance based on this assembly and culture.
            resourceManager = new ResourceManager(baseName, resourceAssembly);

            // Returns false only when a satellite assembly was found but could not be loaded.
            return successManifest;
        }

        private ResourceHelper() { }
    }
}
