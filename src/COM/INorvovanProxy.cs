/*
 * Declares the dual COM interface for proxy settings. It holds a proxy type and a query for the
 * proxy used for a given URL, answered through out parameters. It also takes a custom host, port
 * and credentials.
 */
using System;
using System.Runtime.InteropServices;
namespace BririTec.COM
{
	[ComVisible(true), Guid("18B9C929-71B6-4295-A503-A79DBF96BA47"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface INorvovanProxy
	{
		EnumNorvovanProxyType ProxyType { get; set; }
		INorvovanResult GetCurrentProxy(string url, out EnumNorvovanProxyType proxyType, out string proxyHost, out int proxyPort);
		INorvovanResult SetCustomProxy(string proxyHost, int proxyPort);
		INorvovanResult SetCustomProxyCredential(string userName, string password, string domain);
		void ResetCustomProxyCredential();
	}
}
