/*
 * Declares the dual COM interface for a list of object views tied to a view and an attribute.
 * Items are found by position or by object id, and the list can be exported to an ADO Recordset.
 */
using System;
using System.Runtime.InteropServices;
using ADODB;
using Recordset = ADODB.Recordset;
namespace BririTec.COM
{
	[ComVisible(true), Guid("92D50BEE-BBBC-42CA-8E5C-768EF476E711"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface INorvovanObjectViewList
	{
		INorvovanView View { get; }
		INorvovanAttribute Attribute { get; }
		int ItemCount { get; }
		INorvovanObjectView GetItem(int pos);
		INorvovanObjectView GetItemByIdObject(int idObject);
        INorvovanResult GetAdoRecordset(out Recordset adoRecordset, INorvovanDataFormat dataFormat = null);
	}
}
