/*
 * Declares the dual COM interface for one file to upload. It covers path, name, description, file
 * type and upload type, target document and version numbers, three free properties, two options, a
 * duplicate policy, and read-only upload state and result.
 */
using System;
using System.Runtime.InteropServices;
namespace BririTec.COM
{
	[ComVisible(true), Guid("DBF02831-6A1E-4970-ABC7-53EFA53F4632"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface INorvovanUploadItem
	{
		string FilePath { get; set; }
		string FileName { get; set; }
		string FileDescr { get; set; }
		EnumNorvovanFileType FileType { get; set; }
		EnumNorvovanUploadType UploadType { get; set; }
		int IdDoc { get; set; }
		int IdVersion { get; set; }
		int Version { get; set; }
		int Release { get; set; }
		string FileProp1 { get; set; }
		string FileProp2 { get; set; }
		string FileProp3 { get; set; }
		bool Option_SetAsCurrentVersion { get; set; }
		bool Option_DeleteFileAfterUpload { get; set; }
		bool IsUploaded { get; }
		INorvovanResult UploadResult { get; }
		void Reset();
		/// <summary>
		/// AllowDuplicate comes after Reset. Member order fixes vtable slots, so new members belong
		/// at the end.
		/// </summary>
		EnumNorvovanUploadAllowDuplicate AllowDuplicate { get; set; }
	}
}
