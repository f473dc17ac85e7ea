/*
 * Declares a COM-visible interface with one method that receives script event information. It has
 * no Guid attribute, so its IID is generated from the type.
 */
using System.Runtime.InteropServices;
using BririTec.COM;
namespace BririTec.Core
{
    [ComVisible(true)]
	public interface INorvovanHtmlScriptManager
	{
        void RaiseEvent(INorvovanHtmlScriptEventInfo eventInfo);
	}
}
