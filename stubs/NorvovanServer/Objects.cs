// Part of the Norvovan server stand-in (see NorvovanServer.cs): objects, documents and subjects.
using System.Net;

namespace NorvovanServer
{
	public partial class NorvovanServer
	{
		private void AddObjectPages()
		{
		}

		/// <summary>The upload and the catalog, which are no SOAP pages; false for any other request.</summary>
		private bool HandleObjectRequest(HttpListenerContext context, string path)
		{
			return false;
		}
	}
}
