/*
 * Declares the dual COM interface for building a request from named string parameters. It has
 * separate setters for enum and filter parameters and a Reset, each returning a bool.
 */
using System;
using System.Runtime.InteropServices;
namespace BririTec.COM
{
	[ComVisible(true), Guid("E1156A8B-91A2-4F0B-B716-3F7E2F3C1526"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface INorvovanRequest
	{
		bool SetParameter(string name, string value);
		bool SetEnumParameter(string name, string value);
		bool SetIcFilterParameter(string name, string value);
		bool Reset();
	}
}
