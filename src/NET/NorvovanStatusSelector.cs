/*
 * Fetches one page of statuses from the server's Statuses_Items web service, turns each XML row
 * into a NorvovanStatus kept in itemList, and exposes the page by position or as an ADO recordset.
 * Reset sets the query properties to their defaults, and GetPage sends them along with the
 * workflow filter and stores the paging counters and rows that come back. GetAdoRecordset copies
 * whatever list the last GetPage left, so it has to follow GetPage. Failures come back as entries
 * in the returned NorvovanResult, not as exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Xml;

namespace BririTec.NET
{
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.Guid("DB3086F4-09A9-4849-B992-F75A4C639BA5")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ComDefaultInterface(typeof(COM.INorvovanStatusSelector))]
    public class NorvovanStatusSelector : Core.NorvovanBaseSelector, COM.INorvovanStatusSelector
    {
        // Data members

        protected List<NorvovanStatus> itemList;

        /// <summary>
        /// Reset(true) creates the list here, before any caller can reach ItemCount or GetItem,
        /// which use it without a null check.
        /// </summary>
        internal NorvovanStatusSelector(NorvovanContext norvovanContext, NorvovanClient norvovanClient) : base(norvovanContext, norvovanClient)
        {
            this.Reset( true );
        }

        //------------------------------------------------------------------------------
        // Exported interface
        //------------------------------------------------------------------------------

        public Int32 SelectIdWorkflow{ get; set; }


        /// <summary>
        /// Every reset restores the search, page expression, order and page size and empties the
        /// list; only a full reset also sets the workflow filter back to 0, so Reset(false) keeps
        /// the filter for the next query.
        /// </summary>
        public override void Reset( bool fullReset )
        {
            // Initialize state of data selector
            this.SearchExpression = "";
            this.PageExpression = "";
            this.OrderBy = "[StatusName] ASC";
            this.PageSize = 0;
            // Clear list
            if (itemList == null)
            {
                itemList = new List<NorvovanStatus>();
            }
            else
            {
                itemList.Clear();
            }

            if (fullReset)
            {
                this.SelectIdWorkflow = 0;
            }
        }


        public int ItemCount
        {
            get
            {
                return itemList.Count;
            }
        }


        /// <summary>
        /// A position outside the list gives null instead of an exception.
        /// </summary>
        public COM.INorvovanStatus GetItem(int pos)
        {
            try
            {
                return itemList[pos];
            }
            catch
            {
                return null;
            }
        }


        public override COM.INorvovanResult GetPage(int pageNumber)
        {
            string source = "BririTec.NorvovanStatusSelector.GetPage()";

            // returns null if a result cannot be composed
            NorvovanResult result = new NorvovanResult();

            try
            {

                // Reset recordsettings
                this.queryIdSubject = 0;

                // The query id, counters and list are cleared before the request, so a failed call
                // leaves an empty page with zero counts rather than the previous page.
                this.recordCount = 0;
                this.pageCount = 0;
                this.pageNumber = 0;
                // emty Array Obj
                this.itemList.Clear();

                // Execute a request to the webservices
                Core.NorvovanRequest norvovanRequest = new Core.NorvovanRequest(this);

                // The search string must always be defined
                string searchString = this.SearchExpression;
                if (string.IsNullOrWhiteSpace(searchString))
                {
                    searchString = "";
                }
                norvovanRequest.SetParameter("SearchExpression", searchString);
                // Add extra parameters
                norvovanRequest.SetParameter("PageExpr", this.PageExpression);
                norvovanRequest.SetParameter("PageSize", this.PageSize);
                norvovanRequest.SetParameter("PageNumber", pageNumber);
                norvovanRequest.SetParameter("IdWorkflow", this.SelectIdWorkflow);
                // define ordering
                if (string.IsNullOrWhiteSpace(this.OrderBy))
                {
                    // An empty order is replaced by the default and written back to the property,
                    // so the default also shows after the call.
                    OrderBy = "[StatusName] ASC";
                }
                norvovanRequest.SetParameter("OrderBy", this.OrderBy);

                // Get data from response
                Core.NorvovanResponse norvovanResponse;
                string url = this.NorvovanBaseUrl + "/norvovan/system/webservices/Statuses_Items.asp";
                // ParseResponse supplies a new result object; when it carries errors the method
                // returns it at once, leaving the list empty and the counters at 0.
                result = norvovanClient.ParseResponse(url, ref norvovanRequest, out norvovanResponse);
                // analize result
                if (result.HasErrors)
                {
                    // Early exit
                    return result;
                }

                // Get query id
                this.queryIdSubject = norvovanClient.GetCurrentIdSubject();

                // Get response date
                XmlNodeList rowsNode = norvovanResponse.XmlDoc.SelectNodes("//Data/row");
                // A missing PageNumber, RecordCount or PageCount node, or a value that is not a
                // number, throws here and ends in the catch below with no rows stored.
                this.pageNumber = Int32.Parse(norvovanResponse.XmlDoc.SelectSingleNode("//PageNumber").InnerText);
                this.recordCount = Int32.Parse(norvovanResponse.XmlDoc.SelectSingleNode("//RecordCount").InnerText);
                this.pageCount = Int32.Parse(norvovanResponse.XmlDoc.SelectSingleNode("//PageCount").InnerText);

                // Store result in array
                for (int i = 0; i < rowsNode.Count; i++)
                {
                    XmlNode node = rowsNode[i];

                    // Creaing Item
                    NorvovanStatus itemElement = new NorvovanStatus(this.norvovanContext, this.norvovanClient);

                    for (Int32 j = 0; j < node.Attributes.Count; j++)
                    {
                        string attrName = node.Attributes[j].Name;
                        string attrValue = node.Attributes[j].Value;

                        // Attribute names are matched without regard to case, and unknown
                        // attributes are ignored; an idstatus or idworkflow that is not a number
                        // throws and stops the loop, and the rows added before it stay in the
                        // list.
                        switch (attrName.ToLowerInvariant())
                        {
                            case "idstatus":
                                itemElement.idStatus = Int32.Parse(attrValue);
                                break;

                            case "statusname":
                                itemElement.statusName = attrValue;
                                break;

                            case "statusdescr":
                                itemElement.statusDescr = attrValue;
                                break;

                            case "idworkflow":
                                itemElement.idWorkflow = Int32.Parse(attrValue);
                                break;

                            default:
                                break;
                        }

                    }

                    // Let's preset with value from selector
                    if (itemElement.idWorkflow <= 0)
                    {
                        // Rows without a positive workflow id take the filter: with
                        // SelectIdWorkflow 7, a row lacking idworkflow gets 7, and with a filter
                        // of -3 it gets -3, which the next check turns into 0.
                        itemElement.idWorkflow = SelectIdWorkflow;
                    }
                    // Set sane values if needed
                    if (itemElement.idWorkflow < 0)
                    {
                        itemElement.idWorkflow = 0;
                    }
                    // Add Item to the list
                    itemList.Add(itemElement);
                }
            }
            catch (Exception excpt)
            {
                // An exception from the request, the parsing or the list adds an
                // internal-exception code and the exception itself to whichever result object is
                // current at that point.
                result.AddReturnCode(COM.EnumNorvovanReturnCode.Error_InternalException, source);
                result.AddException(excpt);
            }
            return result;
        }


        /// <summary>
        /// Builds a recordset with four fields from the items already in the list, one row per item
        /// in list order, without a new server request.
        /// </summary>
        public override COM.INorvovanResult GetAdoRecordset(out ADODB.Recordset adoRecordset, COM.INorvovanDataFormat dataFormat = null)
        {
            // Returns an ADO DataSet object containing full data
            string source = "BririTec.NorvovanSubjectSelector.GetAdoRecordset()";

            // returns null if a result cannot be composed
            NorvovanResult result = new NorvovanResult();
            // The out parameter is set first so the caller always receives a value; if a later
            // step fails, the caller gets the partly filled recordset along with the errors.
            adoRecordset = null;

            try
            {
                adoRecordset = new ADODB.Recordset();
                adoRecordset.Fields.Append("IdStatus", ADODB.DataTypeEnum.adInteger);
                adoRecordset.Fields.Append("IdWorkflow", ADODB.DataTypeEnum.adInteger);
                adoRecordset.Fields.Append("StatusName", ADODB.DataTypeEnum.adVarWChar, 200);
                adoRecordset.Fields.Append("StatusDescr", ADODB.DataTypeEnum.adVarWChar, 256);
                adoRecordset.Open();
                // Populate recordset with selector data
                for (int i = 0; i < this.ItemCount; i++)
                {
                    adoRecordset.AddNew();
                    COM.INorvovanStatus item = GetItem(i);
                    adoRecordset.Fields["IdStatus"].Value = item.IdStatus;
                    adoRecordset.Fields["IdWorkflow"].Value = item.IdWorkflow;
                    adoRecordset.Fields["StatusName"].Value = item.StatusName;
                    adoRecordset.Fields["StatusDescr"].Value = item.StatusDescr;
                    adoRecordset.Update();
                }
                // MoveFirst runs only when rows exist and leaves the cursor on the first row for
                // the caller; an empty recordset has no row to move to.
                if (this.ItemCount > 0)
                {
                    adoRecordset.MoveFirst();
                }
            }
            catch (Exception excpt)
            {
                result.AddReturnCode(COM.EnumNorvovanReturnCode.Error_InternalException, source);
                result.AddException(excpt);
            }
            return result;
        }
    }
}
