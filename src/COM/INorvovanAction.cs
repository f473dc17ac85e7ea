/*
 * Declares the COM-visible types of the Norvovan client: a read-only dual interface describing an
 * action, and the enums that COM callers and .NET code share for data types, extra modules, return
 * codes, file types, flags, HTML data formats, record types, link and upload modes and proxy
 * choice. None of these types holds state or behavior. Their numeric values are what crosses the
 * COM boundary, so a published value must keep its number. Several enums also carry EnumAttrValue
 * or Description attributes, which attach a string to each member alongside its number.
 */
using System;
using System.Runtime.InteropServices;

using BririTec.NET;

namespace BririTec.COM
{
    /// <summary>
    /// As a dual interface, it can be called through the vtable or through IDispatch. The fixed
    /// GUID identifies it to registered clients, and vtable slots follow declaration order.
    /// Changing the GUID or reordering members therefore breaks already-compiled callers, so new
    /// members belong at the end.
    /// </summary>
    [System.Runtime.InteropServices.InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [ComVisible(true)]
    [GuidAttribute("A166067C-B316-4312-8B58-697A4A7F47AE")]
    public interface INorvovanAction
    {
        /// <summary>
        /// Every member is a getter only, so COM callers can read an action but never change it
        /// through this interface.
        /// </summary>
        int IdAction
        {
            get;
        }
        string ActionName
        {
            get;
        }
        string ActionDescr
        {
            get;
        }
        /// <summary>
        /// The From and To members come in pairs: an integer id and a name for each of the two
        /// statuses.
        /// </summary>
        int IdStatusFrom
        {
            get;
        }
        string StatusNameFrom
        {
            get;
        }
        int IdStatusTo
        {
            get;
        }
        string StatusNameTo
        {
            get;
        }
        int IdWorkflow
        {
            get;
        }
    }
}


namespace BririTec.COM
{
    /// <summary>
    /// Unknown is 0, so an unset field reads as Unknown. Values 1 to 7 are contiguous, but
    /// ObjectListType jumps to 20, so code must not treat the range as dense or derive a type by
    /// arithmetic.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public enum EnumNorvovanDataType : int
    {
        [ComAliasName("EnumNorvovanDataType.Undefined")]
        Unknown = 0,
        [ComAliasName("BririTec.EnumNorvovanDataType.BooleanType")]
        BooleanType = 1,
        DateTimeType = 2,
        IntegerType = 3,
        DecimalType = 4,
        ShortTextType = 5,
        LongTextType = 6,
        EnumListType = 7,
        ObjectListType = 20
    }


    /// <summary>
    /// Values are explicit, 0 to 3; COM callers pass these integers to name a module, so they must
    /// not be renumbered.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public enum EnumNorvovanExtraModule : int
    {
        Barcode = 0,
        ConservazioneSostitutiva = 1,
        Storicizzazione = 2,
        BririTec = 3,
    }


    /// <summary>
    /// Codes fall into bands: 0 is Ok, 10001 to 10010 are warnings, 20001 onward are errors, and
    /// 30000 is Exception. A caller can classify a code by range; for example,
    /// Warning_DownloadFileSizeMismatch = 10000 + 10 = 10010 is at least Warning and below Error.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public enum EnumNorvovanReturnCode
    {
        Ok = 0,

        Warning = 10000,
        /// <summary>
        /// Offsets are written explicitly, so a new warning takes the next free offset, 11 (10011),
        /// without renumbering existing codes.
        /// </summary>
        Warning_UserAlreadyConnected = (Warning + 1),
        Warning_LogoutFailure = (Warning + 2),
        Warning_MultipleAttributeAssignment = (Warning + 3),
        Warning_ShortTextTypeOverflow = (Warning + 4),
        Warning_DocumentUnlock = (Warning + 5),
        Warning_FileNotDeleted = (Warning + 6),
        Warning_WhileUploading = (Warning + 7),
        Warning_NoFileToUpload = (Warning + 8),
        Warning_ObjectNotDeleted = (Warning + 9),
        Warning_DownloadFileSizeMismatch = (Warning + 10),

        Error = 20000,
        /// <summary>
        /// Error codes run contiguously from Error + 1 (20001) to Error + 35 (20035,
        /// Error_ObjectNotDeleted).
        /// </summary>
        Error_OperationAborted = (Error + 1),
        Error_ExtraModuleNotEnabled = (Error + 2),
        Error_InternalException = (Error + 3),

        Error_InvalidNorvovanContext = (Error + 4),
        Error_InvalidNorvovanClient = (Error + 5),
        Error_InvalidNorvovanBaseUrl = (Error + 6),
        Error_UnspecifiedNorvovanBaseUrl = (Error + 7),

        Error_InvalidUrl = (Error + 8),
        Error_OperationNotImplemented = (Error + 9),
        Error_ServerError = (Error + 10),
        Error_ServerCommunicationRequestError = (Error + 11),
        Error_ServerCommunicationResponseError = (Error + 12),

        Error_RequiredParameter = (Error + 13),
        Error_InvalidParameter = (Error + 14),
        Error_InvalidMultivalueParameter = (Error + 15),
        Error_InvalidParameters = (Error + 16),

        Error_UnspecifiedAttribute = (Error + 17),
        Error_InvalidServerResponse = (Error + 18),

        Error_LoginFailure = (Error + 19),
        Error_LogoutFailure = (Error + 20),
        Error_UserNotAuthenticated = (Error + 21),
        Error_NoMoreUsersSlotAvailable = (Error + 22),
        Error_AccessDenied = (Error + 23),

        Error_ShortTextTypeOverflow = (Error + 24),
        Error_InvalidOperationDuringFileUpload = (Error + 25),
        Error_DocumentUnlock = (Error + 26),
        Error_FileNotDeleted = (Error + 27),
        Error_FileSizeLimitExceeded = (Error + 28),
        Error_FileNotFound = (Error + 29),
        Error_FileOpenFailure = (Error + 30),
        Error_FileToUploadIsEmpty = (Error + 31),
        Error_FileNotUploaded = (Error + 32),
        Error_WhileUploading = (Error + 33),
        Error_ObjectNotFound = (Error + 34),
        Error_ObjectNotDeleted = (Error + 35),

        Exception = 30000,
        /// <summary>
        /// Though listed after Exception, these three take the literal values 20036 to 20038,
        /// continuing the error band right after Error + 35. A range test therefore puts them among
        /// the errors, not with Exception.
        /// </summary>
        Error_LoginRemoteSecurityToken = 20036,
        Error_InvalidData = 20037,
        Error_DataNotFound = 20038
    }
}


namespace BririTec.COM
{
    /// <summary>
    /// Each member pairs its integer, which is what COM sees, with an EnumAttrValue string that
    /// code reading the attribute can use.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public enum EnumNorvovanFileType : int
    {
        [Helpers.EnumAttrValue("file")]
        File = 0,
        [Helpers.EnumAttrValue("image")]
        Image = 1,
        [Helpers.EnumAttrValue("home")]
        Home = 2,
        [Helpers.EnumAttrValue("thumb")]
        Thumb = 3,
        [Helpers.EnumAttrValue("preview")]
        Preview = 4,
        [Helpers.EnumAttrValue("video")]
        Video = 5,
        [Helpers.EnumAttrValue("other")]
        Other = 6,
        [Helpers.EnumAttrValue("pi_primario")]
        PI_Primary = 7,
        [Helpers.EnumAttrValue("pi_segnatura")]
        PI_Segnature = 8,
        [Helpers.EnumAttrValue("attachment")]
        Attachment = 9,
        [Helpers.EnumAttrValue("original")]
        Original = 10,
        [Helpers.EnumAttrValue("tosign")]
        Tosign = 11,
        [Helpers.EnumAttrValue("signed")]
        Signed = 12,
        [Helpers.EnumAttrValue("stamped")]
        Stamped = 13,
        [Helpers.EnumAttrValue("stamped_signed")]
        Stamped_Signed = 14,
    }


    /// <summary>
    /// Members have no explicit values, so C# numbers them from 0: NotRequired = 0 through
    /// FullyConfirmed = 3. Reordering members changes the numbers COM callers see.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public enum EnumNorvovanFlagConfirm
    {
        NotRequired,
        NotConfirmed,
        PartiallyConfirmed,
        FullyConfirmed
    }


    /// <summary>
    /// By declaration order Disabled is 0 and Enabled is 1, so a zero-initialized field reads as
    /// Disabled.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public enum EnumNorvovanFlagEnable
    {
        Disabled,
        Enabled,
    }


    [System.Runtime.InteropServices.ComVisible(true)]
    public enum EnumNorvovanFlagFeedback
    {
        NotRequired,
        RequiredNotConfirmed,
        RequiredPartiallyConfirmed,
        RequiredFullyConfirmed
    }


    /// <summary>
    /// Starts at 1, so no member has the value 0, and a default or unset value names no subject
    /// kind.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public enum EnumNorvovanFlagSubject
    {
        User = 1,
        Group = 2,
        Role = 3
    }


    /// <summary>
    /// Normal is 0, so a default value is a normal element; the Description attributes hold the
    /// display text for the enum and each level.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.ComponentModel.Description("Flag di sistema")]
    public enum EnumNorvovanFlagSystem
    {
        [System.ComponentModel.Description("Elemento normale")]
        Normal = 0,
        [System.ComponentModel.Description("Elemento di sistema (per soggetti, classi, attributi, ecc. indica che non può essere cancellato o modificato)")]
        System = 1,
        [System.ComponentModel.Description("Elemento di sistema speciale (per gli attributi previene la duplicazione del valore in caso di duplicazione di pubblicazioni)")]
        SystemSpecial = 2
    }


    /// <summary>
    /// Auto is -1, below NotUsed (0) and Used (1), so a check such as value &gt; 0 selects only
    /// Used.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public enum EnumNorvovanFlagTitle
    {
        Auto = -1,
        NotUsed = 0,
        Used = 1,
    }


    /// <summary>
    /// Unknown = 0 has no EnumAttrValue string, while every other member, 1 to 21, has one.
    /// SelectSingle's string is SELECT_SIMPLE rather than a spelling of its member name, so lookups
    /// must go by the attribute.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public enum EnumNorvovanHtmlDataFormat
    {
        Unknown = 0,

        [Helpers.EnumAttrValue("BOOLEAN_RADIOBUTTON")]
        BooleanRadiobutton = 1,
        [Helpers.EnumAttrValue("DATE_SIMPLE")]
        DateSimple = 2,
        [Helpers.EnumAttrValue("TIME_SIMPLE")]
        TimeSimple = 3,
        [Helpers.EnumAttrValue("DATETIME_SIMPLE")]
        DateTimeSimple = 4,
        [Helpers.EnumAttrValue("DATE_RANGE")]
        DateRange = 5,
        [Helpers.EnumAttrValue("TIME_RANGE")]
        TimeRange = 6,
        [Helpers.EnumAttrValue("DATETIME_RANGE")]
        DateTimeRange = 7,

        [Helpers.EnumAttrValue("TEXT_SIMPLE")]
        TextSimple = 8,
        [Helpers.EnumAttrValue("TEXT_RANGE")]
        TextRange = 9,
        [Helpers.EnumAttrValue("TEXT_SIMPLE_IMPORT")]
        TextSimpleImport = 10,
        [Helpers.EnumAttrValue("TEXT_CONTAINS")]
        TextContains = 11,
        [Helpers.EnumAttrValue("TEXT_AREA")]
        TextArea = 12,
        [Helpers.EnumAttrValue("TEXT_HTML")]
        TextHTML = 13,
        [Helpers.EnumAttrValue("TEXT_XHTML")]
        TextXHTML = 14,

        [Helpers.EnumAttrValue("SELECT_EXTERNAL")]
        SelectExternal = 15,
        [Helpers.EnumAttrValue("TEXT_EXTERNAL")]
        TextExternal = 16,

        [Helpers.EnumAttrValue("SELECT_MULTIPLE")]
        SelectMultiple = 17,
        [Helpers.EnumAttrValue("SELECT_SIMPLE")]
        SelectSingle = 18,
        
        [Helpers.EnumAttrValue("SELECT_LINKAGE")]
        SelectLinkage = 19,
        [Helpers.EnumAttrValue("SELECT_LINKAGE_SINGLE")]
        SelectLinkageSingle = 20,
        [Helpers.EnumAttrValue("SELECT_LINKAGE_DETAIL")]
        SelectLinkageDetail = 21,
    }


    /// <summary>
    /// The tens digit gives the direction (10s request, 20s response) and the units digit the kind:
    /// 0 complete, 1 partial, 2 end of a partial sequence. For example, ResponsePartialEnd = 22 is
    /// the response counterpart of RequestPartialEnd = 12, ten apart.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public enum EnumNorvovanKeyDataRecordType : int
    {
        Unknown = 0,

        RequestComplete = 10,
        RequestPartial = 11,
        RequestPartialEnd = 12,

        ResponseComplete = 20,
        ResponsePartial = 21,
        ResponsePartialEnd = 22
    }


    /// <summary>
    /// Values start at 102, so a zero value matches no member.
    /// </summary>
    [System.ComponentModel.Description("Tipo di link tra pubblicazione e catalogo")]
    [System.Runtime.InteropServices.ComVisible(true)]
    public enum EnumNorvovanTreeNodeLinkType
    {
        [System.ComponentModel.Description("Pubblicazione inserita come elemento nella cartella del catalogo")]
        Elemento = 102,
        [System.ComponentModel.Description("Pubblicazione inserita come modello nella cartella del catalogo")]
        Modello = 103,
    }


    [System.Runtime.InteropServices.ComVisible(true)]
    public enum EnumNorvovanUploadAllowDuplicate
    {
        Auto = -1,
        AppendWhenDifferent = 0,
        AppendAlways = 1,
        AppendAsNewVersion = 2,
        AppendAsNewCurrentVersion = 3,
        ReplaceAlways = 4,
    }


    [System.Runtime.InteropServices.ComVisible(true)]
    public enum EnumNorvovanUploadType
    {
        Append = 0,
        OverrideFileOnly = 1,
        OverrideFileAndVersion = 2,
        NewVersion = 3,
        RestoreFile = 4,
        BarcodeUpload = 10,
    }


    [System.ComponentModel.Description("Tipo di link tra pubblicazioni")]
    [System.Runtime.InteropServices.ComVisible(true)]
    public enum EnumNorvovanLinkType
    {
        [System.ComponentModel.Description("Link interno tra pubblicazioni")]
        Internal = 0,
        [System.ComponentModel.Description("Link esterno specificato da Url")]
        External = 1,
        [System.ComponentModel.Description("Link al documento di una pubblicazione")]
        Document = 2,
    }


    [System.Runtime.InteropServices.ComVisible(true)]
    public enum EnumNorvovanProxyType
    {
        NoProxy,
        SystemProxy,
        CustomProxy,
    }
}
