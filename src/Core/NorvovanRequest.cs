/*
 * Builds an XML envelope whose Request element gets one child per named parameter. A separate set
 * of filter parameters travels as HTTP headers instead. Reset creates the document and the
 * namespace mapping the setters need, and both constructors call it. Each setter replaces an
 * existing child of the same name, so a name appears once; plain values go in as CDATA, while
 * SetEnumParameter inserts raw XML. EncodeIcFilterParameters later copies the filter set onto an
 * HttpWebRequest.
 */
using System;
using System.Xml;
using System.Net;
using System.Runtime.InteropServices;
using System.Collections.Specialized;

using BririTec.COM;
using BririTec.NET;

namespace BririTec.Core
{
	/// <summary>
	/// Utilizza System.Xml.XmlDocument. Utilizza XmlNamespaceManager solo per definire gli ns).
	/// 
	/// Il documento è costitutito da:
	///		<Envelope>				XmlEnvelopeElement
	///			<Body>				XmlEnvelopeBody
	///				<Request>		XmlRequestElement
	///					.....
	///				</Request>
	///			</Body>
	///		</Envelope>
	/// </summary>
	///
	[
		Guid("10BA75BF-34B8-48CF-9DD2-4503B6EF162A"),
		ComVisible(true),
		ClassInterface(ClassInterfaceType.None),
		ComDefaultInterface(typeof(INorvovanRequest))
	]
	public class NorvovanRequest: NorvovanBase, INorvovanRequest
	{
		/// <summary>
		/// Rebuilt by Reset; the manager maps the "SOAP" prefix that the XPath in every setter
		/// relies on.
		/// </summary>
		internal XmlDocument XmlDoc;
		internal XmlNamespaceManager XmlDocNameSpaceManager;

		/// <summary>
		/// Name/value pairs sent as headers, not as part of the XML.
		/// </summary>
		internal NameValueCollection icFilterParameters;

		internal NorvovanRequest(NorvovanContext norvovanContext, NorvovanClient norvovanClient) : base(norvovanContext, norvovanClient)
		{
			Reset();
		}

		internal NorvovanRequest(NorvovanBase norvovanBase) : base((NorvovanContext)norvovanBase.NorvovanContext, (NorvovanClient)norvovanBase.NorvovanClient)
		{
			Reset();
		}


        /// <summary>
        /// Any exception gives false instead of propagating. The value is wrapped in CDATA, so
        /// characters such as &lt; and &amp; need no escaping.
        /// </summary>
        public bool SetParameter(string name, string value)
		{
			try
			{
				XmlNode requestElement = XmlDoc.SelectSingleNode("//SOAP:Body/Request", XmlDocNameSpaceManager);
				// The name is evaluated as a relative XPath, so only the first matching child is
				// removed.
				XmlNode el = requestElement.SelectSingleNode(name);
				if (el != null)
				{
					requestElement.RemoveChild(el);
				}
				
				el = requestElement.AppendChild(XmlDoc.CreateElement(name));
				el.AppendChild(XmlDoc.CreateCDataSection(value));
				requestElement.AppendChild(el);
				return true;
			}
			catch
			{
				return false;
			}
		}

        internal bool SetParameter(string name, int value)
        {
            return SetParameter(name, value.ToString());
		}



		/// <summary>
		/// An empty parameter is skipped and counted as success, so callers can pass optional
		/// parameters unconditionally.
		/// </summary>
		internal bool SetParameter(NorvovanParameter parameter)
		{
			if (parameter.IsEmpty())
			{
				return true;
			}
            return SetParameter(parameter.Name, parameter.StringValue());
		}

		internal bool SetParameter(string name, NorvovanAttrValueList attributes)
		{
			return SetParameter(name, attributes.xmlRequestEnvelope());
		}

		public bool SetEnumParameter(string name, string value)
		{
			try
			{
				XmlNode requestElement = XmlDoc.SelectSingleNode("//SOAP:Body/Request", XmlDocNameSpaceManager);
				XmlNode el = requestElement.SelectSingleNode(name);
				if (el != null)
				{
					requestElement.RemoveChild(el);
				}
				
				el = requestElement.AppendChild(XmlDoc.CreateElement(name));
				// InnerXml parses the value as an XML fragment; malformed markup throws, and the
				// catch below turns that into false.
				el.InnerXml = value;
				requestElement.AppendChild(el);
				return true;
			}
			catch
			{
				return false;
			}
        }


        public bool SetIcFilterParameter(string name, string value)
        {
			try
			{
				// Set replaces an earlier value for the same name instead of adding a second one.
				icFilterParameters.Set(name, value);
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Discards all XML parameters and filter parameters; returns false if any step throws.
		/// </summary>
		public bool Reset()
		{
			try
			{
				XmlDoc = new XmlDocument();
				XmlDocNameSpaceManager = new XmlNamespaceManager(XmlDoc.NameTable);
				XmlDocNameSpaceManager.AddNamespace("SOAP", "urn:schemas-xmlsoap-org:soap.v1");
				icFilterParameters = new NameValueCollection();
				// The namespace URI here must equal the one registered above, or the setters'
				// XPath finds no Request element and they return false.
				XmlDoc.LoadXml("<SOAP:Envelope xmlns:SOAP=\"urn:schemas-xmlsoap-org:soap.v1\"><SOAP:Body><Request/></SOAP:Body></SOAP:Envelope>");
				return true;
			}
			catch
			{
				return false;
			}
		}

		#region Internal Access

		/// <summary>
		/// Each pair becomes a header whose value is wrapped in angle brackets: key FOO with value
		/// bar becomes "FOO: &lt;bar&gt;". Headers.Set throws on headers HttpWebRequest reserves,
		/// which gives false, and headers set before the failure remain on the request.
		/// </summary>
		internal bool EncodeIcFilterParameters(ref HttpWebRequest req)
		{
			try
			{
				foreach (string key in icFilterParameters)
				{
					req.Headers.Set(key, "<" + icFilterParameters[key] + ">");
				}
				return true;
			}
			catch
			{
				return false;
			}
		}

		internal void ClearIcFilterParameters()
		{
			icFilterParameters.Clear();
		}

		#endregion

	}
}
