/*
 * Hosts a WPF WebBrowser that opens Norvovan pages in two steps: Navigate first loads the server's
 * Startup.asp with session and ticket cookie values, then the Navigated handler loads the
 * requested page. Each Navigate call stamps both URLs with an IdBrowserWindow token taken from a
 * counter shared by all instances. The Navigating handler uses that token and the base URL to
 * divert catalog pages, dlg pages and foreign URLs into new BrowserWindow instances. After a page
 * loads, the browser's native new-window event is joined so that pop-ups also open as
 * BrowserWindow instances.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.IO;
using System.Runtime.InteropServices;
using BririTec.Core;

namespace BririTec.WPF
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public partial class BrowserControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Shared by all BrowserControl instances, so each Navigate call gets a new number; the
        /// third call in the process, for example, yields IdBrowserWindow=3.
        /// </summary>
        static int idBrowserWindowSeed = 0;

        private string idBrowserWindow;
        internal NET.NorvovanClient norvovanClient;
        private string startupUrl;
        private string targetUrl;
        private string navigatedUrl;
        private string lastNewWindowUrl;
        private string lastNewWindowTargetFrameName;
        /// <summary>
        /// Holds the object returned by AttachNewWindowHandler; non-null means the new-window
        /// handler is already joined.
        /// </summary>
        private object webBrowserApp;


        public BrowserControl()
        {
            // Explicit shutdown keeps the hosting application running when the last WPF window is
            // closed; any exception from setting it is ignored and construction continues.
            if (Application.Current != null)
            {
                try
                {
                    Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
                }
                catch { }
            }            
            InitializeComponent();
        }


        public string CurrentUrl
        {
            get { 
                return webBrowser.Source == null ? "" : webBrowser.Source.ToString();
            }
        }


		/// <summary>
		/// Reports problems in the returned result rather than by throwing. An invalid URL yields
		/// Error_InvalidUrl with the combine error text, and any later exception yields
		/// Error_InternalException with the exception attached.
		/// </summary>
		public COM.INorvovanResult Navigate(COM.INorvovanClient norvovanClient, string relativePageUrl, string escapedQueryString = "")
        {
            COM.INorvovanResult norvovanResult = new NET.NorvovanResult();
            string location = "BririTec.NorvovanBrowserControl.Navigate()";

            this.norvovanClient = (NET.NorvovanClient)norvovanClient;

            Uri uri;
            string exceptionError;
            uri = Helpers.HttpHelper.UrlCombine(this.norvovanClient.NorvovanBaseUrl, relativePageUrl, escapedQueryString, out exceptionError);
            if (uri == null)
            {
                norvovanResult.AddReturnCode(COM.EnumNorvovanReturnCode.Error_InvalidUrl, location, exceptionError);
                return norvovanResult;
            }

            try
            {
				idBrowserWindow = "IdBrowserWindow=" + (++idBrowserWindowSeed);
				this.norvovanClient = (NET.NorvovanClient)norvovanClient;
				targetUrl = uri.GetLeftPart(UriPartial.Path) + "?" + idBrowserWindow;
				// Clearing these lets the first new-window request after this navigation pass the
				// duplicate check.
				lastNewWindowUrl = "";
				lastNewWindowTargetFrameName = "";

				string query = uri.Query;
				if (!string.IsNullOrWhiteSpace(query))
				{
					query = query.TrimStart(new char[] { '?' });
				}
				// Checked again after trimming, since a query of just '?' becomes empty and must
				// not add a bare '&'.
				if (!string.IsNullOrWhiteSpace(query))
				{
					targetUrl = targetUrl + "&" + query;
				}

				startupUrl = norvovanClient.NorvovanBaseUrl + "/norvovan/system/Startup.asp?" + idBrowserWindow + "&" + Uri.EscapeUriString("IcFilterSession=" + this.norvovanClient.IcFilterSessionCookieValue + "&NorvovanTicket=" + this.norvovanClient.LicenseTicketCookieValue);
				// Null keeps webBrowser_Navigating from diverting anything until the first
				// Navigated event.
				navigatedUrl = null;

				webBrowser.Navigate(startupUrl);
            }
            catch (Exception exception)
            {
                norvovanResult.AddReturnCode(COM.EnumNorvovanReturnCode.Error_InternalException, location);
                norvovanResult.AddException(exception);
            }

            return norvovanResult;
        }

        /// <summary>
        /// Any script failure returns null, so a null result does not distinguish a failed call
        /// from a script that returned nothing.
        /// </summary>
        public object InvokeScript(string scriptName, params object[] args)
        {
            try
            {
                return webBrowser.InvokeScript(scriptName, args);
            }
            catch
            {
                return null;
            }
        }

        private void webBrowser_Navigated(object sender, NavigationEventArgs e)
        {
            navigatedUrl = e.Uri.ToString();
            // This is the second startup step: once Startup.asp has loaded, the browser moves on
            // to the target page.
            if (e.Uri.ToString().IndexOf("/norvovan/system/Startup.asp?", StringComparison.InvariantCultureIgnoreCase) > 0)
            {
                webBrowser.Navigate(targetUrl);
            }
        }

        private void webBrowser_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            string url;

            url = e.Uri.ToString();
            // Navigations are diverted only after the first load, and only when the URL lacks this
            // instance's token; URLs carrying the token, such as targetUrl, stay in place.
            if (navigatedUrl != null && url.IndexOf(idBrowserWindow) < 0)
            {
                // Any of three cases sends the URL to a new BrowserWindow that runs the startup
                // step: a /norvovan_catalog/ path, a URL outside the client's base URL, or a last
                // segment starting with dlg (for example dlgEdit.asp?x=1). Cancel keeps this
                // browser on its current page.
                if ((url.LastIndexOf("/norvovan_catalog/", StringComparison.InvariantCultureIgnoreCase) >= 0)
                    || !norvovanClient.NorvovanBaseUrlMatch(url)
                    || System.IO.Path.GetFileName(url).StartsWith("dlg", StringComparison.InvariantCultureIgnoreCase))
                {
                    BrowserWindow browserWindowNew;

                    browserWindowNew = new BrowserWindow(norvovanClient, e.Uri, true );
                    browserWindowNew.Show();
                    e.Cancel = true;
                }
            }
        }


        private void OnWebBrowserNewWindow(string url, int flags, string targetFrameName, ref object postData, string headers, ref bool processed)
        {
            // Setting processed suppresses the browser's own pop-up; a BrowserWindow is opened
            // below instead.
            processed = true; // Disable the new window

            // The same URL and frame arriving twice in a row is handled only once.
            if (lastNewWindowUrl == url && lastNewWindowTargetFrameName == targetFrameName)
            {
                // Go out if previously processed
                return;
            }
            lastNewWindowUrl = url;
            lastNewWindowTargetFrameName = targetFrameName;

            BrowserWindow browserWindowNew;

            // Passing false skips Startup.asp, so the new window goes straight to the URL with its
            // own token.
            browserWindowNew = new BrowserWindow(norvovanClient, new Uri(url), false);
            browserWindowNew.Show();
        }

        /// <summary>
        /// The parameter list matches the native NewWindow event so that ComEventsHelper can
        /// deliver its arguments, including the two by-reference ones.
        /// </summary>
        internal delegate void NewWindowHandler(string url, int flags, string targetFrameName, ref object postData, string headers, ref bool processed);

        /// <summary>
        /// Joins handler to the NewWindow event (dispid 107) of DWebBrowserEvents on the browser's
        /// IWebBrowser2, reached through the document's IServiceProvider (SID_SWebBrowserApp).
        /// Returns that browser object, or null while there is no document.
        /// </summary>
        internal static object AttachNewWindowHandler(WebBrowser webBrowser, NewWindowHandler handler)
        {
            Guid sidWebBrowserApp = new Guid("0002DF05-0000-0000-C000-000000000046");
            Guid iidWebBrowser2 = new Guid("D30C1661-CDAF-11D0-8A3E-00C04FC9E26E");
            BririTec.Core.IServiceProvider serviceProvider = webBrowser.Document as BririTec.Core.IServiceProvider;
            if (serviceProvider == null)
            {
                return null;
            }
            object webBrowserApp = serviceProvider.QueryService(ref sidWebBrowserApp, ref iidWebBrowser2);
            ComEventsHelper.Combine(webBrowserApp, new Guid("EAB22AC2-30C1-11CF-A7EB-0000C05BAE0B"), 107, handler);
            return webBrowserApp;
        }

        private void webBrowser_LoadCompleted(object sender, NavigationEventArgs e)
        {
            // The new-window event is joined once per control.
            if (webBrowserApp == null)
            {
                // A document exists only after a load, so the handler is joined here; a null
                // result leaves webBrowserApp null, and the next load tries again.
                webBrowserApp = AttachNewWindowHandler(webBrowser, OnWebBrowserNewWindow);
            }
        }

        private void OnWebBrowserNewWindow2(ref object ppDisp, ref bool cancel)
        {
        }

        private void OnWebBrowserNewWindow3(ref object ppDisp, ref bool cancel, uint dwFlags, string bstrUrlContext, string bstrUrl)
        {
        }


        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Navigate already started Startup.asp; if the control loads afterwards, that URL is
            // loaded once more and cleared. Later Loaded events, after an unload, then go straight
            // to targetUrl with the session already set up.
            if (startupUrl != null)
            {
                webBrowser.Navigate(startupUrl);
                startupUrl = null;
                return;
            }
            if (!string.IsNullOrWhiteSpace(targetUrl))
            {
                webBrowser.Navigate(targetUrl);
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // The browser is kept, so that a later Loaded can show pages again; the host control
            // releases it when it is disposed.
        }


        /// <summary>
        /// These are bit flags, combined with bitwise OR; for example, NWMF_USERINITED | NWMF_FIRST
        /// = 0x2 | 0x4 = 0x6, and a single flag is tested with (flags &amp; value) != 0.
        /// </summary>
        protected enum NWMF : int
        {
            NWMF_UNLOADING = 0x00000001,
            NWMF_USERINITED = 0x00000002,
            NWMF_FIRST = 0x00000004,
            NWMF_OVERRIDEKEY = 0x00000008,
            NWMF_SHOWHELP = 0x00000010,
            NWMF_HTMLDIALOG = 0x00000020,
            NWMF_FROMDIALOGCHILD = 0x00000040,
            NWMF_USERREQUESTED = 0x00000080,
            NWMF_USERALLOWED = 0x00000100,
            NWMF_FORCEWINDOW = 0x00010000,
            NWMF_FORCETAB = 0x00020000,
            NWMF_SUGGESTWINDOW = 0x00040000,
            NWMF_SUGGESTTAB = 0x00080000,
            NWMF_INACTIVETAB = 0x00100000
        }
    }
}
