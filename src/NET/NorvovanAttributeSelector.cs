/*
 * Fetches one page of attribute definitions from the Norvovan web service and exposes them by
 * position, id, name or column, or as an ADO recordset. A positive SelectIdClass switches to the
 * class-specific endpoint; otherwise all attributes are listed. GetPage clears the list and the
 * paging counters before each request, then refills them from the response. SelectTitle can
 * prepend a synthetic Title entry to the first page. GetAdoRecordset copies whatever the list
 * currently holds, so it reflects the last GetPage call.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Xml;

using ADODB;
using BririTec.Core;
using BririTec.COM;

namespace BririTec.NET
{

	[Guid("B7E51251-5A3C-4856-8DD3-59245E5F98B7")]
	[ClassInterface(ClassInterfaceType.None)]
	[ComVisible(true)]
	[ComDefaultInterface(typeof(INorvovanAttributeSelector))]
	public class NorvovanAttributeSelector : NorvovanBaseSelector, INorvovanAttributeSelector
	{
		/// <summary>
		/// Holds only the current page, possibly starting with the synthetic Title entry; both
		/// Reset and GetPage clear it.
		/// </summary>
		internal List<NorvovanAttribute> itemList;

		internal NorvovanAttributeSelector(NorvovanContext norvovanContext, NorvovanClient norvovanClient)
			: base(norvovanContext, norvovanClient)
		{
			// The list is still null at this point, so Reset creates it before setting the
			// defaults.
			Reset(true);
		}

		/// <summary>
		/// Values above zero add an IdClass parameter and query the class endpoint; zero or
		/// negative values list all attributes.
		/// </summary>
		public int SelectIdClass
		{
			get;
			set;
		}

		public EnumNorvovanFlagTitle SelectTitle
		{
			get;
			set;
		}

		/// <summary>
		/// A partial reset keeps SelectIdClass and SelectTitle, so the same class can be queried
		/// again with new search and paging criteria.
		/// </summary>
		public override void Reset(bool fullReset)
		{
			SearchExpression = "";
			PageExpression = "";
			OrderBy = "";
			PageSize = 0;

			if (itemList == null)
			{
				itemList = new List<NorvovanAttribute>();
			}
			else
			{
				itemList.Clear();
			}

			if (fullReset)
			{
				SelectIdClass = 0;
				SelectTitle = EnumNorvovanFlagTitle.Auto;
			}
		}
		public int ItemCount
		{
			get { return itemList.Count; }
		}

		/// <summary>
		/// Out-of-range positions return null through the catch.
		/// </summary>
		public INorvovanAttribute GetItem(int pos)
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

		public INorvovanAttribute GetItemById(int idAttr)
		{
			for (int pos = 0; pos < ItemCount; pos++)
			{
				if (itemList[pos].idAttr == idAttr)
				{
					return itemList[pos];
				}
			}

			return null;
		}

		/// <summary>
		/// The comparison ignores case, so "title" also finds the synthetic Title entry.
		/// </summary>
		public INorvovanAttribute GetItemByName(string attrName)
		{
			if (string.IsNullOrWhiteSpace(attrName)) 
				attrName = "";

			for (int pos = 0; pos < ItemCount; pos++)
			{
				if (string.Compare(itemList[pos].attrName, attrName, true) == 0)
				{
					return itemList[pos];
				}
			}

			return null;
		}

		public INorvovanAttribute GetItemByColumnName(string columnName)
		{
			if (string.IsNullOrWhiteSpace(columnName))
				columnName = "";

			for (int pos = 0; pos < ItemCount; pos++)
			{
				if (string.Compare(itemList[pos].columnName, columnName, true) == 0)
				{
					return itemList[pos];
				}
			}

			return null;
		}

		/// <summary>
		/// The counters and the list are zeroed first, so after any error they read zero and empty.
		/// The parameter shadows the field, which is why the stored page number is written through
		/// this.
		/// </summary>
		public override INorvovanResult GetPage(int pageNumber)
		{
			const string sourceName = "BririTec.NorvovanAttributeSelector.GetPage()";
			NorvovanResult result = new NorvovanResult();

			try
			{
				queryIdSubject = 0;
				recordCount = 0;
				pageCount = 0;
				this.pageNumber = 0;

				itemList.Clear();

				NorvovanRequest request = new NorvovanRequest(this);

				string searchExpression = SearchExpression;
				if (string.IsNullOrWhiteSpace(searchExpression))
				{
					searchExpression = "";
				}
				request.SetParameter("SearchExpression", searchExpression);
				request.SetParameter("PageExpr", PageExpression);
				request.SetParameter("PageSize", PageSize);
				request.SetParameter("PageNumber", pageNumber);
				// A blank OrderBy gets the default written back into the property, so it persists
				// after the call.
				if (string.IsNullOrWhiteSpace(OrderBy)) {
					OrderBy = "[AttrName] ASC";
				} 
				request.SetParameter("OrderBy", OrderBy);

				NorvovanResponse response;
				string url;
				if (SelectIdClass > 0) 
				{
					request.SetParameter("IdClass", SelectIdClass);
					url = NorvovanBaseUrl + "/norvovan/system/webservices/ClassAttributes_Items.asp";
				}
				else 
				{
					url = NorvovanBaseUrl + "/norvovan/system/webservices/Attributes_Items.asp";
				}
				// A failed response returns here, leaving queryIdSubject and all counters at zero.
				result = norvovanClient.ParseResponse(url, ref request, out response);
				if (result.HasErrors)
				{
					return result;
				}

				queryIdSubject = norvovanClient.GetCurrentIdSubject();

				XmlNodeList xmlNodesItem = response.XmlDoc.SelectNodes("//Data/row");

				// The page number stored is the one the server reports, not the one requested; a
				// missing node makes InnerText throw, and the catch turns that into
				// Error_InternalException.
				this.pageNumber = int.Parse(response.XmlDoc.SelectSingleNode("//PageNumber").InnerText);
				recordCount = int.Parse(response.XmlDoc.SelectSingleNode("//RecordCount").InnerText);
				pageCount = int.Parse(response.XmlDoc.SelectSingleNode("//PageCount").InnerText);

				XmlNode xmlNodeItem;
				NorvovanAttribute item;

				bool flagTitleUsed = false;
				// In Auto mode the title is used only when a class is selected and the response's
				// FlagTitle is above zero; for example, "1" adds the entry and "0" does not.
				switch(SelectTitle)
				{
					case EnumNorvovanFlagTitle.Auto:
						if (SelectIdClass > 0) 
						{
							flagTitleUsed = (int.Parse(response.XmlDoc.SelectSingleNode("//FlagTitle").InnerText) > 0);
						}
						else 
						{
							flagTitleUsed = false;
						}
						break;
					case EnumNorvovanFlagTitle.Used:
						flagTitleUsed = true;
						break;
					case EnumNorvovanFlagTitle.NotUsed:
						flagTitleUsed = false;
						break;
				}

				// Limiting this to page 1 keeps the Title entry from repeating across pages, so a
				// first page with 20 rows holds 21 items.
				if(flagTitleUsed && this.pageNumber == 1)
				{
					item = new NorvovanAttribute(norvovanContext, norvovanClient);
					item.idAttr = 0;
					item.attrName = "Title";
					item.columnName = "title";
					item.attrDescr = "";
					item.dataType = EnumNorvovanDataType.LongTextType;
					item.flagSystem = EnumNorvovanFlagSystem.System;

					itemList.Add(item);
				}

				for (int pos = 0; pos < xmlNodesItem.Count; pos++)
				{
					xmlNodeItem = xmlNodesItem[pos];
					item = new NorvovanAttribute(norvovanContext, norvovanClient);
					item.parseXml(xmlNodeItem);
					itemList.Add(item);
				}
			}
			catch (System.Exception ex)
			{
				result.AddReturnCode(EnumNorvovanReturnCode.Error_InternalException, sourceName);
				result.AddException(ex);
			}

			return result;
		}

		/// <summary>
		/// Builds an in-memory recordset with a fixed set of columns. If an exception occurs after
		/// creation, the out parameter still holds the partly filled recordset.
		/// </summary>
		public override INorvovanResult GetAdoRecordset(out Recordset adoRecordset, INorvovanDataFormat dataFormat = null)
		{
			const string sourceName = "BririTec.NorvovanAttributeSelector.GetAdoRecordset()";
			NorvovanResult result = new NorvovanResult();
			adoRecordset = null;

			try
			{
				adoRecordset = new Recordset();

				adoRecordset.Fields.Append("IdAttr", DataTypeEnum.adInteger);
				adoRecordset.Fields.Append("DataType", DataTypeEnum.adInteger);
				adoRecordset.Fields.Append("FlagSystem", DataTypeEnum.adInteger);
				adoRecordset.Fields.Append("ColumnName", DataTypeEnum.adVarWChar, 64);
				adoRecordset.Fields.Append("AttrName", DataTypeEnum.adVarWChar, 64);
				adoRecordset.Fields.Append("AttrDescr", DataTypeEnum.adVarWChar, 4000);
				adoRecordset.Fields.Append("ParentIdAttr", DataTypeEnum.adInteger);
				adoRecordset.Fields.Append("LinkageIdAttr", DataTypeEnum.adInteger);

				adoRecordset.Open();

				INorvovanAttribute item;
				for (int pos = 0; pos < ItemCount; pos++)
				{
					adoRecordset.AddNew();
					item = this.GetItem(pos);

					adoRecordset.Fields["IdAttr"].Value = item.IdAttr;
					adoRecordset.Fields["DataType"].Value = (int)item.DataType;
					adoRecordset.Fields["FlagSystem"].Value = item.FlagSystem;
					adoRecordset.Fields["ColumnName"].Value = item.ColumnName;
					adoRecordset.Fields["AttrName"].Value = item.AttrName;
					adoRecordset.Fields["AttrDescr"].Value = item.AttrDescr;
					adoRecordset.Fields["ParentIdAttr"].Value = item.ParentIdAttr;
					adoRecordset.Fields["LinkageIdAttr"].Value = item.LinkageIdAttr;

					adoRecordset.Update();
				}

				// The cursor is positioned on the first row only when rows exist, because an empty
				// recordset has no row to move to.
				if (ItemCount > 0)
				{
					adoRecordset.MoveFirst();
				}
			}
			catch (System.Exception ex)
			{
				result.AddReturnCode(EnumNorvovanReturnCode.Error_InternalException, sourceName);
				result.AddException(ex);
			}

			return result;
		}
	}

}
