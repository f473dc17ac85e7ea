/*
 * Declares the dispatch-only COM event interface for uploads. The fixed DispIds let late-bound
 * sinks find each method, so the numbers must stay stable.
 */
using System;
using System.Runtime.InteropServices;
using BririTec.COM;
namespace BririTec.COM
{
	[ComVisible(true), Guid("3FDB00B7-97D3-43CC-A335-F4D405C3DC5F"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface INorvovanObjectMakerEvents
	{
		[DispId(1)]
		void UploadProgressEvent(INorvovanUploadInfo uploadInfo, out bool abortCurrentUpload, out bool abortAll);
		[DispId(2)]
		void UploadCompletedEvent(INorvovanUploadInfo uploadInfo);
	}
}
