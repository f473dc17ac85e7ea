/*
 * Declares the COM-visible contract of a client library: a context hands out a client for a base
 * URL, and the client logs in and acts as a factory for selectors, makers, editors, requests and
 * browser helpers. Most calls report status through a returned INorvovanResult and hand back data
 * through out or ref parameters, so callers check the result before reading those outputs. The
 * selector interfaces share one query shape: set filters and PageSize, run GetAll or GetPage, then
 * read the counters and fetch items by position, id or name. Optional INorvovanDataFormat
 * arguments let callers control how values are converted and formatted.
 */
namespace BririTec.COM
{
	using System;
	using System.ComponentModel;
	using System.Runtime.InteropServices;
	using System.Web;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Forms;

	using System.Security.Cryptography;
	using System.Windows.Threading;

    using System.Security.Principal;
    using System.Web.Security;

    using System.Security.AccessControl;

	using System.Runtime.InteropServices.ComTypes;
	using System.Net.Http;
	using System.Net.Http.Headers;

	/// <summary>
	/// Each interface carries a fixed Guid, which is its COM identity, so changing one breaks
	/// clients already bound to it. Dual interfaces are reachable both through IDispatch late
	/// binding and through a vtable whose slot order follows declaration order. Inserting or
	/// reordering members therefore shifts the slots that early-bound callers use.
	/// </summary>
	[ComVisible(true)]
	[Guid("CFF2F73C-F656-4466-ACF6-07B0FA0FF876")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface INorvovanActionNotify
	{
		int IdAction { get; set; }
		bool SkipAction { get; set; }
		bool SkipNotify { get; set; }
		bool AlwaysNotify { get; set; }
		bool CheckObjectLock { get; set; }
		/// <summary>
		/// Unlike the selectors' Reset, the flag defaults to false here, so a call without
		/// arguments asks for the partial reset.
		/// </summary>
		void Reset(bool fullReset = false);
	}

	/// <summary>
	/// Declared IDispatch-only rather than dual, so it can only be reached by late binding through
	/// dispatch ids.
	/// </summary>
	[Guid("5DDC372F-B337-4ABA-B971-F677986FFEF1")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[ComVisible(true)]
	public interface INorvovanBrowserControlEvents
	{
		/// <summary>
		/// The fixed dispatch id is what event sinks bind to, so it must stay 1 for existing
		/// handlers to keep receiving ScriptEvent.
		/// </summary>
		[DispId(1)]
		void ScriptEvent(INorvovanHtmlScriptEventInfo eventInfo);
    }

	/// <summary>
	/// The Select properties and the expression, ordering and paging settings act as query inputs
	/// and have setters. The counters further down are read-only, so they can only reflect the
	/// outcome of a GetAll or GetPage call.
	/// </summary>
	[Guid("EAFE5B9B-A67E-4653-8D87-F3BEA1AFDCF7")]
	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface INorvovanActionSelector
	{
		int SelectIdWorkflow { get; set; }
		int SelectIdStatusFrom { get; set; }
		int SelectIdStatusTo { get; set; }
		int SelectIdObject { get; set; }
		string SearchExpression { get; set; }
		string PageExpression { get; set; }
		string OrderBy { get; set; }
		int PageSize { get; set; }

		/// <summary>
		/// fullReset has no default here, so COM callers must always pass it explicitly.
		/// </summary>
		void Reset(bool fullReset);
		INorvovanResult GetAll();
		INorvovanResult GetPage(int pageNumber);

		/// <summary>
		/// RecordCount, PageCount, PageNumber, ItemCount and QueryIdSubject have no setters; they
		/// describe the last query run, not settings.
		/// </summary>
		int RecordCount { get; }
		int PageCount { get; }
		int PageNumber { get; }
		int ItemCount { get; }
		int QueryIdSubject { get; }

		INorvovanAction GetItem(int pos);
		INorvovanAction GetItemById(int idAction);
		INorvovanAction GetItemByName(string actionName);
		/// <summary>
		/// The recordset comes back through the out parameter while the return value carries
		/// status, so callers check the result before using adoRecordset.
		/// </summary>
		INorvovanResult GetAdoRecordset(out ADODB.Recordset adoRecordset, INorvovanDataFormat dataFormat = null);
	}

	[ComVisible(true)]
	[Guid("B75376B6-7012-4BB0-B417-846FE466D4D8")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface INorvovanAttrValue
	{
		string AttrName { get; }
		string ColumnName { get; }
		EnumNorvovanDataType DataType { get; }
		bool Required { get; }
		bool ReadOnly { get; }
		bool Hidden { get; }
		EnumNorvovanHtmlDataFormat HtmlDataFormat { get; }
		string HtmlDataFormatSize { get; }

		/// <summary>
		/// The caller supplies the type, column name and attribute name along with the value, and
		/// the outcome is returned as an INorvovanResult rather than thrown.
		/// </summary>
		INorvovanResult SetValue(EnumNorvovanDataType dataType, string columnName, string attrName, Object value, INorvovanDataFormat dataFormat = null);

		/// <summary>
		/// Empty and undefined are separate states with their own flags, plus a combined test for
		/// callers that treat both the same way.
		/// </summary>
		bool IsEmpty { get; }
		bool IsUndefined { get; }
		bool IsEmptyOrUndefined { get; }
		/// <summary>
		/// Each scalar converter takes a caller-chosen fallback, except ToDateTime, which offers no
		/// default parameter. The two list converters take no format at all.
		/// </summary>
		Object ToVariant(Object defaultValue = null, INorvovanDataFormat dataFormat = null);
		bool ToBoolean(bool defaultValue = false, INorvovanDataFormat dataFormat = null);
		int ToInt32(int defaultValue = 0, INorvovanDataFormat dataFormat = null);
		double ToDouble(double defaultValue = 0.0, INorvovanDataFormat dataFormat = null);
		DateTime ToDateTime(INorvovanDataFormat dataFormat = null);
		INorvovanEnumList ToNorvovanEnumList();
		INorvovanObjectViewList ToNorvovanObjectViewList();
		string ToString(string defaultValue = null, INorvovanDataFormat dataFormat = null);
	}

	[Guid("2CAA0EE2-12C5-41BC-B6E1-97D643F3CF92")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[ComVisible(true)]
	public interface INorvovanAttrValueList
	{
		/// <summary>
		/// Aggregate status for the list, separate from the per-call results returned by
		/// SetAttrValue.
		/// </summary>
		INorvovanResult GlobalResult { get; }

		/// <summary>
		/// The type defaults to EnumNorvovanDataType.Unknown when the caller doesn't name one. A
		/// single string parameter serves as the item key.
		/// </summary>
		INorvovanResult SetAttrValue(string columnName_attrName, Object attrValue, EnumNorvovanDataType norvovanDataType = EnumNorvovanDataType.Unknown, INorvovanDataFormat dataFormat = null);

		void Clear();
		int ItemCount { get; }
		INorvovanAttrValue GetItem(int pos);
		INorvovanAttrValue GetItemById(int idAttr);
		INorvovanAttrValue GetItemByName(string attrName);
		INorvovanAttrValue GetItemByColumnName(string columnName);
	}


	[ComVisible(true)]
	[Guid("540E821B-E0F3-47B0-8B26-130A38CBB10C")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]

	public interface INorvovanAttribute
	{
		/// <summary>
		/// Every member is read-only, so attribute definitions are only read through this
		/// interface, never edited.
		/// </summary>
		int IdAttr { get; }
		string ColumnName { get; }
		string AttrName { get; }
		string AttrDescr { get; }
		EnumNorvovanDataType DataType { get; }
		EnumNorvovanFlagSystem FlagSystem { get; }
		int ParentIdAttr { get; }
		int LinkageIdAttr { get; }
		string IdClassList { get; }
	}

	[Guid("74D65D91-935D-4622-B73D-742DF32F6647")]
	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface INorvovanAttributeSelector
	{
		int SelectIdClass { get; set; }
		/// <summary>
		/// Filters by title flag using EnumNorvovanFlagTitle, alongside the class filter above.
		/// </summary>
		EnumNorvovanFlagTitle SelectTitle { get; set; }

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

		INorvovanAttribute GetItem(int pos);
		INorvovanAttribute GetItemById(int idAttr);
		INorvovanAttribute GetItemByName(string attrName);
		INorvovanAttribute GetItemByColumnName(string columnName);
		INorvovanResult GetAdoRecordset(out ADODB.Recordset adoRecordset, INorvovanDataFormat dataFormat = null);
	}

	/// <summary>
	/// Exposes the context, the client and the base address both as a string and as a Uri.
	/// </summary>
	[Guid("AB153784-7E7D-4014-80D7-B44329BC0468")]
	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface INorvovanBase
	{
		INorvovanContext NorvovanContext { get; }
		INorvovanClient NorvovanClient { get; }
        string NorvovanBaseUrl { get; }
        Uri NorvovanBaseUri { get; }
    }
	
	[Guid("6AB0CD4B-A682-44F8-BF43-F418D1CE137D")]
	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface INorvovanBrowserControl
	{
		/// <summary>
		/// Read-only view of the page currently shown; navigation happens only through Navigate.
		/// </summary>
		String CurrentUrl { get; }

		/// <summary>
		/// The client is passed in on each call rather than stored on the control; the query string
		/// is expected already escaped.
		/// </summary>
		INorvovanResult Navigate(INorvovanClient norvovanClient, string relativePageUrl, string escapedQueryString = "");
		/// <summary>
		/// Takes a fixed list of ten optional positional arguments, so a script needing more than
		/// ten can't be called through this member.
		/// </summary>
		Object InvokeScript(string scriptName, object arg1 = null, object arg2 = null, object arg3 = null, object arg4 = null, object arg5 = null, object arg6 = null, object arg7 = null, object arg8 = null, object arg9 = null, object arg10 = null);
	}

	[Guid("247B7F11-86F3-4AA0-A408-C122E8990D0A")]
	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[Description("NorvoVan Browser")]
	public interface INorvovanBrowserDialog
	{
		/// <summary>
		/// ShowDialog and Show share the same parameters. The owner is a WPF System.Windows.Window,
		/// not a Windows Forms owner.
		/// </summary>
		INorvovanResult ShowDialog(string relativePageUrl, string escapedQueryString = "", System.Windows.Window ownerWindow = null);
		INorvovanResult Show(string relativePageUrl, string escapedQueryString = "", System.Windows.Window ownerWindow = null);

		/// <summary>
		/// Uses the same event-info type that INorvovanBrowserControlEvents.ScriptEvent receives.
		/// </summary>
		INorvovanHtmlScriptEventInfo ReturnInfo { get; }
	}

	[Guid("DFA9833F-3C42-4616-AC43-9BF78F24B796")]
	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface INorvovanBrowserQueryString
	{
		void Reset();
		/// <summary>
		/// Takes unescaped text, in contrast with the escapedQueryString parameters that Navigate,
		/// Show and ShowDialog accept.
		/// </summary>
		void SetField(string unescapedName, string unescapedValue);
		INorvovanSearchFilterParameters SearchFilterParameters { get; }
		string Fragment { get; set; }

		/// <summary>
		/// Redeclared with new so that ToString becomes a member of the COM interface itself and is
		/// callable through it, not just inherited from object.
		/// </summary>
		new string ToString();
		string GetUrl(string relativePath);
		/// <summary>
		/// The token argument is optional and defaults to an empty string.
		/// </summary>
		void AddSecurityToken(string sToken = "");
	}

	[Guid("66A75675-1F08-4661-8169-D849F9019B71")]
	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface INorvovanClass
	{
		/// <summary>
		/// FlagSystem and FlagEnable are plain ints here, while INorvovanAttribute types its
		/// FlagSystem as EnumNorvovanFlagSystem.
		/// </summary>
		int IdClass { get; }
		string ClassName { get; }
		string ClassDescr { get; }
		int IdWorkflow { get; }
		string WorkflowName { get; }
		int FlagSystem { get; }
		int FlagEnable { get; }
	}

	[ComVisible(true)]
	[Guid("483EED24-7A01-4973-A865-8A7768B81C38")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface INorvovanClassSelector
	{
		string SearchExpression { get; set; }
		string PageExpression { get; set; }
		string OrderBy { get; set; }
		int PageSize { get; set; }

		/// <summary>
		/// The only class-specific filter; the rest follows the common selector shape.
		/// </summary>
		Boolean SelectEnabledClassOnly { get; set; }

		void Reset(bool fullReset);
		INorvovanResult GetAll();
		INorvovanResult GetPage(int pageNumber);

		int RecordCount { get; }
		int PageCount { get; }
		int PageNumber { get; }
		int ItemCount { get; }
		int QueryIdSubject { get; }

		INorvovanClass GetItem(int pos);
		INorvovanResult GetAdoRecordset(out ADODB.Recordset adoRecordset, INorvovanDataFormat dataFormat = null);
	}

	/// <summary>
	/// Declared dual like the others, so the member order below fixes its vtable layout.
	/// </summary>
	[Description("NorvoVan Client")]
	[ComVisible(true)]
	[Guid("9E2D1D8F-60B3-4E02-9590-AF56610A8DCB")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface INorvovanClient
	{
		INorvovanContext NorvovanContext { get; }
		string NorvovanBaseUrl { get; }
		bool NorvovanBaseUrlMatch(string url);
		/// <summary>
		/// The Description sits on the getter, not on the property, so tools that read it find it
		/// on the get accessor.
		/// </summary>
		bool AvoidLoginForAlreadyLoggedUser
		{
			[Description("Per migliorare le prestazioni consente di evitare il login se l'utente per cui si richiede il login risulta già loggato\n" +
					"L'impostazione di default è true per ragioni di efficienza\n" +
					"Le funzioni di login ritornano un avviso quando questa opzione è abilitata e l'utente risulta già autenticato")]
			get;
			set;
		}

		INorvovanResult Login(string userName, string password, out int idSubject);
		INorvovanResult LoginWithIntegratedAuthentication(out int idSubject, out string userName);
		INorvovanResult LoginWithAdministratorCredential(string adminUserName, string adminPassword, ref int idSubject, ref string userName);
		INorvovanResult Logout();
		[ComVisible(true)]
		INorvovanResult CheckCurrentUser(out int idSubject, out string userName);
		int GetCurrentIdSubject();

		/// <summary>
		/// Being an int, the largest limit it can express is 2,147,483,647 bytes, just under 2 GiB.
		/// </summary>
		int Limit_Upload_MaxFileSize_Bytes
		{
			[Description("Dimensione massima in BYTE dei file in upload (0=illimitata)")]
			get;
			set;
		}

		/// <summary>
		/// At the described default of 10 Hz, progress events arrive at most once every 100 ms
		/// (1000 / 10); at the upper bound of 100 Hz, once every 10 ms.
		/// </summary>
		int Limit_Upload_ProgressFrequency_Hertz
		{
			[Description("Numero massimo di eventi UploadProgressEvent al secondo generati durante l'upload dei file (range valido: [1, 100], default = 10)")]
			get;
			set;
		}

		int Limit_HttpRequest_Timeout_Millisecs
		{
			[Description("Valore di default per il timeout sulle richieste inoltrate a NorvoVan espresso in millisecondi\n" +
					"Il valore di default è di 60 secondi = 60000")]
			get;
			set;
		}

		/// <summary>
		/// Read-only: callers can query the limit but not change it. Only the overflow option next
		/// to it is settable.
		/// </summary>
		int Limit_ShortTextType_MaximumLength_UnicodeChars { get; }
		bool Option_ShortTextType_Overflow_ReturnedAsError { get; set; }

		/// <summary>
		/// The three formatters each take a DateTime and return a string covering date and time,
		/// date only and time only respectively.
		/// </summary>
		DateTime Empty_DateTime { get; }
		string DateTimeToString(DateTime dateTime);
		string DateToString(DateTime dateTime);
		string TimeToString(DateTime dateTime);

		int Default_NorvovanObjectSelector_PageSize { get; set; }
		INorvovanDataFormat Default_NorvovanDataFormat { get; }

		/// <summary>
		/// Factory methods hand out every selector, maker, editor and helper, so callers obtain
		/// these objects from a client rather than constructing them.
		/// </summary>
		INorvovanActionSelector CreateNorvovanActionSelector();
		INorvovanAttributeSelector CreateNorvovanAttributeSelector();
		INorvovanClassSelector CreateNorvovanClassSelector();
		INorvovanObjectSelector CreateNorvovanObjectSelector();
		INorvovanStatusSelector CreateNorvovanStatusSelector();
		INorvovanSubjectSelector CreateNorvovanSubjectSelector();
		INorvovanWorkflowSelector CreateNorvovanWorkflowSelector();
		INorvovanEnumSelector CreateNorvovanEnumSelector();
		INorvovanMultivalueEditor CreateNorvovanMultivalueEditor();
		INorvovanObjectMaker CreateNorvovanObjectMaker();
		INorvovanObject CreateNorvovanObject();
        INorvovanUploadItem CreateNorvovanUploadItem();
        INorvovanActionNotify CreateNorvovanActionNotify();
		INorvovanLink CreateNorvovanLink();
		INorvovanRecipient CreateNorvovanRecipient();
		INorvovanSubjectMaker CreateNorvovanSubjectMaker();

		INorvovanRequest CreateNorvovanRequest();
		/// <summary>
		/// The request is passed by ref and the parsed response comes back through out, with status
		/// in the returned result.
		/// </summary>
		INorvovanResult ParseResponse(string pageUrl, ref INorvovanRequest request, out INorvovanResponse response);

		INorvovanBrowserDialog CreateNorvovanBrowserDialog();
		INorvovanBrowserQueryString CreateNorvovanBrowserQueryString();
		string RemoteSecurityToken { get; }
		string RemoteClientInfo { get; }
		string RemoteIpAddress { get; }

		/// <summary>
		/// The Ex1 variants repeat the earlier login signatures with a trailing optional XML
		/// client-info string. Because they follow the older members, the vtable slots of those
		/// members stay where they were.
		/// </summary>
		INorvovanResult LoginEx1(string userName, string password, out int idSubject, string xmlRemoteClientInfo = "");
		INorvovanResult LoginWithIntegratedAuthenticationEx1(out int idSubject, out string userName, string xmlRemoteClientInfo = "");
		INorvovanResult LoginWithAdministratorCredentialEx1(string adminUserName, string adminPassword, ref int idSubject, ref string userName, string xmlRemoteClientInfo = "");
		/// <summary>
		/// Authenticates from the token alone; unlike the other login calls, it returns no subject
		/// id or user name.
		/// </summary>
		INorvovanResult LoginWithSecurityToken(string stoken);

		INorvovanKeyData CreateNorvovanKeyData();
		INorvovanKeyDataItem CreateNorvovanKeyDataItem();

		/// <summary>
		/// dstFileName is optional and may be left null.
		/// </summary>
		INorvovanResult DownloadFile(string srcFileUrl, string dstFilePath, string dstFileName = null);

        INorvovanResult LoginWithTeamSystemID(string teamSystemID, string password, out int idSubject, string xmlRemoteClientInfo = "", string ticket = "");
	}

	/// <summary>
	/// Descriptions on the members state how the context relates to Internet Explorer's cookies and
	/// proxy.
	/// </summary>
	[Description("Contesto NorvoVan")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[ComVisible(true)]
	[Guid("6414764A-5D27-48D6-9FB3-2C9B923F985C")]
	public interface INorvovanContext
	{
		[Description("Aggancia il contesto corrente ad Internet Explorer, condividendone cookie, impostazioni correnti e proxy")]
		INorvovanResult AttachToInternetExplorer();
		[Description("Utilizzato per sganciare il contesto corrente da quello di Internet Explorer consentendo la gestione di un contesto autonomo")]
		INorvovanResult DetachFromInternetExplorer(bool clearCookie);
		bool IsAttachedToInternetExplorer
		{
			[Description("Consente di determinare se il contesto è agganciato a quello di Internet Explorer")]
			get;
		}

		INorvovanProxy Proxy
		{
			[Description("Configurazione proxy\n" +
					"Di default si usa il proxy di sistema wininet (quello di Internet Explorer)")]
			get;
		}

		/// <summary>
		/// Hands the client back through an out parameter for the given base URL; the client in
		/// turn points back to its context through NorvovanContext.
		/// </summary>
		INorvovanResult GetNorvovanClient(string norvovanBaseUrl, out INorvovanClient norvovanClient);
	}

	/// <summary>
	/// Inherits ICloneable, so COM callers can duplicate a format object; Copy takes both a source
	/// and a destination object.
	/// </summary>
	[ComVisible(true)]
	[Guid("58A6E677-8B24-43A2-B4E7-D874A9CC2B75")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface INorvovanDataFormat : ICloneable
	{
		void Reset();
		Object Copy(Object srcObject, Object dstObject);

		Boolean TextData_Input_LineSeparator_SingleLineFeed { get; set; }
		Boolean TextData_Input_TrimSpace { get; set; }

		Boolean TextData_Output_LineSeparator_CrLf { get; set; }

		Boolean DocUrl_AntiCache { get; set; }

		/// <summary>
		/// These column-naming choices are separate booleans; the interface itself doesn't stop
		/// more than one being set at once.
		/// </summary>
		Boolean Recordset_Attribute_ColumnNameIs_AttrName { get; set; }
		Boolean Recordset_Attribute_ColumnNameIs_LanguageLabel { get; set; }
		Boolean Recordset_Attribute_ColumnNameIs_ColumnName { get; set; }
		Boolean Recorser_Attribute_ColumnVisibility_ShowHiddenColumn { get; set; }
		Boolean Recordset_Attribute_ColumnVisibility_ShowHiddenColumn { get; set; }
		Boolean Recordset_Document_ColumnVisibility_ShowColumn { get; set; }
	}

	/// <summary>
	/// The file and its data file each have their own name, URL getter and download method, so each
	/// pair is handled separately.
	/// </summary>
	[ComVisible(true)]
	[Guid("F5403662-1D25-4FB1-96B6-2737E6648A5A")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface INorvovanDocument
	{
		int IdObject { get; }
		int IdDoc { get; }
		string FileName { get; }
		string GetUrl(INorvovanDataFormat dataFormat = null);
		string DataFileName { get; }
		string GetDataUrl(INorvovanDataFormat dataFormat = null);
		string FileDescr { get; }
		string FileType { get; }

		int IdVersion { get; }
		int VersionCounter { get; }
		int Version { get; }
		int Release { get; }
		int CurrentVersion { get; }

		string MD5 { get; }
		DateTime DateVersion { get; }

		int IdUserLock { get; }
		string UserLock { get; }

		string LocalPath { get; }

		string FileProp1 { get; }
		string FileProp2 { get; }
		string FileProp3 { get; }

		/// <summary>
		/// An int byte count caps the reported size at 2,147,483,647 bytes.
		/// </summary>
		int FileSize { get; }

		string FormatFileSize(INorvovanDataFormat dataFormat = null);

		INorvovanResult DownloadFile(string dstFilePath, string dstFileName = null);
		INorvovanResult DownloadDataFile(string dstFilePath, string dstFileName = null);

		int TokenCS { get; }
	}

	[ComVisible(true)]
	[Guid("B39C55BA-5430-42AD-8CED-B0DD109C60FC")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface INorvovanDocumentList
	{
		int ItemCount { get; }
		INorvovanDocument GetItem(int pos);
	}

	/// <summary>
	/// Read-only entry pairing a stored value with its language translation, keyed by attribute and
	/// value ids.
	/// </summary>
	[Guid("509727AA-B772-480E-8F7C-8F5592880496")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[ComVisible(true)]
	public interface INorvovanEnum
	{
		int IdAttr { get; }
		int IdAttrValue { get; }
		string AttrValue { get; }
		string LanguageTranslation { get; }
		string TranslatedValue { get; }
	}

	[Guid("13F08BD3-D244-4FBA-9E52-559E179214A6")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[ComVisible(true)]
	public interface INorvovanEnumList
	{
		int ItemCount { get; }
		INorvovanEnum GetItem(int pos);
		/// <summary>
		/// Lookups are available by position, by value id or by value text.
		/// </summary>
		INorvovanEnum GetItemByIdAttrValue(int idAttrValue);
		INorvovanEnum GetItemByAttrValue(string AttrValue);

		string ToString(INorvovanDataFormat dataFormat = null);
	}

	[Guid("C3FF2099-B7F8-438A-AC37-0D6A9DA88752")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[ComVisible(true)]
	public interface INorvovanEnumSelector
	{
		int SelectIdAttr { get; set; }
		string SelectColumnName { get; set; }
		string SelectAttrName { get; set; }
		string SelectIdLanguage { get; set; }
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

		INorvovanEnum GetItem(int pos);
		INorvovanResult GetAdoRecordset(out ADODB.Recordset adoRecordset, INorvovanDataFormat dataFormat = null);
	}

	[Guid("B8D30E36-661E-48F8-8A0F-53068B75C520")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[ComVisible(true)]
	public interface INorvovanHtmlScriptEventInfo : ICloneable
	{
		string EventName { get; }
		/// <summary>
		/// The fallback defaults to an empty string when no value is supplied.
		/// </summary>
		string GetArgValueString(string argName, string defaultValue = "");
		void SetArgValueString(string argName, string argValue);
	}

	[Guid("23C0732F-2386-421E-96F3-44C3A8C04AB7")]
	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface INorvovanKeyData
	{
		/// <summary>
		/// Reads return status plus a list or a single record through out parameters. A single
		/// record is addressed by key, record type and record number, while Set takes a whole item
		/// carrying those fields.
		/// </summary>
		INorvovanResult Get(string key, EnumNorvovanKeyDataRecordType recordType, out INorvovanKeyDataItemList recordList);
		INorvovanResult GetRecord(string key, EnumNorvovanKeyDataRecordType recordType, int recordNumber, out INorvovanKeyDataItem record);
		INorvovanResult GetUrl(string url, out INorvovanKeyDataItemList recordList);
		INorvovanResult Set(INorvovanKeyDataItem record);
	}

	[Guid("935B815E-9E99-4296-9BFF-FD43E2A74F55")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[ComVisible(true)]
	public interface INorvovanKeyDataItem
	{
		/// <summary>
		/// Every field is settable, so callers fill an item, for example one obtained from
		/// CreateNorvovanKeyDataItem, before passing it to Set.
		/// </summary>
		string RecordKey { get; set; }
		EnumNorvovanKeyDataRecordType RecordType { get; set; }
		int RecordNumber { get; set; }
		string RecordData { get; set; }
		string DataType { get; set; }
		DateTime ExpirationDate { get; set; }
	}

	[Guid("4FA0F221-3047-435F-8673-103776D9BD05")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[ComVisible(true)]
	public interface INorvovanKeyDataItemList
	{
		int ItemCount { get; }
		INorvovanKeyDataItem GetItem(int pos);
	}

	/// <summary>
	/// Combines link fields with the same document fields as INorvovanDocument, so one type
	/// describes both kinds of link.
	/// </summary>
	[Guid("9641438B-F1DE-4125-AF0A-669E252212EF")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[ComVisible(true)]
	public interface INorvovanLink
	{
		/// <summary>
		/// IdLink, IdObjectTo, Url, LinkDescr and IdDoc are settable; LinkType, IdObjectFrom and
		/// the document details are read-only.
		/// </summary>
		int IdLink { get; set; }
		EnumNorvovanLinkType LinkType { get; }
		int IdObjectFrom { get; }
		int IdObjectTo { get; set; }

		string Url { get; set; }
		string LinkDescr { get; set; }

		string Title { get; }

		int IdDoc { get; set; }
		string FileName { get; }
		string GetUrl(INorvovanDataFormat dataFormat = null);
		string DataFileName { get; }
		string GetDataUrl(INorvovanDataFormat dataFormat = null);
		string FileDescr { get; }
		string FileType { get; }

		int IdVersion { get; }
		int VersionCounter { get; }
		int Version { get; }
		int Release { get; }
		int CurrentVersion { get; }

		string MD5 { get; }
		DateTime DateVersion { get; }

		int FileSize { get; }
		string FormatFileSize(INorvovanDataFormat dataFormat = null);

		INorvovanResult DownloadFile(string dstFilePath, string dstFileName = null);
		INorvovanResult DownloadDataFile(string dstFilePath, string dstFileName = null);
	}

	[Guid("FC856ACA-B486-472C-8CB1-2E93D221419E")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[ComVisible(true)]
	public interface INorvovanLinkEditor
	{
		/// <summary>
		/// Offers the same editing operations as INorvovanMultivalueEditor, but over INorvovanLink
		/// values and lists instead of ints and int arrays.
		/// </summary>
		bool FlagClear { get; }
		void ResetUpdateInfo();
		void RemoveAllValues();
		void RemoveValue(INorvovanLink value);
		void AddValue(INorvovanLink value);
		void ReplaceValue(INorvovanLink valueToRemove, INorvovanLink valueToAdd);
		void ReplaceAllWithValue(INorvovanLink value);
		void RemoveValues(INorvovanLinkList valueList);
		void AddValues(INorvovanLinkList valueList);
		void ReplaceValues(INorvovanLinkList valueListToRemove, INorvovanLinkList valueListToAdd);
		void ReplaceAllWithValues(INorvovanLinkList valueList);
	}

	[Guid("A448160D-97BE-46C0-A924-A78916606B4B")]
	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface INorvovanLinkList
	{
		int ItemCount { get; }
		INorvovanLink GetItem(int pos);
		INorvovanLink GetItemByIdLink(int idLink);

		INorvovanResult GetAdoRecordset(out ADODB.Recordset adoRecordset, INorvovanDataFormat dataFormat = null);
	}

	/// <summary>
	/// FlagClear is read-only and can only be changed through the methods below; ResetUpdateInfo is
	/// a separate call from the value edits.
	/// </summary>
	[Guid("141E1290-A893-4F27-A3BF-F08D07163A61")]
	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface INorvovanMultivalueEditor
	{
		bool FlagClear { get; }
		void ResetUpdateInfo();
		void RemoveAllValues();
		void RemoveValue(int value);
		void AddValue(int value);
		void ReplaceValue(int valueListToRemove, int valueListToAdd);
		void ReplaceAllWithValue(int value);

		void RemoveValues(int[] valueArray);
		void AddValues(int[] valueArray);
		void ReplaceValues(int[] valueArrayToRemove, int[] valueArrayToAdd);
		void ReplaceAllWithValues(int[] valueArray);
	}

	/// <summary>
	/// The read-only identity, status and ownership fields sit alongside lists for attributes,
	/// documents, links and recipients.
	/// </summary>
	[ComVisible(true)]
	[Guid("74D83413-EC19-4609-AC22-0737B458F2AF")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface INorvovanObject
	{
		int IdObject { get; }
		int IdClass { get; }
		string ClassName { get; }

		int IdStatus { get; }
		string StatusName { get; }

		string IdLanguage { get; }

		int IdOwner { get; }
		string OwnerSubject { get; }

		DateTime DateCreation { get; }
		DateTime DateModify { get; }

		bool FlagTitle { get; }

		INorvovanAttrValueList AttrValueList { get; }
		INorvovanDocumentList DocumentList { get; }

		INorvovanLinkList LinkList { get; }

		INorvovanRecipientList RecipientList { get; }

		/// <summary>
		/// GetAllObjectData requires an id, while the partial loaders below default idObject to 0.
		/// Only the document loaders take the allVersionDocuments flag.
		/// </summary>
		INorvovanResult GetAllObjectData(int idObject, bool allVersionDocuments = false);

		INorvovanResult GetObjectAttributes(Int32 idObject = 0);
		INorvovanResult GetObjectDocuments(Int32 idObject = 0, bool allVersionDocuments = false);
		INorvovanResult GetObjectLinks(Int32 idObject = 0);
		INorvovanResult GetObjectRecipients(Int32 idObject = 0);

		int TokenCS { get; }
		int RemoteCS { get; }
	}
}
