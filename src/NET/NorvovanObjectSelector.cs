/*
 * Runs a paged object search over HTTP and turns the XML reply into an in-memory list of object
 * rows with their view, translated labels, enum values and linked child objects. Callers set the
 * search properties, call GetPage, then read rows through ItemCount and GetItem, the columns
 * through GetView, or a recordset through GetAdoRecordset. All of these read objectViewList, which
 * GetPage clears and refills, so they reflect only the last page requested. GetPage also writes
 * the header counts kept by the base class and rewrites partialRecordCount and isDocumentList,
 * which later calls read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using ADODB;

using BririTec.COM;
using Helpers;
using BririTec.Core;

namespace BririTec.NET
{
	/// <summary>
	/// COM-visible selector that runs a paged object search against the service and keeps the last
	/// page in objectViewList. ClassInterfaceType.None means COM clients see only
	/// INorvovanObjectSelector.
	/// </summary>
	[ComDefaultInterface(typeof(INorvovanObjectSelector))]
	[Guid("9AC1C92F-BDFF-47DC-8B2B-67E15B05D390")]
	[ComVisible(true)]
	[ClassInterface(ClassInterfaceType.None)]
	public class NorvovanObjectSelector : NorvovanBaseSelector, INorvovanObjectSelector
	{
		/// <summary>
		/// Holds the view and rows of the last page; it is created once by the constructor's Reset
		/// and afterwards only cleared, so GetView and GetItem always have a list to read.
		/// </summary>
		internal NorvovanObjectViewList objectViewList;
		/// <summary>
		/// Written by SelectAttributeObjectList, for example IdAttr 12 gives "IdAttr_12", and
		/// emptied by Reset.
		/// </summary>
		string contextView;
		/// <summary>
		/// True when the last GetPage sent a non-blank ContentExpression; GetAdoRecordset then
		/// turns on document columns in its default format.
		/// </summary>
		bool isDocumentList;

		/// <summary>
		/// Sent to the service as the NoPartialRecordCount option only when false, and overwritten
		/// from the reply header after each successful GetPage.
		/// </summary>
		protected bool partialRecordCount = true;

		internal NorvovanObjectSelector (NorvovanContext norvovanContext, NorvovanClient norvovanClient): base (norvovanContext, norvovanClient)
		{
			// A full reset builds objectViewList and clears the language and view filters, so the
			// selector is usable before any property is set.
			Reset (true);
        }

		//
		// INorvovanObjectSelector
		//

        public string SelectIdLanguage { get; set; }
        public int SelectIdView { get; set; }

		/// <summary>
		/// Sets up a search for the objects linked under idObject through the given attribute;
		/// GetPage must still be called to fetch them. For idObject 5 and IdAttr 12 the expression
		/// keeps objects whose IdObject appears as IdChild in a linkage row with IdParent 5 and
		/// IdAttr 12.
		/// </summary>
		public void SelectAttributeObjectList (int idObject, INorvovanAttribute attribute)
		{
			PageSize = 0;
			contextView = "IdAttr_" + attribute.IdAttr.ToString ();
			SearchExpression = String.Format ("exists(select top 1 0 from Object_Linkage ol where ol.IdChild = IdObject and ol.IdParent = {0} and ol.IdAttr = {1})", idObject, attribute.IdAttr);
		}

		public string ContentExpression { get; set; }

		/// <summary>
		/// Clears the search, paging and ordering settings and restores the client's default page
		/// size; fullReset also drops the language and view filters, which a partial reset keeps.
		/// </summary>
		public override void Reset (bool fullReset)
		{
			SearchExpression = "";
			PageExpression = "";
			OrderBy = "";
			PageSize = NorvovanClient.Default_NorvovanObjectSelector_PageSize;

			if (objectViewList == null) {
				objectViewList = new NorvovanObjectViewList (norvovanContext, norvovanClient);
			}
			// reset swaps in a new view and item list, so a view taken earlier from GetView stays
			// with the old page.
			objectViewList.reset ();

			contextView = "";

			if (fullReset) {
				SelectIdLanguage = "";
                SelectIdView = 0;
			}
		}

		[ComVisible (true)]
		public bool PartialRecordCount {
			get { return partialRecordCount; }
			set { partialRecordCount = value; }
		}
		public int ItemCount {
			get { return objectViewList.ItemCount; }
        }
		/// <summary>
		/// Delegates to the list, which returns null for a position out of range.
		/// </summary>
		public INorvovanObjectView GetItem (int pos)
		{
			return objectViewList.GetItem (pos);
		}

		private INorvovanResult GetAll ()
		{
			return null;
		}
		/// <summary>
		/// Builds the request from the selector's settings, posts it, then parses in order the
		/// header, the view, label translations, data rows, linkage rows, linked objects and enum
		/// selections, and finally joins them onto each data row. Exceptions are turned into an
		/// Error_InternalException return code on the result instead of being thrown.
		/// </summary>
		public override INorvovanResult GetPage (int pageNumber)
		{
			string where = "BririTec.NorvovanObjectSelector.GetPage()";
			NorvovanResult result = new NorvovanResult ();

			try {
                // State from the previous page is cleared first, so an early return on a service
                // error leaves zero counts and an empty list rather than stale rows.
                queryIdSubject = 0;
                recordCount = 0;
                pageCount = 0;
                base.pageNumber = 0;

                objectViewList.reset();

                NorvovanRequest norvovanRequest = new NorvovanRequest(this);
                NorvovanResponse norvovanResponse;

				String sExpr = SearchExpression;
				if (!String.IsNullOrWhiteSpace (SelectIdLanguage)) {
					// Single quotes are doubled so the value stays inside the SQL string literal;
					// for example x'y becomes IdLanguage='x''y'.
					sExpr = NorvovanUtility.AppendSearchExpression(sExpr, "IdLanguage='" + SelectIdLanguage.Replace("'", "''") + "'");
				}
				// A whitespace-only expression is sent as an empty string.
				if (String.IsNullOrWhiteSpace (sExpr)) {
					sExpr = "";
				}

				norvovanRequest.SetParameter ("SearchExpression", sExpr);

				// The choice is kept in isDocumentList for GetAdoRecordset.
				if (String.IsNullOrWhiteSpace (ContentExpression)) {
					isDocumentList = false;
					norvovanRequest.SetParameter ("ContentExpression", "");
				} else {
					isDocumentList = true;
					norvovanRequest.SetParameter ("ContentExpression", ContentExpression);
				}
				norvovanRequest.SetParameter ("PageExpr", PageExpression);
				norvovanRequest.SetParameter ("PageSize", PageSize);
				norvovanRequest.SetParameter ("PageNumber", pageNumber);
				// Options is left out entirely when partial counts are allowed.
				if (!partialRecordCount)
					norvovanRequest.SetParameter ("Options", (int) EnumNorvovanFindOptions.NoPartialRecordCount );
				if (!String.IsNullOrWhiteSpace (OrderBy)) {
					norvovanRequest.SetParameter ("OrderBy", OrderBy);
				}
                // IdView is sent only for a positive view id; zero or a negative value omits it.
                if (SelectIdView > 0)
                {
                    norvovanRequest.SetParameter("IdView", SelectIdView);
                }
				norvovanRequest.SetParameter ("Caller", "BririTec");

				string url = NorvovanBaseUrl + "/norvovan/system/webservices/Search_Search.asp";

				// On errors the result is returned with the list still empty from the reset above.
				result = norvovanClient.ParseResponse (url, ref norvovanRequest, out norvovanResponse);
				if (result.HasErrors) {
					return result;
				}

				// Parse header
				queryIdSubject = norvovanClient.GetCurrentIdSubject ();
				// SelectSingleNode returns null for a missing element, so a reply lacking any of
				// these header elements throws here and is reported through the outer catch.
				base.pageNumber = int.Parse(norvovanResponse.XmlDoc.SelectSingleNode ("//PageNumber").InnerText);
				recordCount = int.Parse(norvovanResponse.XmlDoc.SelectSingleNode ("//RecordCount").InnerText);
				// Any positive PartialRecordCount sets the flag true, and the next GetPage sends
				// the option based on this value rather than on what the caller last set.
				partialRecordCount = (int.Parse(norvovanResponse.XmlDoc.SelectSingleNode ("//PartialRecordCount").InnerText) > 0);
				pageCount = int.Parse(norvovanResponse.XmlDoc.SelectSingleNode ("//PageCount").InnerText);

                // Parse main view
                int idView = int.Parse(norvovanResponse.XmlDoc.SelectSingleNode("//IdView").InnerText);
                XmlNode viewXml = norvovanResponse.XmlDoc.SelectSingleNode("//XmlViewConfig");
                // The view parsed here supplies the columns that every later loop walks and that
                // each data row is parsed against.
                result = objectViewList.view.parseXml(idView, viewXml);
                if (result.HasErrors)
                {
                    return result;
                }

                // Parse language translation
                XmlNodeList translationList = norvovanResponse.XmlDoc.SelectNodes("//Translation/row");

                // Only Object_View Config_Label rows apply: k1 must equal the parsed view id and
                // k2 selects the column. A column without a sub view takes the text as its label;
                // with a sub view the text is split on '|' and handed to the shown sub columns in
                // order, so "A|B" over sub columns shown, hidden, shown labels the first A and the
                // third B.
                for (int p = 0; p < translationList.Count; p++)
                {
                    viewXml = translationList[p];
                    String TranslatedTable = XmlHelper.TryGetAttributeValue(viewXml, "TranslatedTable", "");
                    String TranslatedField = XmlHelper.TryGetAttributeValue(viewXml, "TranslatedField", "");
                    if ((TranslatedTable == "Object_View") && (TranslatedField == "Config_Label"))
                    {
                        int k1 = XmlHelper.TryGetAttributeValue(viewXml, "k1", 0);
                        int k2 = XmlHelper.TryGetAttributeValue(viewXml, "k2", 0);
                        String t = XmlHelper.TryGetAttributeValue(viewXml, "t", "");
                        if (objectViewList.view.IdView == k1)
                        {
                            NorvovanViewCol col = (NorvovanViewCol)objectViewList.view.GetItemById(k2);
                            if (col.SubView == null)
                            {
                                col.languageLabel = t;
                            }
                            else
                            {
                                String[] list = t.Split('|');
                                int listIndex = 0;
                                for (int subViewIndex = 0; subViewIndex < col.subView.ItemCount; subViewIndex++)
                                {
                                    // Stops when there are fewer labels than shown sub columns,
                                    // leaving the rest without a translated label.
                                    if (listIndex >= list.Length)
                                        break;
                                    NorvovanViewCol colSub = (NorvovanViewCol)col.subView.GetItem(subViewIndex);
                                    if (colSub.Show)
                                    {
                                        colSub.languageLabel = list[listIndex++];
                                    }
                                }
                            }
                        }
                    }
                }
                // Parse Data
                XmlNodeList rowList = norvovanResponse.XmlDoc.SelectNodes("//Data/row");
                // Each data row is parsed against the main view; a row with IdDoc above zero also
                // gets a document read from the same element, any other row gets null.
                for (int p = 0; p < rowList.Count; p++)
                {
                    NorvovanObjectView objectView = new NorvovanObjectView(norvovanContext, norvovanClient);
                    objectView.parseXml(rowList[p], objectViewList.view);
                    objectViewList.itemList.Add(objectView);

                    if (XmlHelper.TryGetAttributeValue(rowList[p], "IdDoc", 0) > 0)
                    {
                        objectView.documentFound = new NorvovanDocument(norvovanContext, norvovanClient);
                        objectView.documentFound.GetXmlData(rowList[p]);
                    }
                    else
                    {
                        objectView.documentFound = null;
                    }
                }

                // Parse linkage
                rowList = norvovanResponse.XmlDoc.SelectNodes("//LinkageInfo/row");
                List<NorvovanLinkageInfo> linkageAttrList;
                Dictionary<int, List<NorvovanLinkageInfo>> linkageAttrDictionary;
                // Groups linkage rows by parent object id and then by attribute id, keeping reply
                // order within each list, so the join below finds a row's children for one column
                // in two lookups.
                Dictionary<int, Dictionary<int, List<NorvovanLinkageInfo>>> linkageDictionary = new Dictionary<int, Dictionary<int,List<NorvovanLinkageInfo>>>();
                for (int p = 0; p < rowList.Count; p++)
                {
                    NorvovanLinkageInfo linkageInfo = new NorvovanLinkageInfo();
                    linkageInfo.parseXml(rowList[p]);

                    if (!linkageDictionary.ContainsKey(linkageInfo.idParent))
                    {
                        linkageAttrDictionary = linkageDictionary[linkageInfo.idParent] = new Dictionary<int, List<NorvovanLinkageInfo>>();
                    }
                    else
                    {
                        linkageAttrDictionary = linkageDictionary[linkageInfo.idParent];
                    }

                    if (!linkageAttrDictionary.ContainsKey(linkageInfo.idAttr))
                    {
                        linkageAttrList = linkageAttrDictionary[linkageInfo.idAttr] = new List<NorvovanLinkageInfo>();
                    }
                    else
                    {
                        linkageAttrList = linkageAttrDictionary[linkageInfo.idAttr];
                    }
                    linkageAttrList.Add(linkageInfo);
                }

                // Parse Linkage object list
                Dictionary<int, NorvovanObjectView> objectViewDictionary = new Dictionary<int, NorvovanObjectView>();
                // Linked child objects are indexed by IdObject; a repeated id makes Add throw,
                // which ends parsing through the outer catch.
                rowList = norvovanResponse.XmlDoc.SelectNodes("//LinkageObjectList/row");
                for (int p = 0; p < rowList.Count; p++)
                {
                    NorvovanObjectView objectView = new NorvovanObjectView(norvovanContext, norvovanClient);
                    objectView.parseXml(rowList[p], objectViewList.view);
                    objectViewDictionary.Add(objectView.idObject, objectView);
                }

                // Parse SelectedEnum
                int idObject;
                XmlNode node;
                NorvovanEnum norvovanEnum;
                NorvovanEnumList norvovanEnumList;
                Dictionary<int, NorvovanEnumList> enumListDictonary;
                // Groups selected enum values by object id and then by attribute id; a row without
                // an IdObject attribute is filed under 0.
                Dictionary<int, Dictionary<int, NorvovanEnumList>> enumListDictonarylookup = new Dictionary<int, Dictionary<int, NorvovanEnumList>>();
                rowList = norvovanResponse.XmlDoc.SelectNodes("//SelectedEnum/row");
                for (int p = 0; p < rowList.Count; p++)
                {
                    node = rowList[p];
                    norvovanEnum = new NorvovanEnum(norvovanContext, norvovanClient);
                    norvovanEnum.parseXml(node);
                    idObject = XmlHelper.TryGetAttributeValue(node, "IdObject", 0);

                    if (!enumListDictonarylookup.ContainsKey(idObject))
                    {
                        enumListDictonary = enumListDictonarylookup[idObject] = new Dictionary<int, NorvovanEnumList>();
                    }
                    else
                    {
                        enumListDictonary = enumListDictonarylookup[idObject];
                    }

                    if (!enumListDictonary.ContainsKey(norvovanEnum.idAttr))
                    {
                        norvovanEnumList = enumListDictonary[norvovanEnum.idAttr] = new NorvovanEnumList(norvovanContext, norvovanClient);
                    }
                    else
                    {
                        norvovanEnumList = enumListDictonary[norvovanEnum.idAttr];
                    }
                    norvovanEnumList.itemList.Add(norvovanEnum);
                }


                // Joins the grouped data onto each data row, column by column of the main view.
                // When a row has no entry for a column the dictionary lookup throws, and the inner
                // catch leaves that column without a list value from this step.
                for (int i = 0; i < objectViewList.ItemCount; i++)
                {
                    NorvovanObjectView objectView = (NorvovanObjectView)objectViewList.GetItem(i);
                    for (int p = 0; p < objectViewList.view.ItemCount; p++)
                    {
                        NorvovanViewCol col = (NorvovanViewCol)objectViewList.view.GetItem(p);
                        switch (col.DataType)
                        {
                            case EnumNorvovanDataType.EnumListType:
                                try
                                {
                                    // The enum items are copied into a fresh list, so each row
                                    // holds its own list object while sharing the enum items
                                    // themselves.
                                    norvovanEnumList = new NorvovanEnumList(norvovanContext, norvovanClient);
                                    NorvovanEnumList norvovanEnumList1 = enumListDictonarylookup[objectView.idObject][col.IdAttr];

                                    for (int p2 = 0; p2 < norvovanEnumList1.ItemCount; p2++)
                                    {
                                        norvovanEnumList.itemList.Add((NorvovanEnum)norvovanEnumList1.GetItem(p2));
                                    }

                                    objectView.attrValueList.SetAttrValue(col.ColumnName, norvovanEnumList);

                                    objectView.attrValueList.itemDictionary[col.ColumnName] = new NorvovanAttrValue(norvovanContext, norvovanClient)
                                    {
                                        attrName = col.AttrName,
                                        idAttr = col.IdAttr,
                                        columnName = col.ColumnName,
                                        dataType = col.DataType,
                                        hidden = !col.Show,
                                        originalValue = norvovanEnumList,
                                        parsedValue = norvovanEnumList
                                    };
                                }
                                catch { }
                                break;
                            case EnumNorvovanDataType.ObjectListType:
                                try
                                {
                                    NorvovanObjectView norvovanObjectView = null;
                                    // Retrieve the list of children
                                    NorvovanObjectViewList norvovanObjectViewList = new NorvovanObjectViewList(norvovanContext, norvovanClient);
                                    // Children come in linkage reply order and are resolved
                                    // through objectViewDictionary by idChild.
                                    linkageAttrList = linkageDictionary[objectView.idObject][col.IdAttr];
                                    for (int p2 = 0; p2 < linkageAttrList.Count; p2++)
                                    {
                                        // The first child is added as is
                                        if (norvovanObjectView == null)
                                        {
                                            norvovanObjectView = objectViewDictionary[linkageAttrList[p2].idChild];
                                        }
                                        // The other children are added as original object since they may be shared by other object views
                                        norvovanObjectViewList.itemList.Add(objectViewDictionary[linkageAttrList[p2].idChild]);
                                    }
                                    objectView.attrValueList.itemDictionary[col.ColumnName] = new NorvovanAttrValue(norvovanContext, norvovanClient)
                                    {
                                        attrName = col.AttrName,
                                        idAttr = col.IdAttr,
                                        columnName = col.ColumnName,
                                        dataType = col.DataType,
                                        hidden = !col.Show,
                                        originalValue = norvovanObjectViewList,
                                        parsedValue = norvovanObjectViewList
                                    };
                                    // Process sub view
                                    if (col.subView != null)
                                    {
                                        // Sub columns are expected to follow their parent column
                                        // directly in the flat main view, so sub column k sits at
                                        // position p + k + 1; for a parent at p = 4 with two sub
                                        // columns those are positions 5 and 6.
                                        for (int k = 0; k < col.subView.ItemCount; k++)
                                        {
                                            NorvovanViewCol subCol = (NorvovanViewCol)objectViewList.view.GetItem(p + k + 1);
                                            NorvovanViewCol originalSubCol = (NorvovanViewCol)col.subView.GetItem(k);
                                            String columnName = originalSubCol.columnName;

                                            // The shared sub column is renamed to its sub column
                                            // name only for the GetAttrValue lookup on the child,
                                            // and the finally puts the old name back even if the
                                            // lookup throws.
                                            originalSubCol.columnName = originalSubCol.subColumnName;

                                            // Values come from the first child only. With no
                                            // children, norvovanObjectView is null and the whole
                                            // sub view is skipped by the catch.
                                            NorvovanAttrValue norvovanAttrValue;
                                            try
                                            {
                                                norvovanAttrValue = (NorvovanAttrValue)norvovanObjectView.GetAttrValue(originalSubCol);
                                            }
                                            finally
                                            {
                                                originalSubCol.columnName = columnName;
                                            }
                                            // The value takes the outer column name so it is
                                            // stored under the parent row's key for that column.
                                            norvovanAttrValue.columnName = columnName;

                                            objectView.attrValueList.itemDictionary[subCol.ColumnName] = norvovanAttrValue;
                                        }
                                        // Skips the sub columns filled here so the outer loop does
                                        // not handle them again; with two sub columns p moves from
                                        // 4 to 6 and the loop increment brings it to 7.
                                        p += col.subView.ItemCount;
                                    }
                                }
                                catch { }
                                break;
                        }
                    }

                }
			}
			catch (Exception ex) {
				result.AddReturnCode (EnumNorvovanReturnCode.Error_InternalException, where);
				result.AddException (ex);
			}
			return result;
		}
		/// <summary>
		/// Returns the view of the last page; before any GetPage it is the empty view created by
		/// reset.
		/// </summary>
		public INorvovanView GetView ()
		{
			return objectViewList.view;
		}
		/// <summary>
		/// With no format given, the document flag is set on the object returned by Clone rather
		/// than on Default_NorvovanDataFormat itself, and only when the last GetPage used a
		/// ContentExpression. A format passed in is used as it is.
		/// </summary>
		public override INorvovanResult GetAdoRecordset (out Recordset adoRecordset, INorvovanDataFormat dataFormat = null)
		{
			if (dataFormat == null) {
				dataFormat = (INorvovanDataFormat)norvovanClient.Default_NorvovanDataFormat.Clone();
				if (isDocumentList) {
					dataFormat.Recordset_Document_ColumnVisibility_ShowColumn = true;
				}
			}
			return objectViewList.GetAdoRecordset (out adoRecordset, dataFormat);
		}
	}
}
