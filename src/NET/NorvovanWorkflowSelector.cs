/*
 * A COM-visible selector that asks a web service for one page of workflow records, keeps them in
 * memory, and exposes them by index or as an ADO recordset. Reset sets the query defaults and
 * creates or empties ItemList. GetPage sends the query and rebuilds ItemList from the XML rows it
 * receives. ItemCount, GetItem and GetAdoRecordset only read what the last GetPage stored.
 * ItemList is created only by Reset in this class, so Reset must have run before ItemCount,
 * GetPage or GetAdoRecordset is used.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;

namespace BririTec.NET
{
    /// <summary>
    /// NorvoVan selector for workflow
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]    
    [Guid("3BEB696B-4B54-4A70-BD8D-6B0B1E6D71FF")]
    [ComDefaultInterface(typeof(COM.INorvovanWorkflowSelector))]
    public class NorvovanWorkflowSelector : Core.NorvovanBaseSelector, COM.INorvovanWorkflowSelector
    {
        /// <summary>
        /// Workflows of the last page read, in response order; null until Reset first runs.
        /// </summary>
        protected List<NorvovanWorkflow> ItemList;

        /// <summary>
        /// Internal Constructor
        /// </summary>
        /// <param name="norvovanContext">NorvoVan context object</param>
        /// <param name="norvovanClient">NorvoVan client object</param>
        internal NorvovanWorkflowSelector(NorvovanContext norvovanContext, NorvovanClient norvovanClient) : base(norvovanContext, norvovanClient)
        {

        }

        /// <summary>
        /// Reset the query parameters of the selector (excludes authentication)
        /// </summary>
        /// <param name="fullReset">True per eseguire il reset completo (come se fosse il costruttore)</param>
        public override void Reset(bool fullReset)
        {
            this.SearchExpression = "";
            this.PageExpression = "";
            // This default is the same ordering that GetPage puts back whenever OrderBy is blank.
            this.OrderBy = "[WorkflowName] ASC";
            this.PageSize = 0;

            // The first call creates the list; later calls clear it in place, so the same list
            // object is reused.
            if (this.ItemList == null)
            {
                this.ItemList = new List<NorvovanWorkflow>();
            }
            else
            {
                this.ItemList.Clear();
            }
        }

        /// <summary>
        /// Get number of items in page
        /// </summary>
        public int ItemCount
        {
            get
            {
                // Reflects only the rows parsed by the most recent GetPage.
                return this.ItemList.Count;
            }
        }

        /// <summary>
        /// Get a item from page
        /// </summary>
        /// <param name="pos">Item position, 0=first item</param>
        /// <returns>INorvovanWorkflow interface</returns>
        public COM.INorvovanWorkflow GetItem(int pos)
        {
            try
            {
                // Any position outside 0 to ItemCount-1 is caught and yields null instead of an
                // exception; with three items, pos 3 or -1 returns null.
                return this.ItemList[pos];
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Select a page
        /// </summary>
        /// <param name="pageNumber">Page number</param>
        /// <returns>INorvovanReturnCode</returns>
        public override COM.INorvovanResult GetPage(int pageNumber)
        {
            string _apiNomeFunzione = "BririTec.NorvovanWorkflowSelector.GetPage()";
            NorvovanResult _norvovanResult = new NorvovanResult();

            try
            {
                // Paging state and items are cleared before the request. A failed call therefore
                // leaves zero counts and an empty list, not data from an earlier page.
                this.queryIdSubject = 0;
                this.recordCount = 0;
                this.pageCount = 0;

                this.pageNumber = 0;
                this.ItemList.Clear();

                Core.NorvovanRequest _norvovanRequest = new Core.NorvovanRequest(this);
                string _norvovanSearchExpression = this.SearchExpression;
                // A whitespace-only search expression is sent as an empty string.
                if (String.IsNullOrWhiteSpace(_norvovanSearchExpression)) { _norvovanSearchExpression = ""; }
                _norvovanRequest.SetParameter("SearchExpression", _norvovanSearchExpression);
                _norvovanRequest.SetParameter("PageExpr", this.PageExpression);
                _norvovanRequest.SetParameter("PageSize", this.PageSize);
                _norvovanRequest.SetParameter("PageNumber", pageNumber);
                // A blank OrderBy is written back to the selector itself, so the default stays set
                // after this call.
                if (String.IsNullOrWhiteSpace(this.OrderBy)) { this.OrderBy = "[WorkflowName] ASC"; }
                _norvovanRequest.SetParameter("OrderBy", this.OrderBy);

                Core.NorvovanResponse _norvovanResponse;
                string _norvovanUrl = this.NorvovanBaseUrl + "/norvovan/system/webservices/Workflows_Items.asp";
                // ParseResponse fills _norvovanResponse. If it reports errors, that result is
                // returned as is, leaving the counts at zero and the list empty.
                _norvovanResult = this.norvovanClient.ParseResponse(_norvovanUrl, ref _norvovanRequest, out _norvovanResponse);
                if (_norvovanResult.HasErrors)
                {
                    return _norvovanResult;
                }

                // Records the subject id the client reports once the request has succeeded.
                this.queryIdSubject = this.norvovanClient.GetCurrentIdSubject();

                System.Xml.XmlNodeList _rowNodes = _norvovanResponse.XmlDoc.SelectNodes("//Data/row");
                // Page number, record count and page count come from the response, not from the
                // request. A missing node or non-numeric text throws here and is turned into an
                // internal-error result below.
                this.pageNumber = Int32.Parse(_norvovanResponse.XmlDoc.SelectSingleNode("//PageNumber").InnerText);
                this.recordCount = Int32.Parse(_norvovanResponse.XmlDoc.SelectSingleNode("//RecordCount").InnerText);
                this.pageCount = Int32.Parse(_norvovanResponse.XmlDoc.SelectSingleNode("//PageCount").InnerText);

                for (int i = 0; i < _rowNodes.Count; i++)
                {
                    System.Xml.XmlNode _rowNode = _rowNodes[i];
                    NorvovanWorkflow _norvovanWorkflow = new NorvovanWorkflow(this.norvovanContext, this.norvovanClient);
                    for (int j = 0; j < _rowNode.Attributes.Count; j++)
                    {
                        string _attrName = _rowNode.Attributes[j].Name;
                        string _attrValue = _rowNode.Attributes[j].Value;
                        // Attribute names are matched case-insensitively. Unknown attributes are
                        // ignored, and a missing one leaves that field as the new workflow object
                        // holds it. A non-numeric id value throws.
                        switch (_attrName.ToLowerInvariant())
                        {
                            case "idworkflow":
                                _norvovanWorkflow.idWorkflow = Int32.Parse(_attrValue);
                                break;
                            case "workflowname":
                                _norvovanWorkflow.workflowName = _attrValue;
                                break;
                            case "workflowdescr":
                                _norvovanWorkflow.workflowDescr = _attrValue;
                                break;
                            case "idstatusstart":
                                _norvovanWorkflow.idStatusStart = Int32.Parse(_attrValue);
                                break;
                        }
                    }

                    this.ItemList.Add(_norvovanWorkflow);
                }

            }
            catch (Exception _apiException)
            {
                // Every exception, including parse failures, is reported as an internal error.
                // Workflows added before the failure stay in ItemList.
                _norvovanResult.AddReturnCode(COM.EnumNorvovanReturnCode.Error_InternalException, _apiNomeFunzione);
                _norvovanResult.AddException(_apiException);
            }

            return _norvovanResult;
        }

        /// <summary>
        /// Get data as ADO recordset
        /// </summary>
        /// <param name="adoRecordset">Data return as ADO recordset</param>
        /// <param name="dataFormat">Not used</param>
        /// <returns>INorvovanReturnCode</returns>
        public override COM.INorvovanResult GetAdoRecordset(out ADODB.Recordset adoRecordset, COM.INorvovanDataFormat dataFormat = null)
        {
            string _apiNomeFunzione = "BririTec.NorvovanWorkflowSelector.GetAdoRecordset()";
            NorvovanResult _norvovanResult = new NorvovanResult();

            // The out parameter is assigned before anything can fail. If a later step throws, the
            // caller receives the partly built recordset together with the error result.
            adoRecordset = null;
            try
            {
                // Crea la struttura del recordset
                adoRecordset = new ADODB.RecordsetClass();
                // The columns mirror the four attributes GetPage parses, with text widths of 200
                // and 256 characters.
                adoRecordset.Fields.Append("IdWorkflow", ADODB.DataTypeEnum.adInteger);
                adoRecordset.Fields.Append("WorkflowName", ADODB.DataTypeEnum.adVarWChar, 200);
                adoRecordset.Fields.Append("WorkflowDescr", ADODB.DataTypeEnum.adVarWChar, 256);
                adoRecordset.Fields.Append("IdStatusStart", ADODB.DataTypeEnum.adInteger);
                // Opening without a source or connection creates an in-memory recordset that can
                // take the rows appended below.
                adoRecordset.Open(Type.Missing, Type.Missing, ADODB.CursorTypeEnum.adOpenUnspecified, ADODB.LockTypeEnum.adLockUnspecified, 0);

                // Crea i record
                for (int i = 0; i < this.ItemCount; i++)
                {
                    // Each item becomes one row: AddNew starts it, the fields are set, and Update
                    // commits it.
                    adoRecordset.AddNew();

                    // GetItem cannot return null here, because i stays within 0 to ItemCount-1.
                    COM.INorvovanWorkflow _norvovanItem = this.GetItem(i);
                    adoRecordset.Fields["IdWorkflow"].Value = _norvovanItem.IdWorkflow;
                    adoRecordset.Fields["WorkflowName"].Value = _norvovanItem.WorkflowName;
                    adoRecordset.Fields["WorkflowDescr"].Value = _norvovanItem.WorkflowDescr;
                    adoRecordset.Fields["IdStatusStart"].Value = _norvovanItem.IdStatusStart;

                    adoRecordset.Update();
                }

                // Riposiziona il recordset sul primo record
                if (this.ItemCount > 0)
                {
                    // Skipped for an empty page, because MoveFirst on a recordset with no rows
                    // raises an error.
                    adoRecordset.MoveFirst();
                }
            }
            catch (Exception _apiException)
            {
                _norvovanResult.AddReturnCode(COM.EnumNorvovanReturnCode.Error_InternalException, _apiNomeFunzione);
                _norvovanResult.AddException(_apiException);
            }

            return _norvovanResult;
        }

    }
}
