/*
 * Loads one stored object for editing through a chain of web-service calls. NorvovanObject extends
 * NorvovanObjectView with a title flag and an owner subject. GetObjectAttributes fills its fixed
 * fields, typed attribute values, enum selections and object-list values from the
 * Object_Preview.asp response. GetAllObjectData runs that load first and, only when it reports no
 * errors, calls the inherited document, link and recipient loaders, gathering every outcome in one
 * result. The attribute load must come first because it calls Reset, which replaces the lists
 * those later calls fill.
 */
using System;
using System.Linq;
using System.Xml;
using System.Windows.Forms;

using BririTec.COM;
using BririTec.Core;
using Helpers;

namespace BririTec.NET
{
    /// <summary>
    /// Exposed to COM under its own class id with no generated class interface, so COM clients
    /// reach it through INorvovanObject; it inherits the view's fields and list loaders.
    /// </summary>
    [System.Runtime.InteropServices.Guid("5CE12C70-E345-4C29-8F3A-5DE8C8A175B0")]
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ComDefaultInterface(typeof(BririTec.COM.INorvovanObject))]
    public class NorvovanObject : NorvovanObjectView, BririTec.COM.INorvovanObject
    {
        /// <summary>
        /// Set from the FlagTitle SOAP item in GetObjectAttributes and cleared to false by Reset;
        /// it stays false when the item is absent.
        /// </summary>
        internal bool flagTitle = false;
        /// <summary>
        /// Assigned only from the OwnerSubject SOAP item in GetObjectAttributes, with an empty
        /// string when the item is absent; Reset leaves it unchanged, so it holds the last value
        /// loaded.
        /// </summary>
        internal string ownerSubject;

        // constructors

        internal NorvovanObject(NorvovanContext norvovanContext, NorvovanClient norvovanClient)
            : base(norvovanContext, norvovanClient)
        {
            // The base constructor has already called Reset, which is virtual only through hiding,
            // so this call applies the NorvovanObject defaults. The lists it creates are then replaced
            // again.
            this.Reset();
            // Only the document and link lists are renewed here; attrValueList and recipientList
            // keep the instances Reset created.
            this.documentList = new NorvovanDocumentList(this.norvovanContext, this.norvovanClient);
            this.linkList = new NorvovanLinkList(this.norvovanContext, this.norvovanClient);
        }

        // properties

        public bool FlagTitle { get { return this.flagTitle; } }
        public string OwnerSubject { get { return this.ownerSubject; } }

        // methods

        //Pulisce le properties dell'oggetto
        public void Reset()
        {
            // The base reset recreates all four lists, zeroes the ids and sets flagPrivate to
            // true; the lines below then apply this class's defaults, so flagPrivate ends up
            // false.
            base.Reset();
            this.flagTitle = false;
            this.flagPrivate = false;
            // The base Reset does not touch the feedback and confirm flags, so this is the only
            // place they are set to NotRequired; GetObjectAttributes never reads them from the
            // response.
            this.flagFeedback = COM.EnumNorvovanFlagFeedback.NotRequired;
            this.flagConfirm = COM.EnumNorvovanFlagConfirm.NotRequired;
        }

        //Ottiene i dati dall'oggetto per modificarli
        public INorvovanResult GetAllObjectData(int idObject, bool allVersionDocuments = false)
        {
            // Collects the outcomes of all four calls; errors from the later three are appended
            // but do not stop one another.
            NorvovanResult result = new NorvovanResult();

            INorvovanResult parsedResult = GetObjectAttributes(idObject);
            result.Append(parsedResult);

            // The document, link and recipient loads run only after a successful attribute load,
            // since that load resets the object and replaces the lists they fill.
            if (result.NoErrors)
            {
                // The caller's idObject is passed on: if it was 0, each loader falls back to
                // this.idObject, which the attribute load sets when the response row carries an
                // IdObject attribute.
                parsedResult = this.GetObjectDocuments(idObject, allVersionDocuments);
                result.Append(parsedResult);

                parsedResult = this.GetObjectLinks(idObject);
                result.Append(parsedResult);

                parsedResult = this.GetObjectRecipients(idObject);
                result.Append(parsedResult);
            }

            return result;
        }

        //Carica gli attributi dell'oggetto
        public INorvovanResult GetObjectAttributes(int idObject = 0)
        {
            string mehtodName = "BririTec.NorvovanObject.GetObjectAttributes()";
            NorvovanResult result = new NorvovanResult();

            try
            {
                // 0 means the currently loaded object; the field has to be read before Reset below
                // zeroes it, or the fallback would always be 0 and fail validation.
                if (idObject == 0)
                {
                    idObject = this.idObject;
                }

                Reset();

                // Negative ids, and a 0 with no object loaded, end here with
                // Error_InvalidParameter after Reset has already emptied the object.
                if (idObject <= 0)
                {
                    result.AddReturnCode(EnumNorvovanReturnCode.Error_InvalidParameter, mehtodName, "IdObject", idObject.ToString());
                    return result;
                }

                NorvovanRequest request = new NorvovanRequest(this);
                request.SetParameter("IdObject", idObject.ToString());

                NorvovanResponse response;
                string requestUrl = NorvovanBaseUrl + "/norvovan/system/webservices/Object_Preview.asp";

                // ParseResponse performs the request and returns its own result, which replaces
                // the empty one created above; on errors the object stays reset.
                result = norvovanClient.ParseResponse(requestUrl, ref request, out response);
                if (result.HasErrors)
                {
                    return result;
                }

                // Only the first Data row is used; it carries the object's fixed fields and
                // attribute values as XML attributes.
                XmlNode xmlObject = response.XmlDoc.SelectSingleNode("//Data/row");
                if (xmlObject == null)
                {
                    result.AddReturnCode(EnumNorvovanReturnCode.Error_ObjectNotFound, mehtodName, "IdObject", idObject.ToString());
                    return result;
                }

                // The Config element holds a second XML document as text, listing per-column
                // attribute metadata.
                XmlDocument xmlConfig = new XmlDocument();
                try
                {
                    // A missing Config node makes the InnerText access throw on null, and
                    // malformed text makes LoadXml throw; both are reported as an invalid server
                    // response rather than an internal exception.
                    xmlConfig.LoadXml(response.XmlDoc.SelectSingleNode("//Config").InnerText);
                }
                catch (Exception ex)
                {
                    result.AddReturnCode(EnumNorvovanReturnCode.Error_InvalidServerResponse, mehtodName);
                    result.AddException(ex);
                    return result;
                }

                // parsing dell'elenco degli attributi
                XmlNodeList xmlAttrList = xmlConfig.SelectNodes("//Data/row");
                for (int i = 0; i < xmlAttrList.Count; i++)
                {
                    XmlNode xmlAttr = xmlAttrList[i];

                    string itemAttrName = XmlHelper.TryGetAttributeValue(xmlAttr, "AttrName", "");
                    string itemColumnName = XmlHelper.TryGetAttributeValue(xmlAttr, "ColumnName", "");
                    EnumNorvovanDataType itemDataType = EnumHelper.TryParse<EnumNorvovanDataType>(XmlHelper.TryGetAttributeValue(xmlAttr, "DataType", ""), BririTec.COM.EnumNorvovanDataType.Unknown);
                    // Required and ReadOnly count as true when the attribute is missing, and only
                    // the exact string 1 counts as true, so a value of true gives false.
                    bool itemRequired = (XmlHelper.TryGetAttributeValue(xmlAttr, "Required", "1") == "1");
                    bool itemReadOnly = (XmlHelper.TryGetAttributeValue(xmlAttr, "ReadOnly", "1") == "1");
                    // A missing Hidden flag leaves the attribute shown.
                    bool itemHidden = (XmlHelper.TryGetAttributeValue(xmlAttr, "Hidden", "0") == "1");
                    EnumNorvovanHtmlDataFormat itemHTML = EnumHelper.TryParseAttribute<EnumNorvovanHtmlDataFormat>(XmlHelper.TryGetAttributeValue(xmlAttr, "HTML", ""), BririTec.COM.EnumNorvovanHtmlDataFormat.Unknown);
                    // A missing Size stays null rather than an empty string.
                    String itemHTMLSize = XmlHelper.TryGetAttributeValue(xmlAttr, "Size", (string)null);
                    
                    // Rows without a column name are skipped, since entries are keyed by column
                    // name and the values loop below matches against those keys.
                    if (!String.IsNullOrWhiteSpace(itemColumnName))
                    {
                        this.attrValueList.itemDictionary[itemColumnName] = new NorvovanAttrValue(this.norvovanContext, this.norvovanClient)
                        {
                            attrName = itemAttrName,
                            columnName = itemColumnName,
                            dataType = itemDataType,
                            required = itemRequired,
                            readOnly = itemReadOnly,
                            hidden = itemHidden,
                            htmlDataFormat = itemHTML,
                            htmlDataFormatSize = itemHTMLSize                            
                        };
                    }
                }

                // parsing dei valori degli attributi
                for (int i = 0; i < xmlObject.Attributes.Count; i++)
                {
                    string attrName = xmlObject.Attributes[i].Name;
                    string attrValue = xmlObject.Attributes[i].Value;

                    // Fixed fields end with continue, which moves to the next XML attribute and
                    // skips the generic attribute handling after the switch; a non-numeric id
                    // makes Int32.Parse throw into the outer catch.
                    switch (attrName.ToLowerInvariant())
                    {
                        case "idobject":
                            this.idObject = Int32.Parse(attrValue);
                            continue;

                        case "idclass":
                            this.idClass = Int32.Parse(attrValue);
                            continue;

                        case "classname":
                            this.className = attrValue;
                            continue;

                        case "idstatus":
                            this.idStatus = Int32.Parse(attrValue);
                            continue;

                        case "statusname":
                            this.statusName = attrValue;
                            continue;

                        case "idlanguage":
                            this.idLanguage = attrValue;
                            continue;

                        case "idowner":
                            this.idOwner = Int32.Parse(attrValue);
                            continue;

                        case "datecreation":
                            // An unparseable date leaves the client's Empty_DateTime.
                            ParseHelper.TryParseDateTime(attrValue, out this.dateCreation, this.NorvovanClient.Empty_DateTime);
                            continue;

                        case "datemodify":
                            ParseHelper.TryParseDateTime(attrValue, out this.dateModify, this.NorvovanClient.Empty_DateTime);
                            continue;

                        // These flags are skipped here: flagPrivate comes from the FlagPrivate
                        // SOAP item further down, while feedback and confirm keep their Reset
                        // values.
                        case "flagprivate":
                            continue;

                        case "flagfeedback":
                            continue;

                        case "flagconfirm":
                            continue;

                        case "tokencs":
                            this.tokenCS = Int32.Parse(attrValue);
                            continue;

                        case "remotecs":
                            this.remoteCS = Int32.Parse(attrValue);
                            continue;

                        // Title only leaves the switch, so it is stored as an ordinary attribute
                        // value, which is where the Title property reads it; names not listed also
                        // fall through.
                        case "title":
                            break;
                    }

                    string columnName;
                    EnumNorvovanDataType dataType;

                    // Names that ParseXmlAttrName rejects are dropped. A column already defined by
                    // Config keeps its metadata and only receives the value; any other column gets
                    // a new entry.
                    if (norvovanClient.ParseXmlAttrName(attrName, out columnName, out dataType))
                    {
                        NorvovanAttrValue itemAttrValue = (NorvovanAttrValue)this.AttrValueList.GetItemByColumnName(columnName);
                        if (itemAttrValue != null)
                        {
                            itemAttrValue.SetValue(dataType, columnName, itemAttrValue.attrName, attrValue, Library.Instance.xmlNorvovanDataFormat);
                        }
                        else
                        {
                            this.AttrValueList.SetAttrValue(columnName, attrValue, dataType, Library.Instance.xmlNorvovanDataFormat);
                        }
                    }
                }

                // parsing delle altre caratteristiche dell'oggetto
                response.GetSoapItem("FlagTitle", out flagTitle, false);
                // FlagTitle, FlagPrivate and OwnerSubject come from SOAP items of the response,
                // not the data row; each given default applies when its item is absent.
                response.GetSoapItem("FlagPrivate", out this.flagPrivate, false);
                response.GetSoapItem("OwnerSubject", out this.ownerSubject, "");

                // crea un elenco vuoto per ogni item di tipo EnumListType
                for (int i = 0; i < AttrValueList.ItemCount; i++)
                {
                    NorvovanAttrValue itemAttrValue = (NorvovanAttrValue)AttrValueList.GetItem(i);
                    // Every enum-list attribute gets a fresh empty list, replacing whatever
                    // SetValue stored, so it is never null even with no selected rows, and the
                    // loop below only appends.
                    if (itemAttrValue.DataType == EnumNorvovanDataType.EnumListType)
                    {
                        itemAttrValue.parsedValue = new NorvovanEnumList(norvovanContext, norvovanClient);
                    }
                }

                // parsing degli item [IdAttr, IdAttrValue, AttrValue] presenti in <SelectedEnum> per popolare l'elenco di enum selezionate
                xmlAttrList = response.XmlDoc.SelectNodes("//SelectedEnum/row");
                for (int i = 0; i < xmlAttrList.Count; i++)
                {
                    XmlNode xmlAttr = xmlAttrList[i];

                    int idAttrValue = XmlHelper.TryGetAttributeValue(xmlAttr, "IdAttrValue", 0);
                    int idAttr = XmlHelper.TryGetAttributeValue(xmlAttr, "IdAttr", 0);
                    string attrValue = XmlHelper.TryGetAttributeValue(xmlAttr, "AttrValue", "");
                    string language = XmlHelper.TryGetAttributeValue(xmlAttr, "Language", "");

                    // Selections are matched by a column name built from the id, e.g. IdAttr 42
                    // looks up enum_42; a missing IdAttr gives enum_0, and rows whose column is
                    // absent or not an enum list are skipped.
                    NorvovanAttrValue itemAttrValue = (NorvovanAttrValue)AttrValueList.GetItemByColumnName("enum_" + idAttr.ToString());
                    if (itemAttrValue != null)
                    {
                        if (itemAttrValue.dataType == EnumNorvovanDataType.EnumListType)
                        {
                            NorvovanEnumList enumList = (NorvovanEnumList)itemAttrValue.parsedValue;
                            enumList.itemList.Add(new NorvovanEnum(norvovanContext, norvovanClient)
                            { 
                                idAttr = idAttr,
                                idAttrValue = idAttrValue,
                                attrValue = attrValue,
                                languageTranslation = language
                            });
                        }
                    }
                }

                // parsing degli item [IdAttr, NameAttr, ...dati attributo] presenti in <AttrInfo> per ottenere informazioni sugli attributi di tipo ObjectListType
                xmlAttrList = response.XmlDoc.SelectNodes("//AttrInfo/row");
                for (int i = 0; i < xmlAttrList.Count; i++)
                {
                    NorvovanAttribute attribute = new NorvovanAttribute(norvovanContext, norvovanClient);
                    attribute.parseXml(xmlAttrList[i]);

                    // As with enums, the column name is object_ plus the id, and only
                    // ObjectListType columns get a value.
                    NorvovanAttrValue itemAttrValue = (NorvovanAttrValue)AttrValueList.GetItemByColumnName("object_" + attribute.IdAttr);
                    if (itemAttrValue != null)
                    {
                        if (itemAttrValue.dataType == EnumNorvovanDataType.ObjectListType)
                        {
                            NorvovanObjectSelector objectSelector = new NorvovanObjectSelector(norvovanContext, norvovanClient);

                            // The query uses this.IdObject, the id just read from the response
                            // row, not the method argument.
                            objectSelector.SelectAttributeObjectList(this.IdObject, attribute);
                            // PageSize is set to 0 before page 1 is requested; whether 0 means all
                            // objects depends on NorvovanObjectSelector.
                            objectSelector.PageSize = 0;
                            objectSelector.GetPage(1);

                            // The value becomes the selector's own list, which carries the attribute.
                            objectSelector.objectViewList.attribute = attribute;
                            itemAttrValue.parsedValue = objectSelector.objectViewList;
                        }
                    }
                }                
            }
            catch (Exception ex)
            {
                // Any other failure is reported as an internal exception, and the object keeps
                // whatever was parsed before the throw.
                result.AddReturnCode(EnumNorvovanReturnCode.Error_InternalException, mehtodName);
                result.AddException(ex);
            }

            return result;
        }
    }
}
