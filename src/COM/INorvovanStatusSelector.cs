/*
 * Declares the dual COM interface for status queries, narrowed by a workflow id. Callers set the
 * search, page and ordering expressions and the page size, then call GetAll or GetPage. They read
 * counts, items by position, or an ADO Recordset.
 */
using System;
using System.Runtime.InteropServices;
using ADODB;
using Recordset = ADODB.Recordset;
namespace BririTec.COM
{
	[ComVisible(true), Guid("BC799030-2BC9-4396-9FDD-45DD5B481319"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface INorvovanStatusSelector
	{
		int SelectIdWorkflow { get; set; }
		string SearchExpression { get; set; }
		string PageExpression { get; set; }
		string OrderBy { get; set; }
		int PageSize { get; set; }
		void Reset(bool fullReset);
		INorvovanResult GetAll();
		INorvovanResult GetPage(int pageNumber);
		int RecordCount { get; }
		int PageCount { get; }
		int PageNumber { get; }
		int ItemCount { get; }
		int QueryIdSubject { get; }
		INorvovanStatus GetItem(int pos);
        /// <summary>
        /// dataFormat defaults to null, so COM callers may omit it.
        /// </summary>
        INorvovanResult GetAdoRecordset(out Recordset adoRecordset, INorvovanDataFormat dataFormat = null);
	}
}
