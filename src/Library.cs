/*
 * Provides one process-wide Library object, created lazily under a lock. It holds a LanguageHelper
 * and two NorvovanDataFormat settings: the defaults and an XML variant. Building it also replaces
 * the process-wide server certificate validation callback.
 */
using System.Security.Principal;
using System.Web;
using System.Windows;

using Helpers;

namespace BririTec {
    internal sealed class Library {

        #region Singleton

        private static object syncObject = new object();
        /// <summary>
        /// The field is volatile so that a thread reading it outside the lock, in the
        /// double-checked test, sees a fully built instance.
        /// </summary>
        private static volatile Library instance;

        private Library() {
            this.language = new LanguageHelper("BririTec_", "BririTec", "it");

            this.defaultNorvovanDataFormat = new NET.NorvovanDataFormat();

            // The XML format starts as a clone of the default. It then turns off line-separator
            // conversion and trimming on input, writes LF rather than CrLf, and turns on
            // DocUrl_AntiCache.
            this.xmlNorvovanDataFormat = (NET.NorvovanDataFormat)(this.defaultNorvovanDataFormat.Clone());
            this.xmlNorvovanDataFormat.TextData_Input_LineSeparator_SingleLineFeed = false;
            this.xmlNorvovanDataFormat.TextData_Input_TrimSpace = false;
            this.xmlNorvovanDataFormat.TextData_Output_LineSeparator_CrLf = false;
            this.xmlNorvovanDataFormat.DocUrl_AntiCache = true;

            //
            // Solo un certificato valido apre il canale: un server con certificato non valido dà l'errore
            //
            // Non è possibile creare un canale per la comunicazione perché è identificata come non protetta.
            //
            // Vedere:
            //
            // http://msdn.microsoft.com/en-us/library/system.net.security.remotecertificatevalidationcallback.aspx
            // http://connect.microsoft.com/VisualStudio/feedback/ViewFeedback.aspx?FeedbackID=575150&wa=wsignin1.0
            //
            System.Net.ServicePointManager.ServerCertificateValidationCallback = (sender, cert, chain, error) => error == System.Net.Security.SslPolicyErrors.None;
        }

        public static Library Instance {
            get {
                if (instance == null) {
                    lock (syncObject) {
						// A WPF Application is created first if none exists, so
						// Application.Current is non-null once the instance is built; this runs
						// only while the instance is still null.
						if (System.Windows.Application.Current == null)
						{
							new System.Windows.Application();
						}
                        if (instance == null) {
                            instance = new Library();
                        }
                    }
                }
                return instance;
            }
        }

        #endregion

        #region Members

        internal LanguageHelper language;

        internal NET.NorvovanDataFormat defaultNorvovanDataFormat;
        internal NET.NorvovanDataFormat xmlNorvovanDataFormat;

        #endregion

    }

}
