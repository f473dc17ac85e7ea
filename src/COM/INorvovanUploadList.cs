/*
 * Declares the dual read-only COM list of upload items, read by count and position.
 */
using System;
using System.Runtime.InteropServices;
namespace BririTec.COM
{
	[ComVisible(true), Guid("AF0C5021-BCA2-4C88-AEB3-94AC979948D2"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface INorvovanUploadList
	{
		int ItemCount { get; }
		INorvovanUploadItem GetItem(int pos);
	}
}
