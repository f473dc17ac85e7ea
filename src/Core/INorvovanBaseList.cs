/*
 * Declares a generic read-only list, hidden from COM, that is read by count and position.
 */
using System.Runtime.InteropServices;
namespace BririTec.Core
{
	[ComVisible(false)]
	public interface INorvovanBaseList<TItem>
	{
		int ItemCount { get; }
		TItem GetItem(int pos);
	}
}
