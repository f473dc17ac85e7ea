/*
 * Fetches one page of class records from a web service into an in-memory list and can copy that
 * list into an ADO recordset for COM callers. Reset clears the query settings and the list.
 * GetPage sends the search, paging and ordering parameters, then rebuilds the list and the page
 * counters from the XML reply. ItemCount and GetItem read the list, and GetAdoRecordset copies it
 * row by row in the same order. ItemList is created only in Reset, so the other members rely on
 * Reset having run first.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml;

using ADODB;
using BririTec.COM;
using BririTec.Core;

namespace BririTec.NET
{
	[ClassInterface(ClassInterfaceType.None)]
	[ComVisible(true)]
	[Guid("1FCED268-E588-4660-AE9E-CDF3DD2A5E1B")]
	[ComDefaultInterface(typeof(INorvovanClassSelector))]
	public class NorvovanClassSelector : NorvovanBaseSelector, INorvovanClassSelector
	{
		//USE this to indicate -Only select flagEnable=1 item
		public bool SelectEnabledClassOnly { get; set; }

		/// <summary>
		/// Holds the rows of the most recent GetPage call; that call clears it first, so after a
		/// failure it is empty or holds only the rows parsed before the error.
		/// </summary>
		protected List<NorvovanClass> ItemList;

		internal NorvovanClassSelector(NorvovanContext norvovanContext, NorvovanClient norvovanClient)
			: base(norvovanContext, norvovanClient)
		{
		}

		/// <summary>
		/// A partial reset keeps the caller's SelectEnabledClassOnly choice; only a full reset
		/// turns it back on.
		/// </summary>
		public override void Reset(bool fullReset)
		{
			SearchExpression = "";
			PageExpression = "";
			OrderBy = "[ClassName] ASC";
			PageSize = 0;

			if(ItemList == null)
			{
				ItemList = new List<NorvovanClass>();
			}
			else
			{
				ItemList.Clear();
			}

			if(fullReset)
			{
				SelectEnabledClassOnly = true;
			}
		}

		public int ItemCount
		{
			get
			{
				return ItemList.Count;
			}
		}

		/// <summary>
		/// An out-of-range position returns null instead of throwing, because the catch swallows
		/// the indexer's exception.
		/// </summary>
		public INorvovanClass GetItem(int pos)
		{
			try
			{
				return ItemList[pos];
			}
			catch
			{ }

			return null;
		}

		public override INorvovanResult GetPage(int pageNumber)
		{
			String methodName = "BririTec.NorvovanClassSelector.GetPage()";
			NorvovanResult norvovanResult = new NorvovanResult();

			try
			{
				// Paging state is zeroed before the request, so a failed call never leaves
				// counters from an earlier page.
				this.queryIdSubject = 0;
				this.recordCount = 0;
				this.pageCount = 0;
				this.pageNumber = 0;
				ItemList.Clear();

				NorvovanRequest norvovanRequest = new NorvovanRequest(this);

				string searchExpr = SearchExpression;
				if(string.IsNullOrWhiteSpace(searchExpr))
				{
					searchExpr = "";
				}
				// The enabled filter is combined with whatever filter the caller supplied,
				// including an empty one.
				if(SelectEnabledClassOnly)
				{
					searchExpr = NorvovanUtility.AppendSearchExpression(searchExpr, "[FlagEnable]=1");
				}

				norvovanRequest.SetParameter("SearchExpression", searchExpr);
				norvovanRequest.SetParameter("PageExpr", PageExpression);
				norvovanRequest.SetParameter("PageSize", PageSize);
				norvovanRequest.SetParameter("PageNumber", pageNumber);

				// A blank OrderBy is written back to the property as the default, so later reads
				// of OrderBy see the sort that was actually sent.
				if(string.IsNullOrWhiteSpace(OrderBy))
				{
					OrderBy = "[ClassName] ASC";
				}
				norvovanRequest.SetParameter("OrderBy", OrderBy);

				NorvovanResponse norvovanResponse;
				string url = NorvovanBaseUrl + "/norvovan/system/webservices/Classes_Items.asp";
				norvovanResult = norvovanClient.ParseResponse(url, ref norvovanRequest, out norvovanResponse);
				// Service errors are returned unchanged, with the list already empty and the
				// counters at zero.
				if(norvovanResult.HasErrors)
				{
					return norvovanResult;
				}

				queryIdSubject = norvovanClient.GetCurrentIdSubject();

				XmlNodeList nodes = norvovanResponse.XmlDoc.SelectNodes("//Data/row");
				// If PageNumber, RecordCount or PageCount is missing or not an integer, the
				// exception is caught below and no rows are added.
				this.pageNumber = int.Parse(norvovanResponse.XmlDoc.SelectSingleNode("//PageNumber").InnerText);
				recordCount = int.Parse(norvovanResponse.XmlDoc.SelectSingleNode("//RecordCount").InnerText);
				pageCount = int.Parse(norvovanResponse.XmlDoc.SelectSingleNode("//PageCount").InnerText);

				for(int i = 0; i < nodes.Count; i++)
				{
					XmlNode node = nodes[i];
					NorvovanClass norvovanObject = new NorvovanClass(norvovanContext, norvovanClient);

					for(int j = 0; j < node.Attributes.Count; j++)
					{
						var attrName = node.Attributes[j].Name;
						var attrValue = node.Attributes[j].Value;

						// Attribute names match case-insensitively, and unknown attributes are
						// ignored. FlagEnable uses TryParse, so a bad value becomes 0. A bad
						// IdClass, FlagSystem or IdWorkflow throws, which ends the loop and keeps
						// only the rows added before it.
						switch(attrName.ToLowerInvariant())
						{
							case "idclass":
								norvovanObject.idClass = int.Parse(attrValue);
								break;
							case "flagsystem":
								norvovanObject.flagSystem = int.Parse(attrValue);
								break;
							case "flagenable":
								int flagEnable;
								int.TryParse(attrValue, out flagEnable);
								norvovanObject.flagEnable = flagEnable;
								break;
							case "classname":
								norvovanObject.className = attrValue;
								break;
							case "classdescr":
								norvovanObject.classDescr = attrValue;
								break;
							case "idworkflow":
								norvovanObject.idWorkflow = int.Parse(attrValue);
								break;
							case "workflowname":
								norvovanObject.workflowName = attrValue;
								break;
						}
					}

					ItemList.Add(norvovanObject);
				}
			}
			catch(Exception ex)
			{
				// Every exception is reported as an internal error tagged with this method's name.
				norvovanResult.AddReturnCode(EnumNorvovanReturnCode.Error_InternalException, methodName);
				norvovanResult.AddException(ex);
			}

			return norvovanResult;
		}

		public override INorvovanResult GetAdoRecordset(out ADODB.Recordset adoRecordset, INorvovanDataFormat dataFormat = null)
		{
			String methodName = "BririTec.NorvovanClassSelector.GetAdoRecordset()";
			NorvovanResult norvovanResult = new NorvovanResult();
			adoRecordset = null;

			try
			{
				// Builds an in-memory recordset whose columns mirror the NorvovanClass fields,
				// with text widths of 200 and 256.
				adoRecordset = new ADODB.Recordset();
				adoRecordset.Fields.Append("IdClass", ADODB.DataTypeEnum.adInteger, 0, ADODB.FieldAttributeEnum.adFldUnspecified, Missing.Value);
				adoRecordset.Fields.Append("FlagSystem", ADODB.DataTypeEnum.adInteger, 0, ADODB.FieldAttributeEnum.adFldUnspecified, Missing.Value);
				adoRecordset.Fields.Append("FlagEnable", ADODB.DataTypeEnum.adInteger, 0, ADODB.FieldAttributeEnum.adFldUnspecified, Missing.Value);
				adoRecordset.Fields.Append("ClassName", ADODB.DataTypeEnum.adVarWChar, 200, ADODB.FieldAttributeEnum.adFldUnspecified, Missing.Value);
				adoRecordset.Fields.Append("ClassDescr", ADODB.DataTypeEnum.adVarWChar, 256, ADODB.FieldAttributeEnum.adFldUnspecified, Missing.Value);
				adoRecordset.Fields.Append("IdWorkflow", ADODB.DataTypeEnum.adInteger, 0, ADODB.FieldAttributeEnum.adFldUnspecified, Missing.Value);
				adoRecordset.Fields.Append("WorkflowName", ADODB.DataTypeEnum.adVarWChar, 200, ADODB.FieldAttributeEnum.adFldUnspecified, Missing.Value);
				adoRecordset.Open(Missing.Value, Missing.Value, ADODB.CursorTypeEnum.adOpenUnspecified, ADODB.LockTypeEnum.adLockUnspecified, -1);

				for(int i = 0; i < ItemCount; i++)
				{
					adoRecordset.AddNew(Missing.Value, Missing.Value);

					// GetItem cannot return null here because i stays below ItemCount.
					var item = (INorvovanClass)GetItem(i);
					adoRecordset.Fields["IdClass"].Value = item.IdClass;
					adoRecordset.Fields["FlagSystem"].Value = item.FlagSystem;
					adoRecordset.Fields["FlagEnable"].Value = item.FlagEnable;
					adoRecordset.Fields["ClassName"].Value = item.ClassName;
					adoRecordset.Fields["ClassDescr"].Value = item.ClassDescr;
					adoRecordset.Fields["IdWorkflow"].Value = item.IdWorkflow;
					adoRecordset.Fields["WorkflowName"].Value = item.WorkflowName;
					adoRecordset.Update(Missing.Value, Missing.Value);
				}

				// Moves the cursor back to the first row for the caller; this step is skipped when
				// no rows were added, since there is no row to move to.
				if(ItemCount > 0)
				{
					adoRecordset.MoveFirst();
				}
			}
			catch(Exception ex)
			{
				// On failure the out parameter may still hold a partly filled recordset rather
				// than null.
				norvovanResult.AddReturnCode(EnumNorvovanReturnCode.Error_InternalException, methodName);
				norvovanResult.AddException(ex);
			}

			return norvovanResult;
		}
	}
}
