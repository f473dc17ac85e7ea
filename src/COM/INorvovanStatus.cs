/*
 * Declares the dual read-only COM interface for a status: its id, name, description and owning
 * workflow id.
 */
using System;
using System.Runtime.InteropServices;
namespace BririTec.COM
{
	[ComVisible(true), Guid("1D16ADB0-1C42-4FE5-BDE1-E70AB3CEF2D8"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface INorvovanStatus
	{
		int IdStatus { get; }
		string StatusName { get; }
		string StatusDescr { get; }
		int IdWorkflow { get; }
	}
}
