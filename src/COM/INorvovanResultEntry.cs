using System;
using System.Runtime.InteropServices;
namespace BririTec.COM
{
	/// <summary>
	/// One error or warning of an INorvovanResult; Number is 20000 and up for an error, below for a warning.
	/// </summary>
	[ComVisible(true), Guid("80368A3C-0A7B-4C1B-8CB5-80C6FA95B945"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface INorvovanResultEntry
	{
		int Number { get; set; }
		string Source { get; set; }
		string Description { get; set; }
	}
}
