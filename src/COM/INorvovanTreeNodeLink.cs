/*
 * Declares the dual COM interface that pairs a settable tree id with a settable node id.
 */
using System;
using System.Runtime.InteropServices;
namespace BririTec.COM
{
	[ComVisible(true), Guid("5A8FF356-A136-49A9-8CD1-1F03AB16D2A3"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface INorvovanTreeNodeLink
	{
		int IdTree { get; set; }
		int IdNode { get; set; }
	}
}
