using System;
using System.Runtime.InteropServices;
namespace BririTec.COM
{
	/// <summary>
	/// Read-only list of the recipients of an object.
	/// </summary>
	[ComVisible(true), Guid("5382C2AB-9875-470C-9A6D-56F3574E8C85"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface INorvovanRecipientList
	{
		int ItemCount { get; }
		INorvovanRecipient GetItem(int pos);
		INorvovanResult GetAdoRecordset(out ADODB.Recordset adoRecordset, INorvovanDataFormat dataFormat = null);
	}
}
