/*
 * Builds a URI from a base URL, a relative path and a query string. It puts exactly one slash
 * between base and path and a '?' before the query, and it drops any query that was already on the
 * path. The built string also comes back through uriString; any exception yields null.
 */
using System;

namespace Helpers
{
    public static class HttpHelper
    {
        public static Uri UrlCombine(String baseUrl, String relativeUrl, String queryString, out String uriString)
        {
            uriString = "";

            try
            {
                if (String.IsNullOrWhiteSpace(baseUrl) == false) { uriString += baseUrl.TrimEnd(new char[] { '/' }); }
                uriString += "/";

                // corregge possibili errori da parte di Client che tentano di concatenare integralmente l'indirizzo del server
                Uri thisAbsUri;
                // Only the path of an absolute URL is kept, so its scheme, host and query are
                // dropped.
                if (Uri.TryCreate(relativeUrl, UriKind.Absolute, out thisAbsUri) == true) { relativeUrl = thisAbsUri.AbsolutePath; }

                if (String.IsNullOrWhiteSpace(relativeUrl) == false) { relativeUrl = relativeUrl.TrimStart(new char[] { '/' }); }
                int queryPos = relativeUrl.LastIndexOf('?');
                if (queryPos >= 0) { relativeUrl = relativeUrl.Substring(0, queryPos); }
                if (String.IsNullOrWhiteSpace(relativeUrl) == false) { uriString += relativeUrl; }
                // The '?' is added even when no query follows, so the result always ends in a
                // query part.
                uriString += "?";
                if (String.IsNullOrWhiteSpace(queryString) == false) { uriString += queryString.TrimStart(new char[] { '?' }); }

                return new Uri(uriString);
            }
            catch
            {
                return null;
            }
        }
    }
}
