using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Xml;

using BririTec.COM;
using BririTec.Core;
using Helpers;

namespace BririTec.NET
{
	/// <summary>
	/// Column layout of an object search, read from the XmlViewConfig node of the Search_Search
	/// reply:
	///		&lt;XmlViewConfig&gt;&lt;View&gt;
	///			&lt;Col IdAttr="5" ColumnName="int_5" AttrName="Numero" DataType="3" Show="1" Sortable="1" Label="Numero"/&gt;
	///			&lt;Col IdAttr="9" ColumnName="object_9" AttrName="Allegati" DataType="20" Show="1" Label="Allegati"&gt;
	///				&lt;Col IdAttr="3" ColumnName="varchar_3" AttrName="Codice" DataType="5" Show="1" Label="Codice"/&gt;
	///			&lt;/Col&gt;
	///		&lt;/View&gt;&lt;/XmlViewConfig&gt;
	/// DataType is numeric (derived from ColumnName when missing), Show and Sortable are 1 or 0
	/// (default 1), Label defaults to AttrName. A nested Col is a sub column: it goes to the
	/// parent's SubView and, named "parent.child", right after its parent in this view, which is
	/// the flattened order NorvovanObjectSelector relies on.
	/// </summary>
	[ComVisible(true)]
	[Guid("B2253F4B-A150-4920-90BF-0FC54692EA95")]
	[ClassInterface(ClassInterfaceType.None)]
	[ComDefaultInterface(typeof(INorvovanView))]
	public class NorvovanView : NorvovanBase, INorvovanView
	{
		internal int idView;
		internal List<NorvovanViewCol> itemList;

		internal NorvovanView(NorvovanContext norvovanContext, NorvovanClient norvovanClient) : base(norvovanContext, norvovanClient)
		{
			idView = 0;
			itemList = new List<NorvovanViewCol>();
		}

		public int IdView { get { return idView; } }

		public int ItemCount { get { return itemList.Count; } }

		public INorvovanViewCol GetItem(int pos)
		{
			return (pos >= 0 && pos < itemList.Count) ? itemList[pos] : null;
		}

		/// <summary>
		/// Top-level columns come first, then sub columns.
		/// </summary>
		public INorvovanViewCol GetItemById(int idAttr)
		{
			return itemList.Find(col => col.parentColumn == null && col.IdAttr == idAttr) ?? itemList.Find(col => col.IdAttr == idAttr);
		}

		public INorvovanViewCol GetItemByName(string attrName)
		{
			return itemList.Find(col => string.Equals(col.AttrName, attrName, StringComparison.OrdinalIgnoreCase));
		}

		public INorvovanViewCol GetItemByColumnName(string columnName)
		{
			return itemList.Find(col => string.Equals(col.ColumnName, columnName, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// A null node gives an empty view.
		/// </summary>
		internal NorvovanResult parseXml(int idView, XmlNode xmlViewConfig)
		{
			NorvovanResult result = new NorvovanResult();
			this.idView = idView;
			itemList.Clear();
			try
			{
				if (xmlViewConfig != null)
				{
					foreach (XmlNode colNode in xmlViewConfig.SelectNodes("View/Col"))
					{
						parseCol(colNode, null);
					}
				}
			}
			catch (Exception e)
			{
				result.AddReturnCode(EnumNorvovanReturnCode.Error_InvalidServerResponse, "BririTec.NorvovanView.parseXml()");
				result.AddException(e);
			}
			return result;
		}

		private void parseCol(XmlNode colNode, NorvovanViewCol parentColumn)
		{
			NorvovanViewCol col = new NorvovanViewCol();
			col.idAttr = XmlHelper.TryGetAttributeValue(colNode, "IdAttr", 0);
			col.columnName = XmlHelper.TryGetAttributeValue(colNode, "ColumnName", "");
			col.attrName = XmlHelper.TryGetAttributeValue(colNode, "AttrName", col.columnName);
			col.languageLabel = XmlHelper.TryGetAttributeValue(colNode, "Label", col.attrName);
			col.show = XmlHelper.TryGetAttributeValue(colNode, "Show", 1) != 0;
			col.sortable = XmlHelper.TryGetAttributeValue(colNode, "Sortable", 1) != 0;
			col.dataType = XmlHelper.TryGetAttributeEnumValue(colNode, "DataType", EnumNorvovanDataType.Unknown);
			if (col.dataType == EnumNorvovanDataType.Unknown)
			{
				string columnName;
				norvovanClient.ParseXmlAttrName(col.columnName, null, out columnName, out col.dataType);
			}
			if (parentColumn != null)
			{
				col.parentColumn = parentColumn;
				col.subColumnName = col.columnName;
				col.columnName = parentColumn.columnName + "." + col.columnName;
				if (parentColumn.subView == null)
					parentColumn.subView = new NorvovanView(norvovanContext, norvovanClient);
				parentColumn.subView.itemList.Add(col);
			}
			itemList.Add(col);
			foreach (XmlNode subColNode in colNode.SelectNodes("Col"))
			{
				parseCol(subColNode, col);
			}
		}
	}
}
