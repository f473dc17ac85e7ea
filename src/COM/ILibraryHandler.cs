/*
 * Declares the dual COM interface for library-wide settings: a version string, choosing a
 * language, reading the current language's id and name, and a default data format.
 */
using System;
using System.Runtime.InteropServices;
namespace BririTec.COM
{
	[ComVisible(true), Guid("3DD8B717-212C-4CE6-B55F-75125529B9CF"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface ILibraryHandler
	{
		string Version { get; }
		string SetLanguage(string language);
		string GetCurrentLanguageId();
		string GetCurrentLanguageName();
        INorvovanDataFormat DefaultNorvovanDataFormat { get; }
	}
}
