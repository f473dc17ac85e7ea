using System;
using System.Runtime.InteropServices;
namespace BririTec.COM
{
	/// <summary>
	/// Tree node link list of an object maker; it exposes no members.
	/// </summary>
	[ComVisible(true), Guid("0EC14B88-39C2-4B6C-AA22-9F1F0618A2E8"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface INorvovanTreeNodeLinkList
	{
	}
}
