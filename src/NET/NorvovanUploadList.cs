/*
 * Holds the upload items for COM callers, who can read ItemCount and fetch items by position. Code
 * in the assembly adds and clears items through the internal ItemList and Clear.
 */
using System;
using System.Collections.Generic;
using BririTec.Core;

#pragma warning disable 1591
namespace BririTec.NET
{
	[System.Runtime.InteropServices.ComVisible(true)]
	[System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
	[System.Runtime.InteropServices.Guid("26B19A18-C55F-4325-A180-D927902CC0AE")]
	[System.Runtime.InteropServices.ComDefaultInterface(typeof(COM.INorvovanUploadList))]
	public class NorvovanUploadList : NorvovanBase, COM.INorvovanUploadList
	{
		internal List<NorvovanUploadItem> ItemList;

		internal NorvovanUploadList(NorvovanContext norvovanContext, NorvovanClient norvovanClient) : base(norvovanContext, norvovanClient)
		{
			ItemList = new List<NorvovanUploadItem>();
		}

		public int ItemCount
		{
			get { return ItemList.Count; }
		}

		/// <summary>
		/// A position outside the list returns null instead of raising an exception.
		/// </summary>
		public COM.INorvovanUploadItem GetItem(int pos)
		{
			try
			{
				return ItemList[pos];
			}
			catch
			{
				return null;
			}
		}

		internal void Clear()
		{
			ItemList.Clear();
		}
	}
}
