/*
 * Declares the dual COM interface for paged subject queries. Three flags choose among users,
 * groups and roles, next to search, page, ordering and page-size settings. After GetAll or
 * GetPage, callers read counts, items by position, or an ADO Recordset.
 */
using System;
using System.Runtime.InteropServices;
using ADODB;
using Recordset = ADODB.Recordset;
namespace BririTec.COM
{
	[ComVisible(true), Guid("53459888-09B9-41E6-8C8C-F4F8F5395F6B"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface INorvovanSubjectSelector
	{
		string SearchExpression { get; set; }
		string PageExpression { get; set; }
		string OrderBy { get; set; }
		int PageSize { get; set; }
		bool SelectUser { get; set; }
		bool SelectGroup { get; set; }
		bool SelectRole { get; set; }
		void Reset(bool fullReset);
		INorvovanResult GetAll();
		INorvovanResult GetPage(int pageNumber);
		int RecordCount { get; }
		int PageCount { get; }
		int PageNumber { get; }
		int ItemCount { get; }
		int QueryIdSubject { get; }
		INorvovanSubject GetItem(int pos);
		/// <summary>
		/// dataFormat defaults to null, so COM callers may omit it.
		/// </summary>
		INorvovanResult GetAdoRecordset(out Recordset adoRecordset, INorvovanDataFormat dataFormat = null);
	}
}
