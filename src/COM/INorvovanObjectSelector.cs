/*
 * Declares the dual COM interface for paged object queries. Callers set the language, view,
 * search, content, page and ordering expressions and the page size, then call GetPage. They read
 * counts and items by position, or take the column view.
 */
using System;
using System.Runtime.InteropServices;
using ADODB;
using Recordset = ADODB.Recordset;
namespace BririTec.COM
{
	[ComVisible(true), Guid("6EB91DE3-A367-4F59-97ED-941B6F0AD794"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface INorvovanObjectSelector
	{
		string SelectIdLanguage { get; set; }
		int SelectIdView { get; set; }
		void SelectAttributeObjectList(int idObject, INorvovanAttribute attribute);
		string SearchExpression { get; set; }
		string ContentExpression { get; set; }
		string PageExpression { get; set; }
		string OrderBy { get; set; }
		int PageSize { get; set; }
		void Reset(bool fullReset);
		INorvovanResult GetPage(int pageNumber);
		int RecordCount { get; }
		bool PartialRecordCount { get; set; }
		int PageCount { get; }
		int PageNumber { get; }
		int ItemCount { get; }
		int QueryIdSubject { get; }
		INorvovanObjectView GetItem(int pos);
		INorvovanView GetView();
		/// <summary>
		/// dataFormat defaults to null, so COM callers may omit it. The recordset comes back
		/// through the out parameter.
		/// </summary>
		INorvovanResult GetAdoRecordset(out ADODB.Recordset adoRecordset, INorvovanDataFormat dataFormat = null);
	}
}
