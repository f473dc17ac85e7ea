/*
 * Redeclares the standard COM IObjectSafety interface under its well-known IID, so a control can
 * report and accept scripting safety options.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
namespace BririTec.COM
{
    [ComImport]
	[Guid("CB5BDC81-93C1-11CF-8F20-00805F2CD064")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IObjectSafety
	{
		/// <summary>
		/// PreserveSig returns the HRESULT as an int instead of turning failure codes into
		/// exceptions.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		int GetInterfaceSafetyOptions(ref Guid riid, out int pdwSupportedOptions, out int pdwEnabledOptions);

		[MethodImpl(MethodImplOptions.PreserveSig)]
		int SetInterfaceSafetyOptions(ref Guid riid, Int32 dwOptionSetMask, Int32 dwEnabledOptions);
	}
}
