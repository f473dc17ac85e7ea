using System;
using BririTec.COM;
using System.Runtime.InteropServices;
using BririTec.NET;
using System.Reflection;

namespace BririTec
{
	/// <summary>
	/// Exposed to COM with ClassInterfaceType.None, so COM clients reach only the members declared
	/// on ILibraryHandler. A new public member here needs a matching entry on that interface.
	/// </summary>
	[ComVisible(true), 
	Guid("E77E77EA-64DA-4386-9305-83916E538EAE"),	
	ComDefaultInterface(typeof(BririTec.COM.ILibraryHandler)),
	ClassInterface(ClassInterfaceType.None)]
	public class LibraryHandler : ILibraryHandler
	{
		public LibraryHandler()
		{
		}
		/// <summary>
        /// Returns library version
		/// </summary>
        public string Version
        {		
			get
			{
				// Reports this library assembly's version, not the version of the hosting
				// application.
				return Assembly.GetExecutingAssembly().GetName().Version.ToString();
			}	
        }
 		/// <summary>
        /// Set language for API messages
		/// </summary>
		/// <param name="language">language id : fr, en</param>
        public string SetLanguage(string language)
        {		
			 // The language is held on the static Library.Instance, so every LibraryHandler object
			 // shares one setting.
			 return Library.Instance.language.SetLanguageDictionary(language);
        }
  		/// <summary>
        /// Returns Current language id
		/// </summary>
        public string GetCurrentLanguageId()
        {		
			return Library.Instance.language.GetLanguageId();
        }
		/// <summary>
        /// Returns English name of the Current language
		/// </summary>
        public string GetCurrentLanguageName()
        {		
			return Library.Instance.language.GetLanguageName();
        }
 		/// <summary>
        /// Gets the Library default data format.
		/// </summary>
		/// <returns>the default data format</returns>
        public INorvovanDataFormat DefaultNorvovanDataFormat
        {		
			get
			{
				return Library.Instance.defaultNorvovanDataFormat;
			}
        }
	}
}
