using System;
using System.Linq;

using System.Net;

namespace BririTec.NET
{
    /// <summary>
    /// COM-visible proxy settings; SetRequestProxy applies ProxyType to each outgoing request.
    /// Callers never get an exception thrown at them, failures come back as entries in the returned
    /// result.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ComDefaultInterface(typeof(COM.INorvovanProxy))]
    [System.Runtime.InteropServices.Guid("9DB7B66A-8FB3-4281-B747-C78E3B4D36CE")]
    public class NorvovanProxy: COM.INorvovanProxy
    {
        /// <summary>
        /// Null until SetCustomProxy succeeds; CustomProxy mode does nothing to a request while
        /// this is null.
        /// </summary>
        private WebProxy CustomProxy;
        /// <summary>
        /// Applied to the custom proxy by SetRequestProxy.
        /// </summary>
        private ICredentials CustomProxyCredentials;

        internal NorvovanProxy()
        {
            // Constructor
            this.CustomProxy = null;
        }

        //------------------------------------------------------------------------------
        // Exported interface
        //------------------------------------------------------------------------------
        [System.Runtime.InteropServices.ComVisible(true)]
        public COM.EnumNorvovanProxyType ProxyType { get; set; }

        /// <summary>
        /// Reports the proxy that a request to url would use. Host stays "" and port stays -1 for
        /// NoProxy or on failure.
        /// </summary>
        [System.Runtime.InteropServices.ComVisible(true)]
        public COM.INorvovanResult GetCurrentProxy(string url, out COM.EnumNorvovanProxyType proxyType, out string proxyHost, out int proxyPort)
        {
            NorvovanResult result = new NorvovanResult();
            proxyType = ProxyType;
            proxyHost = "";
            proxyPort = -1;
            try
            {
                switch (ProxyType)
                {
                    case COM.EnumNorvovanProxyType.SystemProxy:
                        // Only built to read the system default proxy; it is never sent.
                        HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                        // With no proxy configured for url, GetProxy returns url itself, so its
                        // host and port are reported.
                        Uri theProxy = req.Proxy.GetProxy(new Uri(url));
                        proxyHost = theProxy.Host;
                        proxyPort = theProxy.Port;
                        break;

                    case COM.EnumNorvovanProxyType.CustomProxy:
                        // Throws NullReferenceException if SetCustomProxy never succeeded; the
                        // catch turns that into an error entry.
                        proxyHost = CustomProxy.Address.Host;
                        proxyPort = CustomProxy.Address.Port;
                        break;

                    case COM.EnumNorvovanProxyType.NoProxy:
                        // no proxy
                        break;
                }
            }
            catch (Exception excpt)
            {
                // Reset because the system branch may have set the host before a later step threw.
                proxyHost = "";
                proxyPort = -1;
                // result signals exception
                result.AddException(excpt);
            }
            return result;
        }

        /// <summary>
        /// Replaces the custom proxy only when WebProxy accepts the host and port; on failure the
        /// previous proxy stays in place.
        /// </summary>
        [System.Runtime.InteropServices.ComVisible(true)]
        public COM.INorvovanResult SetCustomProxy(string proxyHost, int proxyPort)
        {
            string source = "BririTec.NorvovanProxy.SetCustomProxy()";

            // Create a result object
            NorvovanResult result = new NorvovanResult();

            try
            {
                WebProxy proxy = new WebProxy(proxyHost, proxyPort);
                this.CustomProxy = proxy;
            }
            catch (Exception excpt)
            {
                // result signals return code
                result.AddReturnCode(COM.EnumNorvovanReturnCode.Error_InvalidParameters, source, proxyHost + ", " + proxyPort.ToString());
                result.AddException(excpt);
            }
            // OK
            return result;
        }

        /// <summary>
        /// Password is masked as **** in the error text so it never lands in the result.
        /// </summary>
        [System.Runtime.InteropServices.ComVisible(true)]
        public COM.INorvovanResult SetCustomProxyCredential(string userName, string password, string domain)
        {
            string source = "BririTec.NorvovanProxy.SetCustomProxy()";

            // Create a result object
            NorvovanResult result = new NorvovanResult();

            try
            {
                CustomProxyCredentials = new NetworkCredential(userName, password, domain);
            }
            catch (Exception excpt)
            {
                // result signals return code
                result.AddReturnCode(COM.EnumNorvovanReturnCode.Error_InvalidParameters, source, userName + ", ****, " + domain );
                result.AddException(excpt);
            }
            // OK
            return result;
        }

        /// <summary>
        /// Clears only the credentials; the custom proxy address is kept.
        /// </summary>
        [System.Runtime.InteropServices.ComVisible(true)]
        public void ResetCustomProxyCredential()
        {
            CustomProxyCredentials = null;
        }



        // Not a COM visible interface
        // --------------------------------------------------------------------
        internal NorvovanResult SetRequestProxy(HttpWebRequest req)
        {
            // Create a result object
            NorvovanResult result = new NorvovanResult();

            // Leaves req.Proxy untouched for SystemProxy, so the framework default applies.
            try
            {
                switch (this.ProxyType)
                {
                    case COM.EnumNorvovanProxyType.SystemProxy:
                        // If you omit this property, the default is taken from GlobalProxySelection.Select,
                        // which contains a proxy object that is initialized from configuration data.
                        // If GlobalProxySelection.Select is a null reference
                        // (Nothing in Visual Basic), the HttpWebResponse takes the value of WebRequest.DefaultWebProxy,
                        // which contains the per-application proxy settings in .NET for Windows Forms.
                        // As a last resort, the HttpWebResponse class uses the values configured in Internet Options.
                        break;

                    case COM.EnumNorvovanProxyType.CustomProxy:
                        if (this.CustomProxy != null)
                        {
                            this.CustomProxy.Credentials = this.CustomProxyCredentials;
                            req.Proxy = this.CustomProxy;
                        }
                        break;

                    case COM.EnumNorvovanProxyType.NoProxy:
                        // To tell the HttpWebRequest that no proxy is to be used, set the Proxy property to the value of the GlobalProxySelection.GetEmptyWebProxy method.
                        // GlobalProxySelection.GetEmptyWebProxy() is same as NULL;
                        req.Proxy = null;
                        break;
                }
            }
            catch (Exception excpt)
            {
                result.AddException(excpt);
                // Both paths return the same result; the early return only skips nothing.
                return result;
            }
            // OK
            return result;
        }
    }
}
