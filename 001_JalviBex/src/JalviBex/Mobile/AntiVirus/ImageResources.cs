/*
 * Exposes images from the separate AVResources.dll through static properties. The static
 * constructor creates the resource manager once. If the DLL cannot be loaded, the exception is
 * swallowed and resourceManager stays null. Each property looks up its named object on every
 * access and casts it to Bitmap or Image.
 */
using System.Reflection;
using System.Drawing;
using System.Resources;

namespace JalviBex.Mobile.AntiVirus
{
	public class ImageResources
	{
		// Member Data
		private static ResourceManager resourceManager;

		/// <remarks>
		/// Load the image resources
		/// </remarks>
		static ImageResources()
		{
			// Load the additional resource DLL, ignore it if it is not available
			try
			{
				resourceManager = new ResourceManager("AVResources",
					Assembly.LoadFrom("AVResources.dll"));
			}
			catch
			{
			}
		}



		/// <remarks>
		/// Public properties
		/// </remarks>
		public static Bitmap StatusError
		{
			get
			{
				// Every read goes back to GetObject, so paint handlers that use these properties
				// get a fresh lookup each time.
				return (Bitmap)resourceManager.GetObject("statuserror");
			}
		}

		public static Bitmap StatusCriticalWarning
		{
			get
			{
				return (Bitmap)resourceManager.GetObject("statuscriticalwarning");
			}
		}

		public static Bitmap StatusWarning
		{
			get
			{
				return (Bitmap)resourceManager.GetObject("statuswarning");
			}
		}
		public static Bitmap StatusOk
		{
			get
			{
				return (Bitmap)resourceManager.GetObject("statusok");
			}
		}

		public static Image NoInfections
		{
			get
			{
				return (Image)resourceManager.GetObject("noinfections");
			}
		}
		public static Image InfectionsWarning
		{
			get
			{
				return (Image)resourceManager.GetObject("infectionswarning");
			}
		}
		public static Image Infections
		{
			get
			{
				return (Image)resourceManager.GetObject("infections");
			}
		}
		public static Image Logo
		{
			get
			{
				return (Image)resourceManager.GetObject("logo");
			}
		}

	}
}
