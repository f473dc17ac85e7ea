/*
 * Redeclares the standard COM IServiceProvider under its well-known IID. Inside this namespace,
 * its name hides System.IServiceProvider.
 */
using System;
using System.Runtime.InteropServices;
namespace BririTec.Core
{
    [ComImport]
	[Guid("6d5140c1-7436-11ce-8034-00aa006009fa")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IServiceProvider
	{
		[return: MarshalAs(UnmanagedType.IUnknown)]
		object QueryService(ref Guid guidService, ref Guid riid);
	}
}
