/*
 * A top-level window with the same two-step browsing as BrowserControl, opened by that control and
 * by other BrowserWindow instances for diverted navigations and pop-ups. The constructor builds
 * the token-stamped target URL and, when bStartup is true, the Startup.asp URL. Window_Loaded
 * starts navigation, and Navigated moves from Startup.asp to the target. Page script reaches the
 * window through ObjectForScripting, and a ReturnInfo event stores a copy of its data and closes
 * the window, after which ReturnInfo can be read.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Windows.Navigation;
using System.Web;
using System.Runtime.InteropServices;
using BririTec.Core;

namespace BririTec.WPF
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public partial class BrowserWindow : System.Windows.Window, INorvovanHtmlScriptManager
	{
		/// <summary>
		/// This counter is separate from BrowserControl's, so a window and a control can hold the
		/// same token number.
		/// </summary>
		static int idBrowserWindowSeed = 0;

		private string idBrowserWindow;
		private NET.NorvovanClient norvovanClient;
		private string startupUrl;
		private string targetUrl;
		private string navigatedUrl;
		private string lastNewWindowUrl;
		private string lastNewWindowTargetFrameName;
		private object webBrowserApp;
		private NET.NorvovanHtmlScriptEventInfo returnInfo;

		internal BrowserWindow(NET.NorvovanClient norvovanClient, Uri targetUri, bool bStartup=true)
		{
            if (Application.Current != null)
            {
                try
                {
                    Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
                }
                catch { }
            }
			InitializeComponent();

            // Page script gets a NorvovanHtmlScriptManager bound to this window.
            webBrowser.ObjectForScripting = new NorvovanHtmlScriptManager(this);

            idBrowserWindow = "IdBrowserWindow=" + (++idBrowserWindowSeed);
			this.norvovanClient = norvovanClient;
			targetUrl = targetUri.GetLeftPart(UriPartial.Path) + "?" + idBrowserWindow;
			lastNewWindowUrl = "";
			lastNewWindowTargetFrameName = "";

			string query = targetUri.Query;
			if (!string.IsNullOrWhiteSpace(query))
			{
				query = query.TrimStart(new char[] { '?' });
			}
			if (!string.IsNullOrWhiteSpace(query))
			{
				targetUrl = targetUrl + "&" + query;
			}

			// Pop-ups pass false, so they skip Startup.asp and Window_Loaded loads targetUrl
			// directly.
			if (bStartup)
			{
				startupUrl = norvovanClient.NorvovanBaseUrl + "/norvovan/system/Startup.asp?" + idBrowserWindow + "&" + Uri.EscapeUriString("IcFilterSession=" + norvovanClient.IcFilterSessionCookieValue + "&NorvovanTicket=" + norvovanClient.LicenseTicketCookieValue);
			}
			else
			{
				startupUrl = null;
			}
			navigatedUrl = null;
		}

		public COM.INorvovanHtmlScriptEventInfo ReturnInfo
		{
			get { return returnInfo; }
		}

		public void RaiseEvent(COM.INorvovanHtmlScriptEventInfo eventInfo)
		{
			// Only the ReturnInfo event is acted on; all others are ignored. The info is cloned
			// before the window closes, and ReturnInfo stays null until this happens.
			if (eventInfo.EventName == "ReturnInfo")
			{
				returnInfo = (NET.NorvovanHtmlScriptEventInfo)eventInfo.Clone();
				this.Close();
			}
		}

		private void webBrowser_Navigating(object sender, NavigatingCancelEventArgs e)
		{
			string url;

			url = e.Uri.ToString();
			if (navigatedUrl != null && url.IndexOf(idBrowserWindow) < 0)
			{
				if ((url.LastIndexOf("/norvovan_catalog/", StringComparison.InvariantCultureIgnoreCase) >= 0)
					|| !norvovanClient.NorvovanBaseUrlMatch(url)
					|| System.IO.Path.GetFileName(url).StartsWith("dlg", StringComparison.InvariantCultureIgnoreCase))
				{
					BrowserWindow browserWindowNew;

					browserWindowNew = new BrowserWindow(norvovanClient, e.Uri, true);
					browserWindowNew.Show();
					e.Cancel = true;
				}
			}
		}

		private void webBrowser_Navigated(object sender, NavigationEventArgs e)
		{
			navigatedUrl = e.Uri.ToString();
			if (e.Uri.ToString().IndexOf("/norvovan/system/Startup.asp?", StringComparison.InvariantCultureIgnoreCase) > 0)
			{
				webBrowser.Navigate(targetUrl);
			}
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			if (startupUrl != null)
			{
				webBrowser.Navigate(startupUrl);
				startupUrl = null;
				return;
			}
			// With no startup step, navigation goes straight to the token-stamped target.
			webBrowser.Navigate(targetUrl);
		}

		private void OnWebBrowserNewWindow(string url, int flags, string targetFrameName, ref object postData, string headers, ref bool processed)
		{
			processed = true; // Disable the new window

			if (lastNewWindowUrl == url && lastNewWindowTargetFrameName == targetFrameName)
			{
				// Go out if previously processed
				return;
			}
			lastNewWindowUrl = url;
			lastNewWindowTargetFrameName = targetFrameName;

			BrowserWindow browserWindowNew;
			browserWindowNew = new BrowserWindow(norvovanClient, new Uri(url), false);
			browserWindowNew.Show();
		}

		private void webBrowser_LoadCompleted(object sender, NavigationEventArgs e)
		{
			// The new-window event is joined once per window.
			if (webBrowserApp == null)
			{
				webBrowserApp = BrowserControl.AttachNewWindowHandler(webBrowser, OnWebBrowserNewWindow);
			}
		}

		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// The browser is disposed here, so the window cannot navigate again once it is
			// closing.
			webBrowser.Dispose();
		}
	}
}
