/*
 * Keeps the cookies used for HTTP requests in a CookieContainer and, whenever the context's
 * IsAttachedToInternetExplorer is true, mirrors them to and from the WinINet cookie store through
 * two P/Invoke calls. Reads go from WinINet into the container before a value lookup, and before
 * the container is handed to an outgoing HttpWebRequest. Writes go from response cookies through
 * SetCookie into both stores. GetCookieData builds the attribute string both stores take, and
 * FormatHttpCookieDateTime renders the expiry date in it. Reset swaps in a new empty container.
 */
using System;
using System.Web;
using System.Text;
using System.Net;
using System.Globalization;
using System.Runtime.InteropServices;

namespace BririTec.Core
{
	/// <summary>
	/// https://stackoverflow.com/questions/351790/getting-the-cookies-from-a-webbrowser-object#351826
	/// </summary>
	internal class NorvovanCookie
	{
		/// <summary>
		/// Checked on every read and write through IsAttachedToInternetExplorer to decide whether
		/// WinINet is touched at all.
		/// </summary>
		private BririTec.NET.NorvovanContext norvovanContext;

		/// <summary>
		/// Reset replaces this instance rather than clearing it, so a request that already received
		/// it from SetRequestCookie keeps the old container.
		/// </summary>
		internal CookieContainer cookieContainer;

		/// <summary>
		/// Passed as dwFlags to both WinINet calls so that HttpOnly cookies are read and written as
		/// well.
		/// </summary>
		public const int INTERNET_COOKIE_HTTPONLY = 0x00002000;

		/// <summary>
		/// Expiry given to every cookie created by SetPersistentCookie.
		/// </summary>
		private static DateTime COOKIE_EXPIRES = new DateTime(2029, 11, 30);
		private static DateTime COOKIE_EXPIRED = new DateTime(2000, 11, 30);

		/// <summary>
		/// pcchCookieData is in/out: the buffer capacity on entry and, when the buffer is too
		/// small, the size required on return.
		/// </summary>
		[DllImport("wininet.dll", SetLastError = true, CharSet = CharSet.Auto)]
		static extern bool
			InternetGetCookieEx(string pchURL, string pchCookieName, StringBuilder pchCookieData, ref uint pcchCookieData, int dwFlags, IntPtr lpReserved);

		/// <summary>
		/// SetCookie reads the returned state only by comparing it with COOKIE_STATE_UNKNOWN.
		/// </summary>
		[DllImport("wininet.dll", CharSet = CharSet.Auto, SetLastError = true)]
		static extern InternetCookieState
			InternetSetCookieEx(
				string lpszURL,
				string lpszCookieName,
				string lpszCookieData,
				int dwFlags,
				int dwReserved);

		private enum InternetCookieState : int
		{
			COOKIE_STATE_UNKNOWN = 0x0,
			COOKIE_STATE_ACCEPT = 0x1,
			COOKIE_STATE_PROMPT = 0x2,
			COOKIE_STATE_LEASH = 0x3,
			COOKIE_STATE_DOWNGRADE = 0x4,
			COOKIE_STATE_REJECT = 0x5,
			COOKIE_STATE_MAX = COOKIE_STATE_REJECT,
		}

		public NorvovanCookie(BririTec.NET.NorvovanContext norvovanContext)
		{
			this.norvovanContext = norvovanContext;
			Reset();
		}

		public void Reset()
		{
			cookieContainer = new CookieContainer();
		}

		/// <summary>
		/// Reads in at most two passes. The first uses a 4096-character buffer; if that fails and
		/// WinINet reports a larger size, it retries once with that size. Any other failure returns
		/// "". Semicolons become commas because CookieContainer.SetCookies takes comma-separated
		/// cookies, so "a=1; b=2" becomes "a=1, b=2".
		/// </summary>
		public string InternetGetCookieData(string url)
		{
			uint datasize = 0x1000;
			// The call overwrites datasize2, while datasize keeps the first buffer size so the two
			// can be compared below.
			uint datasize2 = datasize;
			StringBuilder cookieData = new StringBuilder((int) datasize);
			if (!InternetGetCookieEx(url, null, cookieData, ref datasize2, INTERNET_COOKIE_HTTPONLY, IntPtr.Zero))
			{
				// A failure without a larger required size, for example when no cookie exists for
				// the URL, ends in an empty string.
				if (datasize2 > datasize)
				{
					cookieData = new StringBuilder((int) datasize2);
					if (!InternetGetCookieEx(url, null, cookieData, ref datasize2, INTERNET_COOKIE_HTTPONLY, IntPtr.Zero))
					{
                        return "";
					}
				}
				else
				{
                    return "";
				}
			}
            return cookieData.ToString().Replace(';', ',');
		}

		public string InternetGetCookieData(Uri uri)
		{
			return InternetGetCookieData(uri.ToString());
		}

		// Set-Cookie: <name>=<value>[; <name>=<value>]...
		// [; expires=<date>][; domain=<domain_name>]
		// [; path=<some_path>][; secure][; HttpOnly]
		public string GetCookieData(Cookie cookie, bool fullInfo)
		{
            // Builds the part of a Set-Cookie value that follows "name=". For value "x", path "/"
            // and secure, the result is "x; path=/; secure". fullInfo adds domain and HttpOnly.
            // SetCookie uses the full form for the container, and the short form for WinINet,
            // which takes the name separately.
            var result = new StringBuilder();
			if (cookie.Value != null)
			{
                result.Append(cookie.Value);
			}
			// DateTime.MinValue is a Cookie's default Expires, so a session cookie gets no expires
			// attribute.
			if (cookie.Expires != DateTime.MinValue)
			{
                result.Append("; expires=");
                result.Append(FormatHttpCookieDateTime(cookie.Expires));
			}
			if (!string.IsNullOrEmpty(cookie.Path))
			{
                result.Append("; path=");
                result.Append(cookie.Path);
			}
			if (cookie.Secure)
			{
                result.Append("; secure");
			}
            if (fullInfo)
			{
				if (!string.IsNullOrEmpty(cookie.Domain))
				{
                    result.Append("; domain=");
                    result.Append(cookie.Domain);
				}
				if (cookie.HttpOnly)
				{
                    result.Append("; HttpOnly");
				}
			}
			return result.ToString();
		}

        /// <summary>
        /// When attached, first merges the WinINet cookies for the URI into the container. It then
        /// returns the value of the first cookie whose name matches exactly, case included, or
        /// defaultValue if none matches.
        /// </summary>
        public string GetCookieValue(Uri uri, string cookieName, string defaultValue)
		{
			if (norvovanContext.IsAttachedToInternetExplorer)
			{
				// Aggiorno cookieContainer leggendo tramite API wininet
				cookieContainer.SetCookies(uri, InternetGetCookieData(uri));
			}

            foreach (Cookie cookie in cookieContainer.GetCookies(uri))
            {
                if (cookie.Name == cookieName)
                {
                    return cookie.Value;
                }
            }
            return defaultValue;
		}

		/// <summary>
		/// If GetBaseUrl reports errors, its result is returned unchanged. Otherwise WinINet
		/// cookies for the request's own URI are stored under the base URI. The container is then
		/// shared with the request, so HttpWebRequest sends the matching cookies. Any exception is
		/// recorded in the result, not thrown.
		/// </summary>
		public NET.NorvovanResult SetRequestCookie(string baseUrl, HttpWebRequest request)
		{
			Uri uri;
			var result = NET.NorvovanUtility.GetBaseUrl(baseUrl, out uri);
			if (result.HasErrors)
			{
				return result;
			}

			try
			{
				if (norvovanContext.IsAttachedToInternetExplorer)
				{
					// Aggiorno cookieContainer leggendo tramite API wininet
					cookieContainer.SetCookies(uri, InternetGetCookieData(request.RequestUri));
				}

				// Carico i cookies aggiornando l'intera request
				request.CookieContainer = cookieContainer;
			}
			catch (Exception ex)
			{
				result.AddException(ex);
				return result;
			}

			return result;
		}

		/// <summary>
		/// Keys each cookie on ResponseUri. The first exception stops the loop and is recorded.
		/// SetCookie's false return is not checked.
		/// </summary>
		public NET.NorvovanResult SetResponseCookie(HttpWebResponse response)
		{
			var result = new NET.NorvovanResult();
			try
			{
				foreach (Cookie cookie in response.Cookies)
				{
					SetCookie(response.ResponseUri, cookie);
				}
			}
			catch (Exception ex)
			{
				result.AddException(ex);
				return result;
			}
			return result;
		}

		/// <summary>
		/// Returns false only when the WinINet write reports a state of zero or less, or throws.
		/// Exceptions from the container write are not caught and reach the caller.
		/// </summary>
		public bool SetCookie(Uri uri, Cookie cookie)
		{
            bool result = true;
            cookieContainer.SetCookies(uri, cookie.Name + "=" + GetCookieData(cookie, true));
			if (norvovanContext.IsAttachedToInternetExplorer)
			{
				// Aggiorno il browser internet explorer
				try
				{
					InternetCookieState r = InternetSetCookieEx(uri.ToString(), cookie.Name, GetCookieData(cookie, false), INTERNET_COOKIE_HTTPONLY, 0);
					if (r <= InternetCookieState.COOKIE_STATE_UNKNOWN)
					{
						result = false;
					}
				}
				catch
				{
					result = false;
				}
			}
			return result;
		}

		/// <summary>
		/// Imposta un cookie valido per tutto il dominio del server.
		/// </summary>
		public void SetPersistentCookie(Uri uri, string name, string value)
		{
			// Domain set to the host and Path "/" make the cookie apply to every path of that
			// host. The fixed expiry lets WinINet keep it beyond the session.
			var cookie = new Cookie(name, value);
			cookie.Expires = COOKIE_EXPIRES;
			cookie.HttpOnly = false;
			cookie.Secure = false;
			cookie.Domain = uri.Host;
			cookie.Path = "/";
			SetCookie(uri, cookie);
		}

		/// <summary>
		/// Imposta un cookie valido per tutto il dominio del server.
		/// </summary>
		public void SetSessionCookie(Uri uri, string name, string value)
		{
			// Same as SetPersistentCookie but with no Expires, so GetCookieData writes no expires
			// attribute and the cookie lasts only for the session.
			var cookie = new Cookie(name, value);
            cookie.HttpOnly = false;
            cookie.Secure = false;
			cookie.Domain = uri.Host;
			cookie.Path = "/";
			SetCookie(uri, cookie);
		}

		/// <summary>
		/// Renders the date in UTC as weekday abbreviation, two-digit day, month abbreviation,
		/// four-digit year, 24-hour time and a literal "GMT", using invariant culture so that month
		/// and day names are always English.
		/// </summary>
		private static string FormatHttpCookieDateTime(DateTime dt)
		{
			// ToUniversalTime can overflow next to DateTime's limits, so dates within one day of
			// them are formatted without conversion.
			if (dt < DateTime.MaxValue.AddDays(-1) && dt > DateTime.MinValue.AddDays(1))
			{ // avoid overflow
				dt = dt.ToUniversalTime();
			}
			return dt.ToString("ddd, dd-MMM-yyyy HH':'mm':'ss 'GMT'", CultureInfo.InvariantCulture.DateTimeFormat);
		}
	}
}
