/*
 * Declares the dual read-only COM interface for upload progress. It reports file and byte totals
 * and how much has been uploaded, overall and current progress, the current item and file number,
 * results, and an abort flag.
 */
using System;
using System.Runtime.InteropServices;
namespace BririTec.COM
{
	[ComVisible(true), Guid("E26845CB-E770-493F-BC9E-CE5B4C32B748"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface INorvovanUploadInfo
	{
		string NorvovanBaseUrl { get; }
		int IdObject { get; }
		int TotalFiles { get; }
		int TotalFilesUploaded { get; }
		/// <summary>
		/// Byte counts are int, so they cannot exceed Int32.MaxValue.
		/// </summary>
		int TotalBytes { get; }
		int TotalBytesUploaded { get; }
		int TotalUploadProgress { get; }
		int CurrentBytes { get; }
		int CurrentBytesUploaded { get; }
		int CurrentUploadProgress { get; }
		int CurrentFileNumber { get; }
		INorvovanUploadList UploadList { get; }
		INorvovanUploadItem CurrentUploadItem { get; }
		INorvovanResult UploadResult { get; }
		INorvovanResult GetAllUploadItemResult();
		bool OperationAborted { get; }
	}
}
