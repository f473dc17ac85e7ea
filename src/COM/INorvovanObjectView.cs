/*
 * Declares the dual read-only COM interface for one object from a query. It covers identity,
 * class, status, language, owner, dates, title, flags and lock, plus attribute values, documents,
 * links and recipients.
 */
using System;
using System.Runtime.InteropServices;
using BririTec.COM;
namespace BririTec.COM
{
	[ComVisible(true), Guid("4508479D-77DF-4C74-8D41-2BE48B037BB7"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface INorvovanObjectView
	{
		int IdObject { get; }
		int IdClass { get; }
		string ClassName { get; }
		int IdStatus { get; }
		string StatusName { get; }
		string IdLanguage { get; }
		int IdOwner { get; }
		DateTime DateCreation { get; }
		DateTime DateModify { get; }
		string Title { get; }
		string EventText { get; }
		bool FlagPrivate { get; }
		EnumNorvovanFlagFeedback FlagFeedback { get; }
		EnumNorvovanFlagConfirm FlagConfirm { get; }
		int Lock { get; }
		INorvovanAttrValueList AttrValueList { get; }
		INorvovanDocument DocumentFound { get; }
        INorvovanDocumentList DocumentList { get; }
		INorvovanLinkList LinkList { get; }
		INorvovanRecipientList RecipientList { get; }
		/// <summary>
		/// Takes a column from the view to pick which attribute value to return.
		/// </summary>
		INorvovanAttrValue GetAttrValue(INorvovanViewCol col);
		/// <summary>
		/// idObject defaults to 0 and allVersionDocuments to false, so COM callers may pass
		/// neither. The same default of 0 applies to the link and recipient getters below.
		/// </summary>
		INorvovanResult GetObjectDocuments(int idObject = 0, bool allVersionDocuments = false);
		INorvovanResult GetObjectLinks(int idObject = 0);
		INorvovanResult GetObjectRecipients(int idObject = 0);
		int TokenCS { get; }
		int RemoteCS { get; }
	}
}
