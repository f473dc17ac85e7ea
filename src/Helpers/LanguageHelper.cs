/*
 * Loads a per-language WPF resource dictionary file into the running application's merged
 * resources and reads localized strings back from them. The constructor merges the default
 * language's dictionary at once, and later SetLanguageDictionary calls add more. GetDictionaryPath
 * resolves the file, SetLanguageDictionary merges it, and the Get and Label methods look keys up
 * through Application.Current.TryFindResource, so they see whatever was merged most recently.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Markup;
using System.Threading;
using System.IO;
using System.Reflection;

namespace Helpers
{
	internal class LanguageHelper
	{
		/// <summary>
		/// Prepended to each key this class builds itself. LabelAttempt uses its key as given. The
		/// constructor turns a null or blank prefix into "".
		/// </summary>
		public string LibraryKeyPrefix;
		public string DictionaryNamePrefix;
		public string DefaultLanguage;
		public string DictionaryPath;

		public LanguageHelper(string libraryKeyPrefix, string dictionaryNamePrefix, string defaultLanguage)
		{
			if (string.IsNullOrWhiteSpace(libraryKeyPrefix))
				this.LibraryKeyPrefix = "";
			else
				this.LibraryKeyPrefix = libraryKeyPrefix;

			this.DictionaryNamePrefix = dictionaryNamePrefix;
			this.DefaultLanguage = defaultLanguage;
			// DictionaryPath is still blank when the first dictionary is loaded on the next line,
			// so that load always uses the Resources folder beside the assembly. Setting this
			// field afterwards affects only later calls.
			this.DictionaryPath = "";

			SetLanguageDictionary(defaultLanguage);
		}

		public string GetCurrentThreadLanguage()
		{
			try
			{
				return Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName;
			}
			catch
			{
				return "";
			}
		}

		public string SetLanguageDictionary(CultureInfo cultureInfo)
		{
			// CultureInfo.ToString gives a name such as "de-DE". The invariant culture gives "",
			// which falls back to DefaultLanguage.
			return SetLanguageDictionary(cultureInfo.ToString());
		}

		public string SetLanguageDictionary(string languageId)
		{
			string availableLanguageId;
			string dictionaryPath = GetDictionaryPath(languageId, out availableLanguageId);
			if (string.IsNullOrWhiteSpace(dictionaryPath))
				return "";
			ResourceDictionary res = new ResourceDictionary();
			try
			{
				res.Source = new Uri(dictionaryPath);
				// Each success appends a dictionary without removing earlier ones. WPF searches
				// merged dictionaries from the last added, so the newest language wins for the
				// keys it defines.
				System.Windows.Application.Current.Resources.MergedDictionaries.Add(res);
				return availableLanguageId;
			}
			catch
			{
				return "";
			}
		}

		public string GetDictionaryPath(string languageId, out string availableLanguageId)
		{
			if (string.IsNullOrWhiteSpace(languageId))
				languageId = DefaultLanguage;
			// Only the first two characters, lowercased, are kept, so "fr-CA" selects
			// <DictionaryNamePrefix>-fr.xaml. An id shorter than two characters makes Substring
			// throw. The fallback below uses DefaultLanguage exactly as given.
			languageId = languageId.Substring(0, 2).ToLower();
			string path;
			if (!string.IsNullOrWhiteSpace(this.DictionaryPath))
			{
				path = Path.Combine(this.DictionaryPath, DictionaryNamePrefix + "-" + languageId + ".xaml");
				if (!File.Exists(path))
				{
					availableLanguageId = DefaultLanguage;
					path = Path.Combine(this.DictionaryPath, DictionaryNamePrefix + "-" + DefaultLanguage + ".xaml");
				}
				else
					availableLanguageId = languageId;
			}
			else
			{
				string appPath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
				path = Path.Combine(appPath, @"Resources\" + DictionaryNamePrefix + "-" + languageId + ".xaml");
				if (!File.Exists(path))
				{
					availableLanguageId = DefaultLanguage;
					path = Path.Combine(appPath, @"Resources\" + DictionaryNamePrefix + "-" + DefaultLanguage + ".xaml");
				}
				else
					availableLanguageId = languageId;
			}
			if (!File.Exists(path))
			{
				// This is reached when even the default-language file is missing, and both outputs
				// become "".
				availableLanguageId = "";
				return "";
			}

			return path;
		}

		/// <summary>
		/// Returns false only when the LanguageId key is missing. The name falls back to the id,
		/// and the application name falls back to the assembly's full name.
		/// </summary>
		public bool GetCurrentDictionary(out string languageId, out string languageName, out string applicationName)
		{
			bool retval = true;

			languageId = (string)System.Windows.Application.Current.TryFindResource(LibraryKeyPrefix + "LanguageId");
			if (languageId == null)
			{
				languageId = "";
				retval = false;
			}

			languageName = (string)System.Windows.Application.Current.TryFindResource(LibraryKeyPrefix + "LanguageName");
			if (languageName == null)
				languageName = languageId;

			applicationName = (string)System.Windows.Application.Current.TryFindResource(LibraryKeyPrefix + "ApplicationName");
			if (applicationName == null)
				applicationName = Assembly.GetExecutingAssembly().FullName;

			return retval;
		}

		public string GetLanguageId()
		{
			return (string)System.Windows.Application.Current.TryFindResource(LibraryKeyPrefix + "LanguageId");
		}

		public string GetLanguageName()
		{
			return (string)System.Windows.Application.Current.TryFindResource(LibraryKeyPrefix + "LanguageName");
		}

		public string GetCultureInfo()
		{
			return (string)System.Windows.Application.Current.TryFindResource(LibraryKeyPrefix + "CultureInfo");
		}

		public XmlLanguage GetMarkupXmlLanguage()
		{
			try
			{
				// The CultureInfo resource is tried first, then LanguageId, and null is returned
				// if a resource is missing or is not a valid language tag.
				return XmlLanguage.GetLanguage(GetCultureInfo());
			}
			catch
			{
			}

			try
			{
				return XmlLanguage.GetLanguage(GetLanguageId());
			}
			catch
			{
			}

			return null;
		}

		/// <summary>
		/// Returns the translated label if available, returns a result starting
		/// with '?' if not found. Parameters are optional, and are used with
		/// string.Format. Enums are excluded since we need an exact match if we
		/// want to replace the '?' with the default.
		/// </summary>
		public string LabelAttempt(string key, params Object[] args)
		{
			// If the first character is a '?' assume it's a fallback to a english constant (a non-resource)
			if (key[0] == '?')
				return key.Substring(1); // Removes the question mark character from the returned string

			// A "?"-prefixed result that is passed back in returns the bare key through the check
			// above.
			object resource = System.Windows.Application.Current.TryFindResource(key);
			if (resource == null)
				return "?" + key; // Denotes that the resource was not found.

			try
			{
				return string.Format((string)resource, args);
			}
			catch
			{
				// A template containing {1} with only one argument fails to format, so it comes
				// back unformatted.
				return (string)resource;
			}
		}

		public string Label(Enum enumLabel, params object[] args)
		{
			// A prefix of "App_" and the value Red of an enum type Color give the key
			// "App_Color_Red".
			string key = LibraryKeyPrefix + enumLabel.GetType().Name + "_" + Helpers.EnumHelper.TryGetName(enumLabel, "");
			return LabelAttempt(key, args);
		}
	}

}
