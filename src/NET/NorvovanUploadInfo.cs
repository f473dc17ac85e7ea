/*
 * Tracks the files, byte counts, progress and results of an upload attached to one object id, and
 * exposes them read-only to COM clients through the getters. The fields are internal, so other
 * code in the assembly can write them, while the public properties only read them. Within this
 * class, the constructor starts with an empty upload list, and LoadUploadList replaces it and sets
 * the file count and byte total before any transfer. GetAllUploadItemResult merges the per-item
 * results into a single result.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Web;
using System.Runtime.InteropServices;
using System.IO;
using ADODB;

namespace BririTec.NET
{
	[
	ClassInterface(ClassInterfaceType.None),
	Guid("EE5F14DA-E85C-4B6C-8BE2-6C33C9BD1A04"),
	ComDefaultInterface(typeof(BririTec.COM.INorvovanUploadInfo)),
	ComVisible(true)
	]
	public class NorvovanUploadInfo : Core.NorvovanBase, BririTec.COM.INorvovanUploadInfo
 	{
		/// <summary>
		/// Set once in the constructor and exposed unchanged by IdObject.
		/// </summary>
		internal int idObject = 0;			// IdObject
		internal int totalFiles = 0;
		internal int totalFilesUploaded = 0;
		internal int totalBytes = 0;
		internal int totalBytesUploaded = 0;
		internal int totalUploadProgress = 0;
 		internal int currentBytesToUpload = 0;
		internal int currentBytesUploaded = 0;
		internal int currentUploadProgress = 0;
 		internal int currentFileNumber = 0;
		/// <summary>
		/// Created empty in the constructor, so UploadList returns an object before LoadUploadList
		/// assigns the caller's list.
		/// </summary>
		internal NorvovanUploadList uploadList;
		internal NorvovanUploadItem currentUploadItem;
		internal bool operationAborted = false;
		/// <summary>
		/// Starts as an empty result rather than null, so UploadResult can be read before any
		/// upload finishes.
		/// </summary>
		internal NorvovanResult uploadResult = new NorvovanResult();

		internal NorvovanUploadInfo(NorvovanContext norvovanContext, NorvovanClient norvovanClient, int idObject) : base(norvovanContext, norvovanClient)
		{
			this.idObject = idObject;
			this.uploadList  = new NorvovanUploadList(norvovanContext, norvovanClient);
		}
		public int IdObject
		{
			get
			{
				return idObject;
			}
		}
		public int TotalFiles
		{
			get
			{
				return totalFiles;
			}
		}
		public int TotalFilesUploaded
		{
			get
			{
				return totalFilesUploaded;
			}
		}
		public int TotalBytes
		{
			get
			{
				return totalBytes;
			}
		}
		public int TotalBytesUploaded
		{
			get
			{
				return totalBytesUploaded;
			}
		}
		public int TotalUploadProgress
		{
			get
			{
				return totalUploadProgress;
			}
		}
		/// <summary>
		/// The property name differs from the field it returns, currentBytesToUpload.
		/// </summary>
		public int CurrentBytes
		{
			get
			{
				return currentBytesToUpload;
			}
		}
		public int CurrentBytesUploaded
		{
			get
			{
				return currentBytesUploaded;
			}
		}
		public int CurrentUploadProgress
		{
			get
			{
				return currentUploadProgress;
			}
		}
		public int CurrentFileNumber
		{
			get
			{
				return currentFileNumber;
			}
		}
		public BririTec.COM.INorvovanUploadList UploadList
		{
			get
			{
				return uploadList;
			}
		}
		public BririTec.COM.INorvovanUploadItem CurrentUploadItem
		{
			get
			{
				return currentUploadItem;
			}
		}
		public BririTec.COM.INorvovanResult UploadResult
		{
			get
			{
				return uploadResult;
			}
		}
 		/// <summary>
 		/// Appends each item's UploadResult by index into a new result. An item whose lookup or
 		/// append throws is skipped silently, so the merged result can hold fewer entries than
 		/// ItemCount. An empty list gives an empty result.
 		/// </summary>
 		public BririTec.COM.INorvovanResult GetAllUploadItemResult()
		{
			BririTec.COM.INorvovanResult result = new NorvovanResult();

			// Concatenation of all upload item results
			for(int i = 0; i < this.UploadList.ItemCount; i++)
			{
				try
				{
					result.Append(this.UploadList.GetItem(i).UploadResult);
				}
				catch
				{
				}
			}

			return result;
		}
 		public bool OperationAborted
		{
			get
			{
				return operationAborted;
			}
		}
		/// <summary>
		/// Adds each file's length to totalBytes, which is not reset here. The loop stops at the
		/// first file that is too large or unreadable, and that error is carried in the returned
		/// result.
		/// </summary>
		internal NorvovanResult LoadUploadList(NorvovanUploadList list)
		{
			string methodName = "BririTec.NorvovanUploadInfo.LoadUploadList()";
			NorvovanResult result = new NorvovanResult();

			try
			{
 				this.uploadList = list;
 
				// Counts every item even when the loop below stops early, so TotalFiles and
				// TotalBytes can disagree after a failure.
				this.totalFiles = list.ItemCount;
				for(int i = 0; i < uploadList.ItemCount; i++)
				{
					BririTec.COM.INorvovanUploadItem uploadItem = uploadList.GetItem(i);
					try
					{
						FileInfo fileInfo = new FileInfo(uploadItem.FilePath);
						long fileSize = fileInfo.Length;
 						// A limit of zero or less turns the check off. With a limit of 1000, a
 						// 1001-byte file records Error_FileSizeLimitExceeded and ends the loop
 						// before its size is added.
 						if((norvovanClient.Limit_Upload_MaxFileSize_Bytes > 0) && (fileSize > norvovanClient.Limit_Upload_MaxFileSize_Bytes))
						{
							result.AddReturnCode(BririTec.COM.EnumNorvovanReturnCode.Error_FileSizeLimitExceeded, "Limit_UploadMaxFileSize = " + norvovanClient.Limit_Upload_MaxFileSize_Bytes.ToString() + " bytes", null);
							break;
						}
						this.totalBytes += (int)fileSize;
					}
					catch(Exception e)
					{
						// FileInfo.Length throws for a missing file, which lands here, records the
						// path with the open-failure code and stops the loop.
						result.AddReturnCode(BririTec.COM.EnumNorvovanReturnCode.Error_FileOpenFailure, methodName, uploadItem.FilePath);
						result.AddException(e);
						break;
					}
				}
			}
			catch(Exception e)
			{
				// Catches failures outside the per-file try, such as the list itself being null.
				result.AddReturnCode(BririTec.COM.EnumNorvovanReturnCode.Error_InternalException, methodName);
				result.AddException(e);
			}
			return result;
		}
 	}
}
