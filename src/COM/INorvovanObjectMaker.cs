/*
 * Declares the dual COM interface for creating, updating and deleting objects, their documents and
 * status. Callers set class, language, status, privacy, recipient, tree node, link and template
 * properties, set attribute values, and collect upload items for a given object id. Twelve of the
 * fourteen methods return an INorvovanResult. ClearUploadList and StopUpload return nothing.
 */
using System;
using System.Runtime.InteropServices;
using BririTec.COM;
namespace BririTec.COM
{
	[ComVisible(true), Guid("A60B3F5B-1045-4B34-B70B-35798E2D883B"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface INorvovanObjectMaker
	{
		INorvovanResult GlobalResult { get; }
		int IdClass { get; set; }
		string IdLanguage { get; set; }
		int IdStatus { get; set; }
		bool FlagPrivate { get; set; }
		INorvovanRecipientEditor RecipientEditor { get; set; }
		INorvovanTreeNodeLinkList TreeNodeList { get; set; }
		INorvovanLinkEditor LinkEditor { get; set; }
		INorvovanAttributeList TemplateAttributeList { get; set; }
		INorvovanUploadList UploadList { get; }
		bool UploadPending { get; }
		INorvovanResult Reset();
		/// <summary>
		/// The data type defaults to Unknown, so COM callers may pass only a name and a value.
		/// </summary>
		INorvovanResult SetAttrValue(string columnName_attrName, object attrValue, EnumNorvovanDataType norvovanDataType = EnumNorvovanDataType.Unknown);
		INorvovanResult AddUploadItem(INorvovanUploadItem uploadItem);
		void ClearUploadList();
		/// <summary>
		/// The new object's id comes back through the out parameter, separately from the returned
		/// result.
		/// </summary>
		INorvovanResult CreateObject(out int idObject);
		INorvovanResult UpdateObject(int idObject);
		INorvovanResult UploadFiles(int idObject, out INorvovanUploadInfo uploadInfo);
		INorvovanResult StartUpload(int idObject);
		void StopUpload();
		INorvovanResult DeleteObject(int idObject);
		/// <summary>
		/// objectDeleted is an out flag kept apart from the result, so callers must check both.
		/// </summary>
		INorvovanResult DeleteObjectWithLinkCheck(int idObject, bool deleteIfAttrListObject, bool deleteIfLinkedObject, out bool objectDeleted);
		INorvovanResult DeleteDoc(int idObject, int idDoc);
		INorvovanResult ChangeStatusByAction(int idObject, INorvovanActionNotify actionNotify, out bool actionExecuted);
		INorvovanResult SendNotify(int idObject);
		/// <summary>
		/// NoTemplate follows the methods. In a dual interface, member order fixes the vtable
		/// slots, so moving it would break early-bound clients.
		/// </summary>
		bool NoTemplate { get; set; }
	}
}
