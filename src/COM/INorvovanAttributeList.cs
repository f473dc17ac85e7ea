using System;
using System.Runtime.InteropServices;
namespace BririTec.COM
{
	/// <summary>
	/// Attribute list of an object maker; it exposes no members.
	/// </summary>
	[ComVisible(true), Guid("8EA5D404-99D8-4EC8-B443-04D57DC8559F"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface INorvovanAttributeList
	{
	}
}
