/*
 * Declares the dual read-only COM interface for a view column: attribute id, visibility and sort
 * flags, data type, names and label. A parent column and a sub-view let columns nest. It extends
 * ICloneable, so implementers must also supply Clone.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;
namespace BririTec.COM
{
    [ComVisible(true)]
	[Description("Vista sulle pubblicazioni NorvoVan")]
	[Guid("C5CA880B-A90C-4198-AC97-F5AABDA22F76"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface INorvovanViewCol : ICloneable
	{
		INorvovanViewCol ParentColumn { get; }
		int IdAttr { get; }
		bool Show { get; }
		bool Sortable { get; }
		EnumNorvovanDataType DataType { get; }
		string ColumnName { get; }
        string SubColumnName { get; }
        string ParentColumnName { get; }
		string AttrName { get; }
		string LanguageLabel { get; }
		INorvovanView SubView { get; }
	}
}
