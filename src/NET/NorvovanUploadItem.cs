/*
 * Describes one file to upload, with its target document and version, file type and upload
 * options, and carries the outcome of that upload. COM callers set the public properties.
 * isUploaded and uploadResult are internal, so other code in the assembly can record the outcome
 * while callers see it only through the read-only IsUploaded and UploadResult.
 */
using System;
using BririTec.Core;

#pragma warning disable 1591
namespace BririTec.NET
{
	[System.Runtime.InteropServices.ComVisible(true)]
	[System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
	[System.Runtime.InteropServices.Guid("7D55E0F8-2404-4D90-AAAB-32558B65F654")]
	[System.Runtime.InteropServices.ComDefaultInterface(typeof(COM.INorvovanUploadItem))]
	public class NorvovanUploadItem : NorvovanBase, COM.INorvovanUploadItem
	{
		internal bool isUploaded;
		internal NorvovanResult uploadResult;

		internal NorvovanUploadItem(NorvovanContext norvovanContext, NorvovanClient norvovanClient)
			: base(norvovanContext, norvovanClient)
		{
			Reset();
		}

		#region "public Properties and Methods"

		public string FilePath { get; set; }
		public string FileName { get; set; }
		public string FileDescr { get; set; }
		public COM.EnumNorvovanFileType FileType { get; set; }
		public COM.EnumNorvovanUploadType UploadType { get; set; }
		public int IdDoc { get; set; }
		public int IdVersion { get; set; }
		public int Version { get; set; }
		public int Release { get; set; }
		public string FileProp1 { get; set; }
		public string FileProp2 { get; set; }
		public string FileProp3 { get; set; }
		public bool Option_SetAsCurrentVersion { get; set; }
		public bool Option_DeleteFileAfterUpload { get; set; }
		public COM.EnumNorvovanUploadAllowDuplicate AllowDuplicate { get; set; }
		public bool IsUploaded { get { return isUploaded; } }
		public COM.INorvovanResult UploadResult { get { return uploadResult; } }
		
		/// <summary>
		/// Restores every setting to its default and clears the outcome with a new empty result, so
		/// a reset item reports that it is not uploaded. The three FileProp values become null,
		/// while the other text fields become empty strings.
		/// </summary>
		public void Reset()
		{
			FilePath = "";
			FileName = "";
			FileDescr = "";
			FileType = COM.EnumNorvovanFileType.File;
			UploadType = COM.EnumNorvovanUploadType.Append;
			IdDoc = 0;
			IdVersion = 0;
			Version = 0;
			Release = 0;
			FileProp1 = null;
			FileProp2 = null;
			FileProp3 = null;
			Option_SetAsCurrentVersion = false;
			Option_DeleteFileAfterUpload = false;
			AllowDuplicate = COM.EnumNorvovanUploadAllowDuplicate.Auto;
			isUploaded = false;
			uploadResult = new NorvovanResult();
		}
		#endregion
	}
}
