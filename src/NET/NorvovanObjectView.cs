/*
 * Holds the fixed fields, typed attribute values and related documents, links and recipients of
 * one stored object, and reads them from server XML. parseXml fills a view from one data row,
 * sending each XML attribute either to a fixed field or, through the client's name parser, into
 * attrValueList. GetAttrValue later answers a view column from that list or from the fixed fields.
 * GetObjectDocuments, GetObjectLinks and GetObjectRecipients each empty their list, resolve the
 * object id, call one web service and rebuild the list from its Data rows, reporting problems in
 * the returned result. Reset replaces every list with a new instance, so references taken before a
 * reset no longer track the object.
 */
using System;
using System.Xml;

using BririTec.COM;
using BririTec.Core;
using Helpers;

namespace BririTec.NET
{
    /// <summary>
    /// A read-only view of one stored item, filled either by parseXml from a row or, in NorvovanObject,
    /// by the web-service calls. COM clients see it only through INorvovanObjectView.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.Guid("5E47C8AE-18CA-45BD-A21E-F4C4D89A1477")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ComDefaultInterface(typeof(BririTec.COM.INorvovanObjectView))]
    public class NorvovanObjectView : BririTec.Core.NorvovanBase, BririTec.COM.INorvovanObjectView
    {
        /// <summary>
        /// 0 means no object is loaded; the loaders treat an argument of 0 as this id and reject
        /// any id that is still 0 or negative.
        /// </summary>
        internal int idObject = 0;
        internal int idClass = 0;
        internal string className = "";
        internal int idStatus = 0;
        internal string statusName = "";
        /// <summary>
        /// Kept as the raw text from the row, not parsed.
        /// </summary>
        internal string idLanguage = "";
        internal int idOwner = 0;
        /// <summary>
        /// Reset sets both dates to the client's Empty_DateTime, which also stands in when a date
        /// cannot be parsed.
        /// </summary>
        internal DateTime dateCreation;
        internal DateTime dateModify;
        /// <summary>
        /// Set only by parseXml from an EventText attribute; Reset empties it.
        /// </summary>
        internal string eventText = "";
        /// <summary>
        /// Starts true here and in Reset, but NorvovanObject.Reset sets it to false, so the default
        /// depends on which class was built.
        /// </summary>
        internal bool flagPrivate = true;
        /// <summary>
        /// Neither flag is assigned by this class's Reset or parseXml, so a plain view keeps the
        /// field default; NorvovanObject.Reset sets both to NotRequired.
        /// </summary>
        internal BririTec.COM.EnumNorvovanFlagFeedback flagFeedback;
        internal BririTec.COM.EnumNorvovanFlagConfirm flagConfirm;
        internal int tokenCS = 0;
        internal int remoteCS = 0;
        /// <summary>
        /// Filled only by parseXml from a Lock attribute; the subclass attribute load does not read
        /// it.
        /// </summary>
        internal int _lock = 0;

        /// <summary>
        /// Keyed by column name; Reset replaces it, and both parseXml and GetAttrValue look entries
        /// up by that key.
        /// </summary>
        internal NorvovanAttrValueList attrValueList;
        internal NorvovanDocument documentFound;
        /// <summary>
        /// The three related lists are filled by the loaders below, each of which clears its list
        /// first.
        /// </summary>
        internal NorvovanDocumentList documentList;
        internal NorvovanLinkList linkList;
        internal NorvovanRecipientList recipientList;

        // constructors

        internal NorvovanObjectView(NorvovanContext norvovanContext, NorvovanClient norvovanClient)
            : base(norvovanContext, norvovanClient)
        { 
            // Calls this class's Reset even when a subclass is being built, because Reset is not
            // virtual; it creates every list the other members use, so none of them is null after
            // construction.
            this.Reset();
        }

        // properties

        public int IdObject { get { return this.idObject; } }
        public int IdClass { get { return this.idClass; } }
        public string ClassName { get { return this.className; } }
        public int IdStatus { get { return this.idStatus; } }
        public string StatusName { get { return this.statusName; } }
        public string IdLanguage { get { return this.idLanguage; } }
        public int IdOwner { get { return this.idOwner; } }
        public DateTime DateCreation { get { return this.dateCreation; } }
        public DateTime DateModify { get { return this.dateModify; } }
        public string Title
        {
            get
            {
                try
                {
                    // Looks up the Title column and formats it with no format or provider; if the
                    // lookup yields nothing or the conversion throws, the catch returns null
                    // instead of failing.
                    return this.attrValueList.GetItemByColumnName("Title").ToString(null, null);
                }
                catch
                {
                    return null;
                }
            }
        }

        public string EventText { get { return this.eventText; } }
        public bool FlagPrivate { get { return this.flagPrivate; } }
        public EnumNorvovanFlagFeedback FlagFeedback { get { return this.flagFeedback; } }
        public EnumNorvovanFlagConfirm FlagConfirm { get { return this.flagConfirm; } }
        public int TokenCS { get { return this.tokenCS; } }
        public int RemoteCS { get { return this.remoteCS; } }
        public int Lock { get { return this._lock; } }

        // Document properties

        public INorvovanAttrValueList AttrValueList { get { return this.attrValueList; } }
        public INorvovanDocument DocumentFound { get { return this.documentFound; } }
        public INorvovanDocumentList DocumentList { get { return this.documentList; } }
        public INorvovanLinkList LinkList { get { return this.linkList; } }
        public INorvovanRecipientList RecipientList { get { return this.recipientList; } }

        // methods

        public INorvovanAttrValue GetAttrValue(INorvovanViewCol col)
        {
            // A fresh value is built from the column's metadata; it is returned only when the
            // object has no stored entry for that column.
            NorvovanAttrValue attrValue = new NorvovanAttrValue(this.norvovanContext, this.norvovanClient);

            try
            {
                attrValue.attrName = col.AttrName;
                attrValue.idAttr = col.IdAttr;
                attrValue.columnName = col.ColumnName;
                attrValue.dataType = col.DataType;
                // The column's Show setting is inverted into hidden.
                attrValue.hidden = !col.Show;
                attrValue.originalValue = null;
                attrValue.parsedValue = null;

                // attributo automatico dell'oggetto: se non è memorizzato in attrValueList, viene letto dall'oggetto stesso
                if (this.attrValueList.itemDictionary.ContainsKey(attrValue.columnName))
                {
                    // A stored entry wins and is returned as the object's own instance, so the
                    // column metadata set above is not applied to it, and changes made through it
                    // affect the object's list.
                    return this.attrValueList.itemDictionary[attrValue.columnName];
                }

                // Fixed fields are matched without regard to case, e.g. a column IdObject with no
                // stored entry becomes an IntegerType value holding this.IdObject. Both
                // originalValue and parsedValue get the same value and the column's DataType is
                // overridden; unknown names keep null values and the column's type.
                switch (attrValue.columnName.ToLowerInvariant())
                {
                    case "idobject":
                        attrValue.originalValue = attrValue.parsedValue = this.IdObject;
                        attrValue.dataType = EnumNorvovanDataType.IntegerType;
                        break;

                    case "idclass":
                        attrValue.originalValue = attrValue.parsedValue = this.IdClass;
                        attrValue.dataType = EnumNorvovanDataType.IntegerType;
                        break;

                    case "classname":
                        attrValue.originalValue = attrValue.parsedValue = this.ClassName;
                        attrValue.dataType = EnumNorvovanDataType.ShortTextType;
                        break;

                    case "idstatus":
                        attrValue.originalValue = attrValue.parsedValue = this.IdStatus;
                        attrValue.dataType = EnumNorvovanDataType.IntegerType;
                        break;

                    case "statusname":
                        attrValue.originalValue = attrValue.parsedValue = this.StatusName;
                        attrValue.dataType = EnumNorvovanDataType.ShortTextType;
                        break;

                    case "idlanguage":
                        attrValue.originalValue = attrValue.parsedValue = this.IdLanguage;
                        attrValue.dataType = EnumNorvovanDataType.ShortTextType;
                        break;

                    case "idowner":
                        attrValue.originalValue = attrValue.parsedValue = this.IdOwner;
                        attrValue.dataType = EnumNorvovanDataType.IntegerType;
                        break;

                    case "datecreation":
                        attrValue.originalValue = attrValue.parsedValue = this.DateCreation;
                        attrValue.dataType = EnumNorvovanDataType.DateTimeType;
                        break;

                    case "datemodify":
                        attrValue.originalValue = attrValue.parsedValue = this.DateModify;
                        attrValue.dataType = EnumNorvovanDataType.DateTimeType;
                        break;

                    case "title":
                        attrValue.originalValue = attrValue.parsedValue = this.Title;
                        attrValue.dataType = EnumNorvovanDataType.LongTextType;
                        break;

                    case "eventtext":
                        attrValue.originalValue = attrValue.parsedValue = this.EventText;
                        attrValue.dataType = EnumNorvovanDataType.LongTextType;
                        break;

                    case "flagprivate":
                        attrValue.originalValue = attrValue.parsedValue = this.FlagPrivate;
                        attrValue.dataType = COM.EnumNorvovanDataType.BooleanType;
                        break;

                    case "flagfeedback":
                         // The enum value itself is stored while the type is reported as
                         // IntegerType; flagconfirm below does the same.
                         attrValue.originalValue = attrValue.parsedValue = this.FlagFeedback;
                         attrValue.dataType = COM.EnumNorvovanDataType.IntegerType;
                       break;

                    case "flagconfirm":
                        attrValue.originalValue = attrValue.parsedValue = this.FlagConfirm;
                        attrValue.dataType = COM.EnumNorvovanDataType.IntegerType;
                        break;

                    case "lock":
                      attrValue.originalValue = attrValue.parsedValue = this.Lock;
                        attrValue.dataType = EnumNorvovanDataType.IntegerType;
                        break;

                    case "tokencs":
                        attrValue.originalValue = attrValue.parsedValue = this.TokenCS;
                        attrValue.dataType = EnumNorvovanDataType.IntegerType;
                        break;

                    case "remotecs":
                        attrValue.originalValue = attrValue.parsedValue = this.RemoteCS;
                        attrValue.dataType = EnumNorvovanDataType.IntegerType;
                        break;
                }
            }
            catch
            {
            }

            // Exceptions, such as one from a null column, are swallowed, and the value built so
            // far is returned.
            return attrValue;
        }

        // documenti dell'oggetto
        public INorvovanResult GetObjectDocuments(int idObject = 0, bool allVersionDocuments = false)
        {
            string mehtodName = "BririTec.NorvovanObject.GetObjectDocuments()";
            NorvovanResult result = new NorvovanResult();

            // The list is emptied before the id is checked, so an invalid id or a server error
            // leaves it empty, and an exception during the loop leaves it partly filled.
            this.documentList.itemList.Clear();

            try
            {
                // 0 stands for the loaded object; negatives, or 0 with nothing loaded, are
                // rejected.
                if (idObject == 0)
                {
                    idObject = this.idObject;
                }

                if (idObject <= 0)
                {
                    result.AddReturnCode(EnumNorvovanReturnCode.Error_InvalidParameter, mehtodName, "IdObject", idObject.ToString());
                    return result;
                }

                NorvovanRequest request = new NorvovanRequest(this);
                request.SetParameter("IdObject", idObject.ToString());

                NorvovanResponse response;
                string requestUrl;

                // True calls Documents_GetVersion.asp and false calls Documents_Items.asp; both
                // responses are read the same way, one NorvovanDocument per Data row.
                if (allVersionDocuments)
                    requestUrl = NorvovanBaseUrl + "/norvovan/system/webservices/Documents_GetVersion.asp";
                else
                    requestUrl = NorvovanBaseUrl + "/norvovan/system/webservices/Documents_Items.asp";

                // ParseResponse returns the result this method then reports; an error result ends
                // the call with the list still empty.
                result = norvovanClient.ParseResponse(requestUrl, ref request, out response);
                if (result.HasErrors)
                {
                    return result;
                }

                XmlNodeList xmlList = response.XmlDoc.SelectNodes("//Data/row");
                for (int i = 0; i < xmlList.Count; i++)
                {
                    XmlNode xmlDocument = xmlList[i];
                    NorvovanDocument document = new NorvovanDocument(this.norvovanContext, this.norvovanClient);
                    // Each document reads its own fields from its row.
                    document.GetXmlData(xmlDocument);
                    this.documentList.itemList.Add(document);
                }
            }
            catch (Exception ex)
            {
                result.AddReturnCode(EnumNorvovanReturnCode.Error_InternalException, mehtodName);
                result.AddException(ex);
            }

            return result;
        }

        // oggetti correlati all'oggetto
        public INorvovanResult GetObjectLinks(int idObject = 0)
        {
            string mehtodName = "BririTec.NorvovanObject.GetObjectLinks()";
            NorvovanResult result = new NorvovanResult();

            // Cleared before validation, as in GetObjectDocuments.
            linkList.itemList.Clear();

            try
            {
                if (idObject == 0)
                {
                    idObject = this.idObject;
                }

                if (idObject <= 0)
                {
                    result.AddReturnCode(EnumNorvovanReturnCode.Error_InvalidParameter, mehtodName, "IdObject", idObject.ToString());
                    return result;
                }

                NorvovanRequest request = new NorvovanRequest(this);
                request.SetParameter("IdObject", idObject.ToString());

                NorvovanResponse response;
                string requestUrl = NorvovanBaseUrl + "/norvovan/system/webservices/LinksTo_Items.asp";

                result = norvovanClient.ParseResponse(requestUrl, ref request, out response);
                if (result.HasErrors)
                {
                    return result;
                }

                XmlNodeList xmlList = response.XmlDoc.SelectNodes("//Data/row");
                for (int i = 0; i < xmlList.Count; i++)
                {
                    XmlNode xmlLink = xmlList[i];
                    NorvovanLink link = new NorvovanLink(this.norvovanContext, this.norvovanClient);

                    // Every link records the resolved id as its source, not the 0 passed in when
                    // the fallback was used.
                    link.idObjectFrom = idObject;
                    // Missing XML attributes take the given defaults: 0, an empty string, or for
                    // DateVersion the client's Empty_DateTime.
                    link.IdLink = XmlHelper.TryGetAttributeValue(xmlLink, "IdLink", 0);
                    link.IdObjectTo = XmlHelper.TryGetAttributeValue(xmlLink, "IdObjectTo", 0);
                    link.Url = XmlHelper.TryGetAttributeValue(xmlLink, "Url", "");
                    link.LinkDescr = XmlHelper.TryGetAttributeValue(xmlLink, "LinkDescr", "");
                    link.title = XmlHelper.TryGetAttributeValue(xmlLink, "Title", "");
                    link.IdDoc = XmlHelper.TryGetAttributeValue(xmlLink, "IdDoc", 0);
                    link.decoratedFileName = XmlHelper.TryGetAttributeValue(xmlLink, "FileName", "");
                    link.decoratedDataFileName = XmlHelper.TryGetAttributeValue(xmlLink, "DataFileName", "");
                    link.fileDescr = XmlHelper.TryGetAttributeValue(xmlLink, "FileDescr", "");
                    link.fileType = XmlHelper.TryGetAttributeValue(xmlLink, "FileType", "");
                    link.idVersion = XmlHelper.TryGetAttributeValue(xmlLink, "IdVersion", 0);
                    link.versionCounter = XmlHelper.TryGetAttributeValue(xmlLink, "VersionCounter", 0);
                    link.version = XmlHelper.TryGetAttributeValue(xmlLink, "Version", 0);
                    link.release = XmlHelper.TryGetAttributeValue(xmlLink, "Release", 0);
                    link.currentVersion = XmlHelper.TryGetAttributeValue(xmlLink, "CurrentVersion", 0);
                    link.md5 = XmlHelper.TryGetAttributeValue(xmlLink, "MD5", "");
                    link.dateVersion = XmlHelper.TryGetAttributeValue(xmlLink, "DateVersion", this.NorvovanClient.Empty_DateTime);
                    link.fileSize = XmlHelper.TryGetAttributeValue(xmlLink, "FileSize", 0);

                    linkList.itemList.Add(link);
                }
            }
            catch (Exception ex)
            {
                result.AddReturnCode(EnumNorvovanReturnCode.Error_InternalException, mehtodName);
                result.AddException(ex);
            }

            return result;
        }

        // oggetti destinatari dell'oggetto
        public INorvovanResult GetObjectRecipients(int idObject = 0)
        {
            string mehtodName = "BririTec.NorvovanObject.GetObjectRecipients()";
            NorvovanResult result = new NorvovanResult();

            // Cleared first, so a failed call leaves no recipients.
            this.recipientList.itemList.Clear();

            try
            {
                if (idObject == 0)
                {
                    idObject = this.idObject;
                }

                if (idObject <= 0)
                {
                    result.AddReturnCode(EnumNorvovanReturnCode.Error_InvalidParameter, mehtodName, "IdObject", idObject.ToString());
                    return result;
                }

                NorvovanRequest request = new NorvovanRequest(this);
                request.SetParameter("IdObject", idObject.ToString());

                NorvovanResponse response;
                // Recipients are read from the permissions service, each Data row giving one
                // subject with its feedback flag.
                string requestUrl = NorvovanBaseUrl + "/norvovan/system/webservices/Object_GetPermissions.asp";

                result = norvovanClient.ParseResponse(requestUrl, ref request, out response);
                if (result.HasErrors)
                {
                    return result;
                }

                XmlNodeList xmlList = response.XmlDoc.SelectNodes("//Data/row");
                for (int i = 0; i < xmlList.Count; i++)
                {
                    XmlNode xmlRecipient = xmlList[i];
                    NorvovanRecipient recipient = new NorvovanRecipient(this.norvovanContext, this.norvovanClient);

                    recipient.IdSubject = XmlHelper.TryGetAttributeValue(xmlRecipient, "IdSubject", 0);
                    recipient.subject = XmlHelper.TryGetAttributeValue(xmlRecipient, "Subject", "");
                    recipient.fullName = XmlHelper.TryGetAttributeValue(xmlRecipient, "FullName", "");
                    recipient.description = XmlHelper.TryGetAttributeValue(xmlRecipient, "Description", "");
                    // A missing FlagFeedback attribute gives NotRequired.
                    recipient.FlagFeedback = XmlHelper.TryGetAttributeEnumValue<EnumNorvovanFlagFeedback>(xmlRecipient, "FlagFeedback", BririTec.COM.EnumNorvovanFlagFeedback.NotRequired);

                    this.recipientList.itemList.Add(recipient);
                }
            }
            catch (Exception ex)
            {
                result.AddReturnCode(EnumNorvovanReturnCode.Error_InternalException, mehtodName);
                result.AddException(ex);
            }

            return result;
        }

        // produce un oggetto vuoto
        internal void Reset()
        {
            // Clears the fixed fields but not flagFeedback, flagConfirm or documentFound;
            // flagPrivate goes back to true.
            this.idObject = 0;
            this.idClass = 0;
            this.className = "";
            this.idStatus = 0;
            this.statusName = "";
            this.idLanguage = "";
            this.idOwner = 0;
            this.dateCreation = this.NorvovanClient.Empty_DateTime;
            this.dateModify = this.NorvovanClient.Empty_DateTime;
            this.eventText = "";
            this.flagPrivate = true;
            this.tokenCS = 0;
            this.remoteCS = 0;
            this._lock = 0;

            // New instances are created rather than the old ones cleared, so lists handed out
            // earlier keep their contents and are no longer the object's lists.
            this.attrValueList = new NorvovanAttrValueList(this.norvovanContext, this.norvovanClient);

            this.documentList = new NorvovanDocumentList(this.norvovanContext, this.norvovanClient);
            this.linkList = new NorvovanLinkList(this.norvovanContext, this.norvovanClient);
            this.recipientList = new NorvovanRecipientList(this.norvovanContext, this.norvovanClient);
        }

        // parsing di un oggetto contenuto in un nodo XML del tag <Data> di una response SopaDecorated
        internal void parseXml(XmlNode node, NorvovanView view)
        {
            // Starts from an empty object, so fields the row lacks keep their reset defaults;
            // there is no try block, so a failed Int32.Parse throws to the caller.
            Reset();

            for (int i = 0; i < node.Attributes.Count; i++)
            {
                string attrName = node.Attributes[i].Name;
                string attrValue = node.Attributes[i].Value;

                // Unlike GetObjectAttributes, this switch reads flagprivate and lock, and has no
                // case for flagfeedback or flagconfirm, which therefore fall through to the
                // generic handling.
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
                        ParseHelper.TryParseDateTime(attrValue, out this.dateCreation, this.NorvovanClient.Empty_DateTime);
                        continue;

                    case "datemodify":
                        ParseHelper.TryParseDateTime(attrValue, out this.dateModify, this.NorvovanClient.Empty_DateTime);
                        continue;

                    case "flagprivate":
                        // Only the exact text 1 gives true; 0, true or an empty value give false.
                        this.flagPrivate = (attrValue == "1") ? true : false;
                        continue;

                    case "lock":
                        this._lock = Int32.Parse(attrValue);
                        continue;

                    case "tokencs":
                        this.tokenCS = Int32.Parse(attrValue);
                        continue;

                    case "remotecs":
                        this.remoteCS = Int32.Parse(attrValue);
                        continue;

                    // Title, eventtext and unlisted names reach the generic handling; eventtext is
                    // both kept in its field and stored as an attribute value when the parser
                    // accepts it.
                    case "title":
                        break;

                    case "eventtext":
                        this.eventText = attrValue;
                        break;
                }

                string columnName;
                EnumNorvovanDataType dataType;

                // This overload also takes the view, and rejected names are dropped. An existing
                // column entry keeps its metadata and only gets the value; otherwise a new entry
                // is added.
                if (norvovanClient.ParseXmlAttrName(attrName, view, out columnName, out dataType))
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
        }
    }
}
