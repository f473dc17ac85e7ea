/*
 * Declares the dual COM interface for a view: its id and its columns. Columns can be found by
 * position, attribute id, attribute name or column name.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;
namespace BririTec.COM
{
    [ComVisible(true)]
	[Description("Vista sulle pubblicazioni NorvoVan")]
	[Guid("3ABE476D-0506-40B7-BCD3-223508227D7A"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface INorvovanView
	{
		int IdView { get; }
		int ItemCount { get; }
		INorvovanViewCol GetItem(int pos);
        INorvovanViewCol GetItemById(int idAttr);
		INorvovanViewCol GetItemByName(string attrName);
        INorvovanViewCol GetItemByColumnName(string columnName);
	}
}
