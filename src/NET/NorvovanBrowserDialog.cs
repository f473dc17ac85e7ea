/*
 * Opens a browser window for a page under the Norvovan base URL on its own STA thread, either
 * blocking until the window closes or returning at once. ShowDialog and Show each resolve the
 * target into the shared targetUri field and store the owner, then start a worker running
 * staShowDialog or staShow, which build the BrowserWindow from those fields. Only the blocking
 * path copies the window's script event info into returnInfo, which ReturnInfo exposes. URL errors
 * and exceptions from starting the worker are reported as return codes on an INorvovanResult.
 */
using BririTec.COM;
using BririTec.WPF;
using System;
using System.Linq;
using System.Windows.Threading;

namespace BririTec.NET
{
    /// <summary>
    /// Norvovan browser dialog
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.Guid("1662EC8E-D15F-407C-A034-D1E5030AEFC6")]
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.ComDefaultInterface(typeof(BririTec.COM.INorvovanBrowserDialog))]
    public class NorvovanBrowserDialog : Core.NorvovanBase, COM.INorvovanBrowserDialog
    {
        /// <summary>
        /// Written by Show or ShowDialog just before the worker starts, then read on the worker
        /// thread; null means the window gets no owner.
        /// </summary>
        System.Windows.Window owner;
        Uri targetUri;
        /// <summary>
        /// Set only by staShowDialog after the modal window closes; it stays null until then.
        /// </summary>
        NorvovanHtmlScriptEventInfo returnInfo;

        internal NorvovanBrowserDialog(NorvovanContext norvovanContext, NorvovanClient norvovanClient) : 
            base(norvovanContext, norvovanClient)
        {
        }

        /// <summary>
        /// Show a Norvovan Browser Dialog (Blocking operation)
        /// </summary>
        /// <param name="relativePageUrl">page url relative to BaseUrl, e.g. "My/Test.ashx"</param>
        /// <param name="escapedQueryString">Query parameters, e.g. "m_act=OLN:updatetype;m_key=12345"</param>
        public COM.INorvovanResult ShowDialog(string relativePageUrl, string escapedQueryString = "", System.Windows.Window ownerWindow = null)
        {
            INorvovanResult result = new NorvovanResult();
            string logStr = "BririTec.NorvovanBrowserDialog.ShowDialog()";

            string errDesc;
            // A null Uri means the parts could not be combined, and errDesc then carries the
            // reason into the result.
            targetUri = Helpers.HttpHelper.UrlCombine(this.NorvovanBaseUrl, relativePageUrl, escapedQueryString, out errDesc);
            if (targetUri == null)
            {
                result.AddReturnCode(EnumNorvovanReturnCode.Error_InvalidUrl, logStr, errDesc);
                return result;
            }

            try
            {
                this.owner = ownerWindow;
                System.Threading.Thread worker = new System.Threading.Thread(new System.Threading.ThreadStart(this.staShowDialog));
                // WPF windows need an STA thread, so the apartment state must be set before Start.
                worker.SetApartmentState(System.Threading.ApartmentState.STA);
                worker.Start();
                // Because of the Join, staShowDialog has finished storing returnInfo by the time
                // this method returns, so ReturnInfo can be read right after.
                worker.Join(); //wait for dialog to close
            }
            catch (Exception ex)
            {
                result.AddReturnCode(EnumNorvovanReturnCode.Error_InternalException, logStr);
                result.AddException(ex);
            }

            return result;
        }

        /// <summary>
        /// Show a Norvovan Browser Window
        /// </summary>
        public COM.INorvovanResult Show(string relativePageUrl, string escapedQueryString = "", System.Windows.Window ownerWindow = null)
        {
            INorvovanResult result = new NorvovanResult();
            string logStr = "BririTec.NorvovanBrowserDialog.Show()";

            string errDesc;
            targetUri = Helpers.HttpHelper.UrlCombine(this.NorvovanBaseUrl, relativePageUrl, escapedQueryString, out errDesc);
            if (targetUri == null)
            {
                result.AddReturnCode(EnumNorvovanReturnCode.Error_InvalidUrl, logStr, errDesc);
                return result;
            }

            try
            {
                this.owner = ownerWindow;
                System.Threading.Thread worker = new System.Threading.Thread(new System.Threading.ThreadStart(this.staShow));
                worker.SetApartmentState(System.Threading.ApartmentState.STA);
                // There is no Join here, so the method returns while the window is still open, and
                // the worker thread stays alive inside Dispatcher.Run in staShow.
                worker.Start();
            }
            catch (Exception ex)
            {
                result.AddReturnCode(EnumNorvovanReturnCode.Error_InternalException, logStr);
                result.AddException(ex);
            }

            return result;
        }

        /// <summary>
        /// scriptEvents returned
        /// </summary>
        public INorvovanHtmlScriptEventInfo ReturnInfo { get { return this.returnInfo; } }

        void staShowDialog()
        {
            // Becomes true only if one of the owner assignments throws; the value is applied to
            // the window after the owner block.
            bool topMost = false;

            BririTec.WPF.BrowserWindow window = new BririTec.WPF.BrowserWindow(this.norvovanClient, targetUri, true);
            if (this.owner != null)
            {
                try
                {
                    window.Owner = this.owner;
                    window.Topmost = this.owner.Topmost;
                    window.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                }
                catch
                {
                    topMost = true;
                }
            }

            window.Topmost = topMost;
            // ShowDialog runs its own message loop on this thread, so this path needs no
            // Dispatcher.Run.
            window.ShowDialog();

            // Runs once the modal window has closed; the result of Clone is cast to the concrete
            // type and kept for ReturnInfo.
            this.returnInfo = (NorvovanHtmlScriptEventInfo)window.ReturnInfo.Clone();
        }


        void staShow()
        {
            // Same owner and topmost handling as staShowDialog.
            bool topMost = false;

            BririTec.WPF.BrowserWindow window = new BririTec.WPF.BrowserWindow(this.norvovanClient, targetUri, true);
            if (this.owner != null)
            {
                try
                {
                    window.Owner = this.owner;
                    window.Topmost = this.owner.Topmost;
                    window.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                }
                catch
                {
                    topMost = true;
                }
            }

            window.Topmost = topMost;
            window.Visibility = System.Windows.Visibility.Visible;
            // Show returns immediately, so this thread needs a running dispatcher to handle the
            // window's messages.
            window.Show();

#pragma warning disable 612
            // Blocks this worker thread and processes messages until its dispatcher is shut down.
            System.Windows.Threading.Dispatcher.Run();
#pragma warning restore

        }



    }
}
