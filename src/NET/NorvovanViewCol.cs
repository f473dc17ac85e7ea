using System;
using System.Runtime.InteropServices;

using BririTec.COM;

namespace BririTec.NET
{
	/// <summary>
	/// One column of a NorvovanView; only NorvovanView.parseXml and NorvovanObjectSelector fill the
	/// internal fields. A sub column has a ParentColumn, its name inside the child object in
	/// SubColumnName and the flattened "parent.child" name in ColumnName.
	/// </summary>
	[ComVisible(true)]
	[Guid("DDA5281E-14BF-421C-843E-9B7F798E8A1A")]
	[ClassInterface(ClassInterfaceType.None)]
	[ComDefaultInterface(typeof(INorvovanViewCol))]
	public class NorvovanViewCol : INorvovanViewCol
	{
		internal NorvovanViewCol parentColumn;
		internal int idAttr;
		internal bool show;
		internal bool sortable;
		internal EnumNorvovanDataType dataType;
		internal string columnName = "";
		internal string subColumnName = "";
		internal string attrName = "";
		internal string languageLabel = "";
		internal NorvovanView subView;

		internal NorvovanViewCol()
		{
		}

		public INorvovanViewCol ParentColumn { get { return parentColumn; } }
		public int IdAttr { get { return idAttr; } }
		public bool Show { get { return show; } }
		public bool Sortable { get { return sortable; } }
		public EnumNorvovanDataType DataType { get { return dataType; } }
		public string ColumnName { get { return columnName; } }
		public string SubColumnName { get { return subColumnName; } }
		public string ParentColumnName { get { return parentColumn == null ? "" : parentColumn.columnName; } }
		public string AttrName { get { return attrName; } }
		public string LanguageLabel { get { return languageLabel; } }
		public INorvovanView SubView { get { return subView; } }

		public object Clone()
		{
			return MemberwiseClone();
		}
	}
}
