/*
 * Fetches one page of workflow actions from a server web service, filtered by object, workflow or
 * status, and exposes them to COM clients by position, by id, by name or as an ADO recordset.
 * Reset sets the paging and sorting defaults and creates or empties the item list, and the lookups
 * and GetPage all rely on that list existing. GetPage clears the previous page and its counters,
 * sends the filters as request parameters, then turns the row attributes of the XML reply into
 * NorvovanAction items and records the page number, record count and page count. GetAdoRecordset
 * copies the page that GetPage last loaded into a new in-memory recordset.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Runtime.InteropServices;
using System.Reflection;
using BririTec.COM;
using BririTec.Core;

namespace BririTec.NET
{
    /// <summary>
    /// COM clients reach this class only through INorvovanActionSelector, since no class interface
    /// is generated for it.
    /// </summary>
    [Guid("A5099042-FFFD-436F-A99F-336654B3DC1B")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(INorvovanActionSelector))]
    [ComVisible(true)]
    public class NorvovanActionSelector : NorvovanBaseSelector, INorvovanActionSelector
    {
        /// <summary>
        /// Holds the current page of actions. Reset creates it and GetPage refills it, so any
        /// lookup made before Reset has run would dereference null.
        /// </summary>
        protected List<NorvovanAction> ItemList;

        internal NorvovanActionSelector(NorvovanContext norvovanContext, NorvovanClient norvovanClient)
            : base(norvovanContext,norvovanClient)
        {
        }

        /// <summary>
        /// These are filters for GetPage, where 0 means unset. When SelectIdObject is above 0 it
        /// wins, and the workflow and status filters are then not sent.
        /// </summary>
        public int SelectIdWorkflow { get; set; }
        public int SelectIdStatusFrom { get; set; }
        public int SelectIdStatusTo { get; set; }
        public int SelectIdObject { get; set; }

        /// <summary>
        /// A full reset also clears the object, workflow and status filters.
        /// </summary>
        public override void Reset(bool fullReset)
        {
            this.SearchExpression = "";
            this.PageExpression = "";
            this.OrderBy = "[ActionName] ASC";
            this.PageSize = 0;

            // Only the first call allocates the list; later calls empty the same instance.
            if (this.ItemList == null)
                this.ItemList = new List<NorvovanAction>();
            else
                this.ItemList.Clear();

            // A partial reset keeps the four id filters, so a caller can clear paging and search
            // while still reusing them.
            if (fullReset)
            {
                this.SelectIdWorkflow = 0;
                this.SelectIdStatusFrom = 0;
                this.SelectIdStatusTo = 0;
                this.SelectIdObject = 0;
            }
        }

        public int ItemCount
        {
            get { return this.ItemList.Count; }
        }

        public INorvovanAction GetItem(int pos)
        {
            try
            {
                // A negative or out-of-range pos is caught and yields null instead of throwing;
                // for example, GetItem(3) on a page of 3 items returns null.
                return this.ItemList[pos];
            }
            catch
            {
                return null;
            }
        }

        public INorvovanAction GetItemById(int idAction)
        {
            // This is a linear scan of the current page only. It returns the first match, or null
            // if the id is not on this page.
            for (int i = 0; i < this.ItemCount; i++)
            {
                if (this.ItemList[i].idAction == idAction)
                    return this.ItemList[i];
            }

            return null;
        }

        public INorvovanAction GetItemByName(string actionName)
        {
            // Null or blank names are treated as empty, so they only match an action whose name is
            // exactly empty.
            if (string.IsNullOrWhiteSpace(actionName))
                actionName = "";

            for (int i = 0; i < this.ItemCount; i++)
            {
                // The comparison ignores case, so "Approve" matches "APPROVE".
                if (string.Compare(this.ItemList[i].actionName, actionName, true) == 0)
                    return this.ItemList[i];
            }

            return null;
        }

        public override INorvovanResult GetPage(int pageNumber)
        {
            string routine = "BririTec.NorvovanClassSelector.GetPage()";

            NorvovanResult norvovanResult = new NorvovanResult();

            try
            {
                // The counters and the list are cleared before the request, so that on any failure
                // the selector reports an empty page rather than the previous one.
                this.queryIdSubject = 0;
                this.recordCount = 0;
                this.pageCount = 0;
                this.pageNumber = 0;
                this.ItemList.Clear();

                NorvovanRequest norvovanRequest = new NorvovanRequest(this);

                string searchExpression = this.SearchExpression;
                if (string.IsNullOrWhiteSpace(searchExpression))
                    searchExpression = "";

                norvovanRequest.SetParameter("PageExpr", this.PageExpression);
                norvovanRequest.SetParameter("PageSize", this.PageSize);
                norvovanRequest.SetParameter("PageNumber", pageNumber);

                // An empty sort falls back to the Reset default, and that default is written back
                // to OrderBy.
                if (string.IsNullOrWhiteSpace(this.OrderBy))
                    this.OrderBy = "[ActionName] ASC";

                norvovanRequest.SetParameter("OrderBy", this.OrderBy);
                
                string url;

                // The object filter selects a different service, and in that branch the workflow
                // and status filters are ignored entirely.
                if (this.SelectIdObject > 0)
                {
                    url = this.NorvovanBaseUrl + "/norvovan/system/webservices/Object_Actions.asp";
                    norvovanRequest.SetParameter("IdObject", this.SelectIdObject);
                }
                else
                {
                    url = this.NorvovanBaseUrl + "/norvovan/system/webservices/Actions_Items.asp";
                    // The status filters are not separate parameters but are folded into the
                    // search expression; for example, SelectIdStatusFrom 4 appends the clause
                    // IdStatusFrom=4.
                    if (this.SelectIdStatusFrom > 0)
                        searchExpression = NorvovanUtility.AppendSearchExpression(searchExpression, "IdStatusFrom=" + this.SelectIdStatusFrom);

                    if (this.SelectIdStatusTo > 0)
                        searchExpression = NorvovanUtility.AppendSearchExpression(searchExpression, "IdStatusTo=" + this.SelectIdStatusTo);

                    // IdWorkflow is sent even when it is 0.
                    norvovanRequest.SetParameter("IdWorkflow", this.SelectIdWorkflow);
                }

                norvovanRequest.SetParameter("SearchExpression", searchExpression);

                NorvovanResponse norvovanResponse;
                // On service errors this result is returned as is, and the list stays empty.
                norvovanResult = this.norvovanClient.ParseResponse(url, ref norvovanRequest, out norvovanResponse);
                if (norvovanResult.HasErrors)
                    return norvovanResult;

                // The subject of the query is recorded only after a successful call.
                this.queryIdSubject = this.norvovanClient.GetCurrentIdSubject();

                XmlNodeList rows = norvovanResponse.XmlDoc.SelectNodes("//Data/row");
                // A missing or non-numeric counter node throws here and is reported through the
                // catch as an internal exception, before any rows are loaded.
                this.pageNumber = int.Parse(norvovanResponse.XmlDoc.SelectSingleNode("//PageNumber").InnerText);
                this.recordCount = int.Parse(norvovanResponse.XmlDoc.SelectSingleNode("//RecordCount").InnerText);
                this.pageCount = int.Parse(norvovanResponse.XmlDoc.SelectSingleNode("//PageCount").InnerText);

                //loop throught xml rows, then for each retrieve xml attributes
                for (int i = 0; i < rows.Count; i++)
                {
                    XmlNode row = rows[i];
                    NorvovanAction item = new NorvovanAction(this.norvovanContext,this.norvovanClient);

                    for (int n = 0; n < row.Attributes.Count; n++)
                    {
                        string attrName = row.Attributes[n].Name;
                        string attrValue = row.Attributes[n].Value;
                        
                        // Attribute names are matched case-insensitively and unknown ones are
                        // skipped. A non-integer id value throws and stops the rest of the page,
                        // while items added before it stay in the list.
                        switch (attrName.ToLowerInvariant())
                        {
                            case "idaction":
                                item.idAction = int.Parse(attrValue);
                                break;

                            case "actionname":
                                item.actionName = attrValue;
                                break;

                            case "actiondescr":
                                item.actionDescr = attrValue;
                                break;

                            case "idworkflow":
                                item.idWorkflow = int.Parse(attrValue);
                                break;

                            case "idstatusfrom":
                                item.idStatusFrom = int.Parse(attrValue);
                                break;

                            case "statusnamefrom":
                                item.statusNameFrom = attrValue;
                                break;

                            case "idstatusto":
                                item.idStatusTo = int.Parse(attrValue);
                                break;

                            // Both statusnameto and statusname fill the destination status name;
                            // if a row has both, the later attribute wins.
                            case "statusnameto":
                            case "statusname":
                                item.statusNameTo = attrValue;
                                break;

                        }

                    }

                    this.ItemList.Add(item);
                }


            }
            catch (Exception ex)
            {
                // Any exception, including XML or parse failures, is turned into an error code
                // tagged with the routine name, and the exception itself is attached.
                norvovanResult.AddReturnCode(EnumNorvovanReturnCode.Error_InternalException, routine);
                norvovanResult.AddException(ex);
            }

            return norvovanResult;
        }

        public override INorvovanResult GetAdoRecordset(out ADODB.Recordset adoRecordset, INorvovanDataFormat dataFormat=null)
        {
            string routine = "BririTec.NorvovanActionSelector.GetAdoRecordset()";

            NorvovanResult norvovanResult = new NorvovanResult();
            adoRecordset = null;

            try
            {
                // The fields are appended before Open, and opening with no source or connection
                // gives a disconnected in-memory recordset.
                adoRecordset = new ADODB.Recordset();
                adoRecordset.Fields.Append("IdAction", ADODB.DataTypeEnum.adInteger, 0, ADODB.FieldAttributeEnum.adFldUnspecified, Missing.Value);
                adoRecordset.Fields.Append("ActionName", ADODB.DataTypeEnum.adVarWChar, 200, ADODB.FieldAttributeEnum.adFldUnspecified, Missing.Value);
                adoRecordset.Fields.Append("ActionDescr", ADODB.DataTypeEnum.adVarWChar, 256, ADODB.FieldAttributeEnum.adFldUnspecified, Missing.Value);
                adoRecordset.Fields.Append("IdWorkflow", ADODB.DataTypeEnum.adInteger, 0, ADODB.FieldAttributeEnum.adFldUnspecified, Missing.Value);
                adoRecordset.Fields.Append("IdStatusFrom", ADODB.DataTypeEnum.adInteger, 0, ADODB.FieldAttributeEnum.adFldUnspecified, Missing.Value);
                adoRecordset.Fields.Append("StatusNameFrom", ADODB.DataTypeEnum.adVarWChar, 256, ADODB.FieldAttributeEnum.adFldUnspecified, Missing.Value);
                adoRecordset.Fields.Append("IdStatusTo", ADODB.DataTypeEnum.adInteger, 0, ADODB.FieldAttributeEnum.adFldUnspecified, Missing.Value);
                adoRecordset.Fields.Append("StatusNameTo", ADODB.DataTypeEnum.adVarWChar, 256, ADODB.FieldAttributeEnum.adFldUnspecified, Missing.Value);
                adoRecordset.Open(Missing.Value, Missing.Value, ADODB.CursorTypeEnum.adOpenUnspecified, ADODB.LockTypeEnum.adLockUnspecified, -1);

                for (int i = 0; i < this.ItemCount; i++)
                {
                    // Each row is added and then committed with Update in turn, with values read
                    // through the public interface properties of each item.
                    adoRecordset.AddNew(Missing.Value, Missing.Value);

                    INorvovanAction item = this.GetItem(i);
                    adoRecordset.Fields["IdAction"].Value = item.IdAction;
                    adoRecordset.Fields["ActionName"].Value = item.ActionName;
                    adoRecordset.Fields["ActionDescr"].Value = item.ActionDescr;
                    adoRecordset.Fields["IdWorkflow"].Value = item.IdWorkflow;
                    adoRecordset.Fields["IdStatusFrom"].Value = item.IdStatusFrom;
                    adoRecordset.Fields["StatusNameFrom"].Value = item.StatusNameFrom;
                    adoRecordset.Fields["IdStatusTo"].Value = item.IdStatusTo;
                    adoRecordset.Fields["StatusNameTo"].Value = item.StatusNameTo;
                    adoRecordset.Update(Missing.Value, Missing.Value);
                }

                // This puts the cursor on the first row so callers start reading at the top; it is
                // skipped for an empty page.
                if (this.ItemCount > 0)
                    adoRecordset.MoveFirst();
            }
            catch (Exception ex)
            {
                // On error the out recordset may already hold the fields or rows that were added
                // before the failure.
                norvovanResult.AddReturnCode(EnumNorvovanReturnCode.Error_InternalException, routine);
                norvovanResult.AddException(ex);
            }

            return norvovanResult;
        }
    }
}
