/*
 * Declares the dual read-only COM interface for a response: fault code and text, error number,
 * description and source, response text, and filter value and result.
 */
using System;
using System.Runtime.InteropServices;
namespace BririTec.COM
{
	[ComVisible(true), Guid("3F686CA5-3B87-4EAC-9B0F-A6B17DAEC530"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface INorvovanResponse
	{
		int FaultCode { get; }
		string FaultString { get; }
		int ErrNumber { get; }
		string ErrDescription { get; }
		string ErrSource { get; }
		string Text { get; }
		string IcFilterValue { get; }
		string IcFilterResult { get; }
		string GetIcFilterTokenValue(string tokenName, string defValue);
	}
}
