/*
 * Reads the HTTP response for a request, keeps its body in Text, and parses it one of two ways.
 * ParsePageResponse reads an XML envelope; ParseFilterResponse reads a reply split by '|'
 * characters. Both store the fault code, error fields and filter tokens in instance fields. Each
 * parser first resets those fields and hands response cookies to the context's cookie store. Both
 * return a NorvovanResult that collects return codes, errors and exceptions instead of throwing.
 * GetError, GetItem and GetSoapItem then read the XmlDoc last loaded, through the "SOAP-ENV"
 * prefix registered in the constructor.
 */
using System;
using System.IO;
using System.Xml;
using System.Net;
using System.Runtime.InteropServices;
using System.Collections.Specialized;

using BririTec.COM;
using BririTec.NET;

namespace BririTec.Core
{
	///
	//	SOAP-ENV:Envelope			XmlEnvelopeElement
	//		SOAP-ENV:Body			XmlEnvelopeBody
	//			Response			NorvovanResponseElement
	//				Errcode			XmlResErrorCodeElement
	//				ErrDescrizione	
	//				Data			XmlResDataElement		
	//					nome1
	//					nome2
	//					nome3
	//					nomen
	///
    [
        ClassInterface(ClassInterfaceType.None),
        ComDefaultInterface(typeof(INorvovanResponse)),
        ComVisible(true),
        Guid("81FC4EEB-A434-4004-B7AF-E7042311DD11")
    ]
    public class NorvovanResponse : INorvovanResponse
	{
		/// <summary>
		/// Cleared and reloaded only by ParsePageResponse; ParseFilterResponse leaves it as it was.
		/// </summary>
		internal XmlDocument XmlDoc;
		internal XmlNamespaceManager XmlDocNameSpaceManager;

		/// <summary>
		/// Raw body of the last response read; stays "" when reading fails.
		/// </summary>
		private string text;

		/// <summary>
		/// Set by each parse: -1 when undefined or unreadable, 0 for success, above 0 for a fault
		/// reported by the server.
		/// </summary>
		private int faultcode;
		private string faultstring;
		private int errNumber;
		private string errDescription;
		private string errSource;
		/// <summary>
		/// Tokens from the last filter reply; a token without a colon is stored under "result".
		/// </summary>
		private NameValueCollection icFilterValues;

		internal NorvovanResponse()
		{
			XmlDoc = new XmlDocument();
			XmlDocNameSpaceManager = new XmlNamespaceManager(XmlDoc.NameTable);
			XmlDocNameSpaceManager.AddNamespace("SOAP-ENV", "http://schemas.xmlsoap.org/soap/envelope/");
			text = "";
			faultcode = 0;
			faultstring = "";
			icFilterValues = new NameValueCollection();
		}
	
		#region ProtPubrietà Public

		/// <summary>
		/// 0 = la chiamata è andata a buon fine. 
    	/// >0 = restituisce un codice di errore (diverso da zero, il campo faultstring descrive l'errore e i successivi forniscono i dettagli dell'errore: FaultCode, ErrDescription ed ErrSource).
		/// -1 = il codice di errore non è definito.
		/// </summary>
		public int FaultCode
		{
			get { return faultcode; }
		}

		/// <summary>
		/// Restituisce la stringa di errore breve del FaultCode
		/// </summary>
		public string FaultString
		{
			get { return faultstring; }
		}

		/// <summary>
		/// Restituisce il numero dell'FaultCode
		/// </summary>
		public int ErrNumber
		{
			get { return errNumber; }
		}

		/// <summary>
		/// Restituisce la descrizione dell'ErrNumber
		/// </summary>
		public string ErrDescription
		{
			get { return errDescription; }
		}

        /// <summary>
        /// Restituisce la sorgente dell'ErrNumber
        /// </summary>
        public string ErrSource
        {
            get { return errSource; }
        }
        
        /// <summary>
		/// Restituisce la pagina SOAP completa.
		/// </summary>
		public string Text
		{
			get { return text; }
		}

	
		#endregion

		#region ProtPubrietà Public IcFilter

		/// <summary>
        /// Restituisce il parametro VALUE= della risposta di un IcFilter
        /// </summary>
        public string IcFilterValue
        {
            // The NameValueCollection indexer returns null for a missing key, so both properties
            // give null, not "", when the token is absent.
            get { try { return icFilterValues["VALUE"]; } catch { return ""; } }
        }
        /// <summary>
		/// Restituisce il parametro result= della risposta di un IcFilter
		/// </summary>
		public string IcFilterResult
		{
			get { try { return icFilterValues["result"]; } catch { return ""; } }
		}

		public string GetIcFilterTokenValue(string tokenName, string defValue)
        {
            try
            {
				// A missing token yields null from the indexer, which is replaced by defValue.
				string v = icFilterValues[tokenName];
				if (v == null)
				{
					v = defValue;
				}
                return v;
            } 
            catch 
            {
                return defValue; 
            }
        }

        #endregion

        #region Public Servizi di Parsing

        /// <summary>
        /// Restituisce il ritorno di un IcServer come NorvovanResult.
        /// Imposta faultcode
        /// </summary>
        /// <param name="request">Oggetto di tipo HttpWebRequest</param>
        /// <returns>Oggetto di tipo NorvovanResult</returns>
        internal NorvovanResult ParsePageResponse(NorvovanContext norvovanContext, HttpWebRequest request)
		{
			// Works in two phases. The first sends the request and reads the whole body; any
			// failure there returns at once with a return code and the exception. The second loads
			// the body as XML and turns Fault/faultcode into the result. Zero adds nothing, a
			// negative code adds Error_InvalidServerResponse, and a positive one adds one error
			// per detail/error element.
			NorvovanResult result = new NorvovanResult();

			string methodSignature = "BririTec.NorvovanResponse.ParsePageResponse()";

			string fullUrl = null;
			HttpWebResponse response = null;
			try
			{
				// Fields are reset before anything can fail, so an early failure leaves faultcode
				// at -1 rather than values from a previous call.
				faultcode = -1;
				faultstring = "";
				errNumber = 0;
				errDescription = "";
				errSource = "";
				icFilterValues.Clear();
				text = "";
				XmlDoc.RemoveAll();
				fullUrl = request.RequestUri.ToString();
				// GetResponse sends the request; a non-success HTTP status raises the WebException
				// handled below.
				response = (HttpWebResponse) request.GetResponse();
				norvovanContext.cookie.SetResponseCookie(response);
				using (Stream str = response.GetResponseStream())
				{
					using (StreamReader strdr = new System.IO.StreamReader(str))
					{
						text = strdr.ReadToEnd();
						strdr.Close();
					}
					str.Close();
				}
			}
			catch (WebException ex)
			{
				try
				{
					// When the failure carries no HTTP response, such as a name resolution failure
					// or a timeout, reading StatusCode throws, and the fallback records "?"
					// instead.
					result.AddReturnCode(EnumNorvovanReturnCode.Error_ServerCommunicationRequestError, methodSignature, ((HttpWebResponse)ex.Response).StatusCode.ToString(), ((HttpWebResponse)ex.Response).StatusDescription);
				}
				catch
				{
					result.AddReturnCode(EnumNorvovanReturnCode.Error_ServerCommunicationRequestError, methodSignature, "?", "?");
				}
				if (ex.Response != null)
				{
					ex.Response.Close();
				}
				result.AddException(ex);
				return result;
			}
			catch (Exception ex)
            {
				result.AddReturnCode(EnumNorvovanReturnCode.Error_InvalidServerResponse, methodSignature);
				result.AddException(ex);
				return result;
            }
			finally
			{
				try
				{
					// Runs on both the success and the error paths; an error from Close is
					// swallowed so it cannot replace the result already built.
					if (response != null)
					{
						response.Close();
					}
				}
				catch { }
			}

			try
			{
          		// A successful envelope must still carry Fault/faultcode. Without it the node is
          		// null, reading InnerText throws, and the catch below reports faultcode -1.
          		XmlDoc.LoadXml(text);
				XmlNode node = XmlDoc.SelectSingleNode("//SOAP-ENV:Fault/faultcode", XmlDocNameSpaceManager);
				// A non-numeric faultcode is treated as undefined (-1).
				if (!int.TryParse(node.InnerText, out faultcode))
				{
					faultcode = -1;
				}
				node = XmlDoc.SelectSingleNode("//SOAP-ENV:Fault/faultstring", XmlDocNameSpaceManager);
				faultstring = node.InnerText;

				if (faultcode < 0)
				{
					faultstring = "Valore di ritorno non definito";
					result.AddReturnCode(EnumNorvovanReturnCode.Error_InvalidServerResponse, fullUrl, faultcode.ToString(), faultstring);
				}
				else if (faultcode > 0)
				{
					try
					{
						// Each error element adds one error to the result. An attribute that is
						// missing keeps the value from the previous element, starting from 0 or
						// "". For two elements where the second lacks Description, both errors
						// carry the first description. A Number that is not an integer becomes -1.
						XmlNodeList el = XmlDoc.SelectNodes("//SOAP-ENV:Fault/detail/error", XmlDocNameSpaceManager);
						for (var i = 0; i < el.Count; i++)
						{
							node = el[i];
							XmlAttribute attr;
							attr = node.Attributes["Number"];
							if (attr != null && !int.TryParse(attr.Value, out errNumber))
							{
								errNumber = -1;
							}
							attr = node.Attributes["Description"];
							if (attr != null)
							{
								errDescription = attr.Value;
							}
							attr = node.Attributes["Source"];
							if (attr != null)
							{
								errSource = attr.Value;
							}

							result.AddError(errDescription, errSource, errNumber);
						}
					}
					catch
					{
						// If reading the details throws, only a generic server error with the
						// fault code and fault string is recorded.
						result.AddReturnCode(EnumNorvovanReturnCode.Error_ServerError, fullUrl, faultcode.ToString(), faultstring);
					}
				}
            }
            catch (Exception ex)
            {
				faultcode = -1;
				faultstring = "Valore di ritorno non definito";
				result.AddReturnCode(EnumNorvovanReturnCode.Error_InvalidServerResponse, fullUrl);
				result.AddException(ex);
				// Adds the raw body as an error, so a body that is not XML, such as an HTML error
				// page, is visible to the caller.
				if (!string.IsNullOrWhiteSpace(text))
				{
					result.AddError(text, null, 0);
				}
			}
			return result;
		}

		public NorvovanResult ParseFilterResponse(NorvovanContext norvovanContext, HttpWebRequest request)
		{
			// Trace for the body "ERROR:12;Bad key|VALUE:abc|done": tokens are split on '|',
			// dropping empty ones. The first token sets faultcode 12 and faultstring "Bad key".
			// "VALUE:abc" stores VALUE=abc, and "done" stores result=done. Because faultcode
			// starts at -1, a reply that does not begin with an ERROR token is reported as an
			// invalid response even when it carries values; success therefore needs "ERROR:0".
			NorvovanResult result = new NorvovanResult();
			string methodSignature = "BririTec.NorvovanResponse.ParseFilterResponse()";

			string fullUrl = null;
			HttpWebResponse response = null;
			try
			{
				faultcode = -1;
				faultstring = "";
				errNumber = 0;
				errDescription = "";
				errSource = "";
				icFilterValues.Clear();
				text = "";
				fullUrl = request.RequestUri.ToString();
				response = (HttpWebResponse)request.GetResponse();
				norvovanContext.cookie.SetResponseCookie(response);
				using (Stream str = response.GetResponseStream())
				{
					using (StreamReader strdr = new System.IO.StreamReader(str))
					{
						text = strdr.ReadToEnd();
						strdr.Close();
					}
					str.Close();
				}
			}
			catch (WebException ex)
			{
				try
				{
					result.AddReturnCode(EnumNorvovanReturnCode.Error_ServerCommunicationRequestError, methodSignature, ((HttpWebResponse)ex.Response).StatusCode.ToString(), ((HttpWebResponse)ex.Response).StatusDescription);
				}
				catch
				{
					result.AddReturnCode(EnumNorvovanReturnCode.Error_ServerCommunicationRequestError, methodSignature, "?", "?");
				}
				if (ex.Response != null)
				{
					ex.Response.Close();
				}
				result.AddException(ex);
				return result;
			}
			catch (Exception ex)
			{
				result.AddReturnCode(EnumNorvovanReturnCode.Error_InvalidServerResponse, methodSignature);
				result.AddException(ex);
				return result;
			}
			finally
			{
				try
				{
					if (response != null)
					{
						response.Close();
					}
				}
				catch { }
			}

			try
			{
                string[] tokens = text.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
				faultcode = -1;
				faultstring = "Valore di ritorno non definito";
                for (var i = 0; i < tokens.Length; i++)
                {
                    // Splits only at the first colon, so "TIME:12:30" gives key TIME and value
                    // "12:30".
                    var parts = tokens[i].Split(new char[] { ':' }, 2);
                    if (parts.Length == 2)
                    {
                        // ERROR counts as the status only in the first token; later ERROR tokens
                        // are stored as ordinary values.
                        if (parts[0] == "ERROR" && i == 0)
                        {
                            string[] errparts = parts[1].Split(new char[] { ';' }, 2);
                            // A non-numeric code makes int.Parse throw; the catch below then
                            // reports faultcode -1.
                            faultcode = int.Parse(errparts[0]);
                            if (errparts.Length > 1)
                            {
                                faultstring = errparts[1];
                            }
                        } 
                        else 
                        {
                            icFilterValues.Set(parts[0], parts[1]);
                        }
                    }
                    else if (parts.Length == 1)
                    {
                        // With several tokens that have no colon, the last one wins.
                        icFilterValues.Set("result", parts[0]);
                    }
                }

				// Verifico presenza errori
				if (faultcode < 0)
				{
					faultstring = "Valore di ritorno non definito";
					result.AddReturnCode(EnumNorvovanReturnCode.Error_InvalidServerResponse, fullUrl, faultcode.ToString(), faultstring);
				}
				else if (faultcode > 0)
				{
					result.AddReturnCode(EnumNorvovanReturnCode.Error_ServerError, fullUrl, faultcode.ToString(), faultstring);
				}
            }
            catch (Exception ex)
            {
				faultcode = -1;
				faultstring = "Valore di ritorno non definito";
				result.AddReturnCode(EnumNorvovanReturnCode.Error_InvalidServerResponse, fullUrl);
				result.AddException(ex);
                return result;
			}
			return result;
		}

		#endregion

		#region Public Functions for Error Handling

		/// <summary>
		/// Reads again from XmlDoc, not from the fields, and looks only at the first detail/error
		/// element. It also overwrites the faultcode field. The out parameter hides the faultstring
		/// field, so the catch uses this.faultstring. The out value may then hold text found before
		/// the failure. Returns -1 when faultcode is missing or not numeric.
		/// </summary>
		public int GetError(out string faultstring, out string number, out string description, out string source)
		{
			faultstring = "";
			number = "";
			description = "";
			source = "";
			try
			{
				XmlNode nodeData = XmlDoc.SelectSingleNode("//SOAP-ENV:Fault/faultcode", XmlDocNameSpaceManager);
				faultcode = int.Parse(nodeData.InnerText);
				nodeData = XmlDoc.SelectSingleNode("//SOAP-ENV:Fault/faultstring", XmlDocNameSpaceManager);
				faultstring = nodeData.InnerText;
				nodeData = XmlDoc.SelectSingleNode("//SOAP-ENV:Fault/detail/error", XmlDocNameSpaceManager);
				if (nodeData != null)
				{
					XmlAttribute attr;
					attr = nodeData.Attributes["Number"];
					if (attr != null)
					{
						number = attr.Value;
					}
					attr = nodeData.Attributes["Description"];
					if (attr != null)
					{
						description = attr.Value;
					}
					attr = nodeData.Attributes["Source"];
					if (attr != null)
					{
						source = attr.Value;
					}
				}
            }
            catch
            {
                faultcode = -1;
                this.faultstring = "Valore di ritorno non definito";
            }
            return faultcode;
		}


		public string GetErrorDetail()
		{
			string strout = "";
			string faultstring;
			string errnum;
			string errdesc;
			string errsrc;
			// With fc 5, faultstring "X", number "7", empty description and source "S", the output
			// is "faultcode=5 - X\nErrorNumber: 7\nSource: S". A code of -1 also produces text,
			// while 0 gives "".
			int fc = GetError(out faultstring, out errnum, out errdesc, out errsrc);
			if (fc != 0)
			{
				strout += "faultcode=" + fc.ToString() + " - " + faultstring;
				if (errnum != "")
				{
					strout += "\nErrorNumber: " + errnum;
				}
				if (errdesc != "")
				{
					strout += "\nErrorDescription: " + errdesc;
				}
				// Unlike number and description, the Source line is added even when the source is
				// empty.
				strout += "\nSource: " + errsrc;
			}
			return strout;
		}

		#endregion

		#region Public Functions for Requests or Data (Common)

		/// <summary>
		/// Looks for the node directly under Body/Response.
		/// </summary>
		public XmlNode GetSoapItem(string nodeName, out string value, string defValue)
		{
			return GetItem("//SOAP-ENV:Body/Response", nodeName, out value, defValue);
		}

		public XmlNode GetSoapItem(string nodeName, out int value, int defValue)
		{
			return GetItem("//SOAP-ENV:Body/Response", nodeName, out value, defValue);
		}

		/// <summary>
		/// Any nonzero integer reads as true. A node that exists but is not an integer falls back
		/// to d inside the int overload, so the result is defValue.
		/// </summary>
		public XmlNode GetSoapItem(string nodeName, out bool value, bool defValue)
		{
			int i;
			int d = defValue ? 1 : 0;
			XmlNode node = GetSoapItem(nodeName, out i, d);
			if (node != null)
			{
				value = i == 0 ? false : true;
			}
			else
			{
				value = defValue;
			}
			return node;
		}

		/// <summary>
		/// A missing node gives defValue and null. A node that exists but is not an integer gives
		/// defValue and the node itself.
		/// </summary>
		public XmlNode GetItem(string nodePath, string nodeName, out int value, int defValue)
		{
			XmlNode node;
			string s;
			node = GetItem(nodePath, nodeName, out s);
			if (s == null)
			{
				value = defValue;
			}
			else
			{
				if (!int.TryParse(s, out value))
				{
					value = defValue;
				}
			}
			return node;
		}

		public XmlNode GetItem(string nodePath, string nodeName, out string value, string defValue)
		{
			XmlNode node;
			string s;
			node = GetItem(nodePath, nodeName, out s);
			if (s == null)
			{
				value = defValue;
			}
			else
			{
				value = s;
			}
			return node;
		}

		public XmlNode GetItem(string nodePath, string nodeName, out string value)
		{
			try
			{
				// nodePath and nodeName are joined with "/", so nodeName may itself be a relative
				// path. A missing node makes InnerText throw, and the catch returns null for both
				// the value and the node.
				XmlNode node = XmlDoc.SelectSingleNode(nodePath + "/" + nodeName, XmlDocNameSpaceManager);
				value = node.InnerText;
				return node;
			}
			catch
			{
				value = null;
				return null;
			}
		}

		public XmlNode GetResponseDataNode()
		{
			try
			{
				// Null when the Data element is absent or the XPath fails.
				return XmlDoc.SelectSingleNode("//SOAP-ENV:Body/Response/Data", XmlDocNameSpaceManager);
			}
			catch
			{
				return null;
			}
		}

		#endregion

	}
}
