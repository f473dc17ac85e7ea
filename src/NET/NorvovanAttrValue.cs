using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;

using BririTec.Core;
using BririTec.COM;

namespace BririTec.NET
{
    /// <summary>
    /// NorvovanAttrValue
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(BririTec.COM.INorvovanAttrValue))]
    [Guid("7F68A2E1-980E-4D15-ABC5-3111F342967C")]
    public class NorvovanAttrValue : Core.NorvovanBase, COM.INorvovanAttrValue
    {
        #region Constructors

        internal NorvovanAttrValue(NorvovanContext norvovanContext, NorvovanClient norvovanClient)
            : base(norvovanContext, norvovanClient)
        {
        }

        #endregion

        #region COM.INorvovanAttrValue

        // - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - 
        // Object's attributes from DataTable
        // - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - 

        #region Properties

        internal int idAttr;
        /// <summary>
        /// Attribute proerty ID (or 0 if not set)
        /// </summary>
        public int IdAttr
        {
            get
            {
                return this.idAttr;
            }
        }

        internal string attrName = "";
        /// <summary>
        /// Attribute name (as defined in the object's metadata)
        /// </summary>
        public string AttrName
        {
            get
            {
                return this.attrName;
            }
        }

        internal string columnName = "";
        /// <summary>
        /// "SQLSERVER" database column name used internally (as defined in the object's metadata in "Database" section)
        /// </summary>
        public string ColumnName
        {
            get
            {
                return this.columnName;
            }
        }

        internal EnumNorvovanDataType dataType;
        /// <summary>
        /// Type of the attribute
        /// </summary>
        public EnumNorvovanDataType DataType
        {
            get
            {
                return this.dataType;
            }
        }

        internal bool required = false;
        /// <summary>
        /// True on required attributes
        /// </summary>
        public bool Required
        {
            get
            {
                return this.required;
            }
        }

        internal bool readOnly = false;
        /// <summary>
        /// True on read-only attributes (i.e. Ownership attributes in UserProfile)
        /// </summary>
        public bool ReadOnly
        {
            get
            {
                return this.readOnly;
            }
        }

        internal bool hidden = false;
        /// <summary>
        /// True on hidden attributes (i.e. "PasswordLocked" in UserProfile)
        /// </summary>
        public bool Hidden
        {
            get
            {
                return this.hidden;
            }
        }

        internal EnumNorvovanHtmlDataFormat htmlDataFormat;
        /// <summary>
        /// If set, gives instructions on how the data should be formatted as an HTML input control
        /// </summary>
        public EnumNorvovanHtmlDataFormat HtmlDataFormat
        {
            get
            {
                return this.htmlDataFormat;
            }
        }

        internal string htmlDataFormatSize = "";
        /// <summary>
        /// If set, gives instructions on how the data should be formatted as an HTML input control (size attribute)
        /// </summary>
        public string HtmlDataFormatSize
        {
            get
            {
                return this.htmlDataFormatSize;
            }
        }

        internal object originalValue;
        /// <summary>
        /// Original "raw" value as read from the database (can be null)
        /// </summary>
        [BrowsableAttribute(false)]
        public object OriginalValue
        {
            get
            {
                return this.originalValue;
            }
        }

        internal object parsedValue;
        /// <summary>
        /// Result of the parsing from the original value (Empty string if NULL or Undefined DataType)
        /// </summary>
        [BrowsableAttribute(false)]
        public object ParsedValue
        {
            get
            {
                return this.parsedValue;
            }
        }

        /// <summary>
        /// True if the value is NULL
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                // parsedValue stays null for a null or "" input, for an unknown data type and
                // after any failed conversion in SetValue, so all of these count as empty.
                if (this.parsedValue == null)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// True if the type is EnumNorvovanDataType.Undefined or both ColumnName and AttrName are empty
        /// </summary>
        public bool IsUndefined
        {
            get
            {
                // Either test alone makes the attribute undefined. Names made only of white space
                // count as missing.
                if (this.DataType == EnumNorvovanDataType.Unknown)
                {
                    return true;
                }
                if (String.IsNullOrWhiteSpace(this.columnName) && String.IsNullOrWhiteSpace(this.attrName))
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// True if the value is NULL or Undefined DataType
        /// </summary>
        public bool IsEmptyOrUndefined
        {
            get
            {
                return (this.IsEmpty || this.IsUndefined);
            }
        }

        #endregion

        #region Parsers

        /// <summary>
        /// Converts the valus as Variant type: [Boolean] as Int16 (VBScript and JScript know only this subtype of integers);
        /// [Decimal] as Double; [EnumList] as string with IDs (EnumList are multi-valued); [ObjectList] as string with associated objects (same); otherwise as Variant
        /// </summary>
        /// <param name="defaultValue">Returned if the value is NULL or the attribute is Undefined</param>
        /// <param name="dataFormat">TextData settings</param>
        /// <returns>Returns the value if it can be converted to a Variant, otherwise returns defaultValue</returns>
        public object ToVariant(
            object defaultValue = null,
            INorvovanDataFormat dataFormat = null
            )
        {
            if (this.IsEmptyOrUndefined)
            {
                return defaultValue;
            }
            if (dataFormat == null)
            {
                dataFormat = norvovanClient.Default_NorvovanDataFormat;
            }

            try
            {
                // Only strings are changed; every other parsed value, lists and booleans included,
                // is returned as stored. Example: "a\nb" becomes "a\r\nb" when
                // TextData_Output_LineSeparator_CrLf is set.
                if (this.parsedValue.GetType().Name == "String")
                {
                    // Converts "Line breaks" from (native) "LF" to (target) "CrLf"

                    String val = (String)this.parsedValue;
                    if (!String.IsNullOrWhiteSpace(val) && dataFormat.TextData_Output_LineSeparator_CrLf)
                    {
                        val = val.Replace("\n", "\r\n");
                    }
                    return val;
                }
            }
            catch
            {
                // Nothing to do
            }
            return this.parsedValue;

        }

        /// <summary>
        /// Converts the valus as Boolean type
        /// </summary>
        /// <param name="defaultValue">Returned if the value is NULL, the attribute is Undefined or can't be parsed into the required data type</param>
        /// <param name="dataFormat">TextData settings</param>
        /// <returns>Returns the value if it can be parsed to the required type, otherwise returns defaultValue</returns>
        public bool ToBoolean(
            Boolean defaultValue = false,
            INorvovanDataFormat dataFormat = null
            )
        {
            // The cast cannot fail, because with a non-null defaultValue the nullable overload
            // never returns null.
            return (bool)this.ToNullableBoolean(defaultValue, dataFormat);
        }

        /// <summary>
        /// Converts the valus as Boolean type
        /// </summary>
        /// <param name="defaultValue">Returned if the value is NULL, the attribute is Undefined or can't be parsed into the required data type</param>
        /// <param name="dataFormat">TextData settings</param>
        /// <returns>Returns the value if it can be parsed to the required type, otherwise returns defaultValue</returns>
        [ComVisible(false)]
        public Boolean? ToNullableBoolean(
            Boolean? defaultValue = null,
            INorvovanDataFormat dataFormat = null
            )
        {
            if (this.IsEmptyOrUndefined)
            {
                return defaultValue;
            }
            if (dataFormat == null)
            {
                dataFormat = norvovanClient.Default_NorvovanDataFormat;
            }

            try
            {
                // dataFormat is resolved but not read by the conversion. A text value must be
                // "True" or "False", in any case; "1" throws and yields defaultValue. A number
                // gives true when it is not zero.
                return Convert.ToBoolean(this.parsedValue, CultureInfo.InvariantCulture);               
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Converts the valus as Int32 type
        /// </summary>
        /// <param name="defaultValue">Returned if the value is NULL, the attribute is Undefined or can't be parsed into the required data type</param>
        /// <param name="dataFormat">TextData settings</param>
        /// <returns>Returns the value if it can be parsed to the required type, otherwise returns defaultValue</returns>
        public Int32 ToInt32(
            Int32 defaultValue = 0,
            INorvovanDataFormat dataFormat = null
            )
        {
            // The cast cannot fail, because with a non-null defaultValue the nullable overload
            // never returns null.
            return (Int32)this.ToNullableInt32(defaultValue, dataFormat);
        }

        /// <summary>
        /// Converts the valus as Int32 type
        /// </summary>
        /// <param name="defaultValue">Returned if the value is NULL, the attribute is Undefined or can't be parsed into the required data type</param>
        /// <param name="dataFormat">TextData settings</param>
        /// <returns>Returns the value if it can be parsed to the required type, otherwise returns defaultValue</returns>
        [ComVisible(false)]
        public Int32? ToNullableInt32(
            Int32? defaultValue = null,
            INorvovanDataFormat dataFormat = null
            )
        {
            if (this.IsEmptyOrUndefined)
            {
                return defaultValue;
            }
            if (dataFormat == null)
            {
                dataFormat = norvovanClient.Default_NorvovanDataFormat;
            }

            try
            {
                // A double is rounded to the nearest integer with halves to even, so 2.5 gives 2
                // and 3.5 gives 4. Values outside the Int32 range, and text such as "1.5", fall
                // back to defaultValue.
                return Convert.ToInt32(this.parsedValue, CultureInfo.InvariantCulture);
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Converts the valus as Double type. If defaultValue is not set (defaulting to 0), you may need to reference this class as Object to test the return type
        /// </summary>
        /// <param name="defaultValue">Returned if the value is NULL, the attribute is Undefined or can't be parsed into the required data type</param>
        /// <param name="dataFormat">TextData settings</param>
        /// <returns>Returns the value if it can be parsed to the required type, otherwise returns defaultValue</returns>
        public Double ToDouble(
            Double defaultValue = 0d,
            INorvovanDataFormat dataFormat = null
            )
        {
            // dataFormat is not passed on, so the client default is used. The conversion does not
            // read it in either case.
            return (Double)this.ToNullableDouble(defaultValue, null);
        }

        /// <summary>
        /// Converts the valus as Double type. If defaultValue is not set (defaulting to null), you may need to reference this class as Object to test the return type
        /// </summary>
        /// <param name="defaultValue">Returned if the value is NULL, the attribute is Undefined or can't be parsed into the required data type</param>
        /// <param name="dataFormat">TextData settings</param>
        /// <returns>Returns the value if it can be parsed to the required type, otherwise returns defaultValue</returns>
        [ComVisible(false)]
        public double? ToNullableDouble(
            Double? defaultValue = null,
            INorvovanDataFormat dataFormat = null
            )
        {
            if (this.IsEmptyOrUndefined)
            {
                return defaultValue;
            }
            if (dataFormat == null)
            {
                dataFormat = norvovanClient.Default_NorvovanDataFormat;
            }

            try
            {
                // A DateTime or non-numeric text cannot be converted and yields defaultValue.
                return Convert.ToDouble(this.parsedValue, CultureInfo.InvariantCulture);
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Converts the valus as DateTime type
        /// </summary>
        /// <param name="dataFormat">TextData settings</param>
        /// <returns>Returns the value if it can be parsed to the required type, otherwise returns the client's empty DateTime</returns>
        public DateTime ToDateTime(
            INorvovanDataFormat dataFormat = null
            )
        {
            // dataFormat is not used. An empty or failed value returns
            // NorvovanClient.Empty_DateTime, so the cast below never meets null.
            var tempEmptyDateTime = this.NorvovanClient.Empty_DateTime;
            return (DateTime)this.ToNullableDateTime(tempEmptyDateTime);
        }

        /// <summary>
        /// Converts the valus as DateTime type
        /// </summary>
        /// <param name="defaultValue">Returned if the value is NULL, the attribute is Undefined or can't be parsed into the required data type</param>
        /// <returns>Returns the value if it can be parsed to the required type, otherwise returns defaultValue</returns>
        [ComVisible(false)]
        public DateTime? ToNullableDateTime(
            DateTime? defaultValue = null
            )
        {
            if (this.IsEmptyOrUndefined)
            {
                return defaultValue;
            }

            try
            {
                return Convert.ToDateTime(this.parsedValue, CultureInfo.InvariantCulture);
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Converts the attribute into an INorvovanEnumList collection. It works when DataType is EnumListType. Returns null in any other case
        /// </summary>
        /// <returns>Returns the INorvovanEnumList interface if the attribute is an instance of the INorvovanEnumList class, otherwise returns null</returns>
        public INorvovanEnumList ToNorvovanEnumList()
        {
            try
            {
                // A null parsedValue casts to null without an exception. A value of any other type
                // fails the cast and also gives null.
                return (INorvovanEnumList)this.parsedValue;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Converts the attribute into an INorvovanObjectViewList collection. It works when DataType is ObjectListType. Returns null in any other case
        /// </summary>
        /// <returns>Returns the INorvovanObjectViewList interface if the attribute is an instance of the INorvovanObjectViewList class, otherwise returns null</returns>
        public INorvovanObjectViewList ToNorvovanObjectViewList()
        {
            try
            {
                return (INorvovanObjectViewList)this.parsedValue;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Converts the valus as String type
        /// </summary>
        /// <param name="defaultValue">Returned if the value is NULL or the attribute is Undefined. [EnumList] and [ObjectList] will return the fingerprint. Use ToNorvovanEnumList() and ToNorvovanObjectViewList() for treating those datatypes</param>
        /// <param name="dataFormat">TextData settings</param>
        /// <returns>Returns the value as string if it can be parsed to the required type, otherwise returns defaultValue</returns>
        public String ToString(
            String defaultValue = null,
            INorvovanDataFormat dataFormat = null
            )
        {
            // A call with no arguments binds to the parameterless ToString, not to this overload,
            // because C# prefers a candidate that needs no default arguments.
            if (this.IsEmptyOrUndefined)
            {
                return defaultValue;
            }
            if (dataFormat == null)
            {
                dataFormat = norvovanClient.Default_NorvovanDataFormat;
            }

            try
            {
                // Each cast below assumes the type SetValue stores for the same DataType. A
                // mismatch ends in the catch and returns defaultValue.
                switch (this.DataType)
                {
                    case EnumNorvovanDataType.BooleanType:
                        // This matches SetValue, which reads only the string "1" as true.
                        return ((bool)this.parsedValue) ? "1" : "0";
                    case EnumNorvovanDataType.DateTimeType:
                        DateTime dTime = (DateTime)this.parsedValue;
                        // ToLocalTime leaves a Local value unchanged but treats an Unspecified one
                        // as UTC and shifts it. Strings parsed by SetValue come back as Local.
                        dTime = dTime.ToLocalTime();
                        // The format is 24-hour "yyyy-MM-dd HH:mm:ss" with fractions of a second
                        // dropped, 19 characters for a four-digit year.
                        return String.Format("{0:0000}-{1:00}-{2:00} {3:00}:{4:00}:{5:00}", dTime.Year, dTime.Month, dTime.Day, dTime.Hour, dTime.Minute, dTime.Second);
                    case EnumNorvovanDataType.DecimalType:
                        // The invariant culture gives a point as the decimal separator whatever
                        // the regional settings.
                        return ((double)this.parsedValue).ToString(CultureInfo.InvariantCulture.NumberFormat);
                    case EnumNorvovanDataType.IntegerType:
                        return ((int)this.parsedValue).ToString(CultureInfo.InvariantCulture.NumberFormat);
                    case EnumNorvovanDataType.ShortTextType:
                    case EnumNorvovanDataType.LongTextType:
                        String s = (String)this.parsedValue;

                        // Converts "Line breaks" from (native) "LF" to (target) "CrLf"
                        if (!String.IsNullOrWhiteSpace(s) && dataFormat.TextData_Output_LineSeparator_CrLf)
                        {
                            s = s.Replace("\n", "\r\n");
                        }

                        return s;
                    case EnumNorvovanDataType.EnumListType:
                        if (this.parsedValue is NorvovanMultivalueEditor)
                        {
                            NorvovanMultivalueEditor k1 = (NorvovanMultivalueEditor)this.parsedValue;
                            return k1.GetUpdateInfoString();
                        }
                        else if (this.parsedValue is NorvovanEnumList)
                        {
                            // Let's behave gently and reply all the IDs of EnumList
                            NorvovanEnumList k2 = (NorvovanEnumList)this.parsedValue;
                            return k2.ToString(null);
                        }
                        return defaultValue;
                    case EnumNorvovanDataType.ObjectListType:
                        if (this.parsedValue is NorvovanMultivalueEditor)
                        {
                            NorvovanMultivalueEditor k = (NorvovanMultivalueEditor)this.parsedValue;
                            return k.GetUpdateInfoString();
                        }
                        return defaultValue;
                    default:
                        return defaultValue;
                }
            }
            catch
            {
                return defaultValue;
            }
        }

        #endregion

        // - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - 
        // COM Interface
        // - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - 

        /// <summary>
        /// Private method for internal use. Set the Value of an attribute
        /// </summary>
        /// <param name="dataType">Type of the attribute</param>
        /// <param name="columnName">SQLSERVER database column name used internally (meaningful only if the attribute is declared in the "Database" section of the object's metadata)</param>
        /// <param name="attrName">Attribute name (meaningful only if the attribute is declared in the "List" section of the object's metadata)</param>
        /// <param name="value">Raw text as read from the object's metadata (Value attribute) or null</param>
        /// <param name="dataFormat">TextData settings</param>
        /// <returns>A new instance of the INorvovanResult interface (NorvovanResult class)</returns>
        public INorvovanResult SetValue(
            EnumNorvovanDataType dataType,
            String columnName,
            String attrName,
            object value,
            INorvovanDataFormat dataFormat = null
            )
        {
            String nameSpace = "BririTec.NorvovanAttrValue.SetValue()";
            NorvovanResult r = new NorvovanResult();
            
            try
            {
                if (dataFormat == null)
                {
                    dataFormat = norvovanClient.Default_NorvovanDataFormat;
                }

                // Null and "" both store ""; names are not trimmed. A column name without "_" is
                // parsed whole by the TryParse below, and a failed parse leaves IdAttr at 0.
                if (columnName == null || columnName == String.Empty)
                {
                    this.columnName = "";
                }
                else
                {
                    this.columnName = columnName;
                }
                // Dynamic columns are named <type>_<IdAttr>, as "enum_12"; other names give 0.
                int.TryParse(this.columnName.Substring(this.columnName.LastIndexOf('_') + 1), out this.idAttr);

                if (attrName == null || attrName == String.Empty)
                {
                    this.attrName = "";
                }
                else
                {
                    this.attrName = attrName;
                }

                // Type and names are stored before the empty-value check, so an empty value still
                // reports its DataType and names. Clearing parsedValue here stops a failed parse
                // from leaving the previous value behind.
                this.dataType = dataType;
                this.originalValue = value;
                this.parsedValue = null;

                // A null value, or one whose text is "", returns before any conversion and leaves
                // the attribute empty.
                if ((this.originalValue == null) || (this.originalValue.ToString() == ""))
                {
                    return r;
                }
                
                // NorvovanDataFormat
                // --------------

                Type t;

                switch (this.DataType)
                {
                    case EnumNorvovanDataType.BooleanType:

                        t = value.GetType();
                        bool bBoolean;

                        switch (t.Name)
                        {
                            case "String":
                                // Only the exact string "1" is true; "true", "0" and anything else
                                // are false.
                                bBoolean = ((string)value == "1");
                                break;
                            default:
                                // A non-string value goes through Convert.ToBoolean, so a number
                                // is true when it is not zero.
                                bBoolean = Convert.ToBoolean(value);
                                break;
                        }
                        
                        this.parsedValue = bBoolean;
                        break;

                    case EnumNorvovanDataType.DateTimeType:

                        t = value.GetType();
                        DateTime dDateTime;
                        switch (t.Name)
                        {
                            case "String":
                                // Invariant date format, whatever the regional settings
                                dDateTime = DateTime.Parse((string)value, CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeLocal);
                                break;
                            default:
                                // A non-string value such as a DateTime passes through Convert
                                // unchanged.
                                dDateTime = Convert.ToDateTime(value);
                                break;
                        }

                        this.parsedValue = dDateTime;
                        break;

                    case EnumNorvovanDataType.DecimalType:

                        t = value.GetType();
                        double fDouble; // Single
                        switch (t.Name)
                        {
                            case "String":
                                // A point is a decimal separator
                                fDouble = Double.Parse((string)value, CultureInfo.InvariantCulture.NumberFormat);
                                break;
                            default:
                                fDouble = Convert.ToDouble(value);
                                break;
                        }

                        this.parsedValue = fDouble;
                        break;

                    case EnumNorvovanDataType.IntegerType:

                        t = value.GetType();
                        int nInteger;
                        switch (t.Name)
                        {
                            case "String":
                                // A point is a decimal separator
                                nInteger = Int32.Parse((string)value, CultureInfo.InvariantCulture.NumberFormat);
                                break;
                            default:
                                // A double is rounded with halves to even, so 2.5 becomes 2.
                                nInteger = Convert.ToInt32(value);
                                break;
                        }

                        this.parsedValue = nInteger;
                        break;

                    case EnumNorvovanDataType.ShortTextType:

                        // Text made only of white space skips both the line break conversion and
                        // the trimming below and is stored as is.
                        String sShortText = value.ToString();

                        //
                        // Checks for data length
                        //

                        if (sShortText.Length > norvovanClient.Limit_ShortTextType_MaximumLength_UnicodeChars)
                        {
                            // The value is cut in both cases; only the code added differs. Cutting
                            // comes before line break conversion and trimming, so the stored text
                            // can end up shorter than the limit. With a limit of 4, "ab\r\ncd" is
                            // cut to "ab\r\n", becomes "ab\n" and is trimmed to "ab".
                            sShortText = sShortText.Substring(0, norvovanClient.Limit_ShortTextType_MaximumLength_UnicodeChars);

                            // The text is cut
                            if (norvovanClient.Option_ShortTextType_Overflow_ReturnedAsError)
                            {
                                r.AddReturnCode(EnumNorvovanReturnCode.Error_ShortTextTypeOverflow, nameSpace);
                            }
                            else
                            {
                                r.AddReturnCode(EnumNorvovanReturnCode.Warning_ShortTextTypeOverflow, nameSpace);
                            }
                        }

                        //
                        // Converts "Line breaks"
                        //

                        if (!String.IsNullOrWhiteSpace(sShortText))
                        {
                            if (dataFormat.TextData_Input_LineSeparator_SingleLineFeed)
                            {
                                // "\r\n" must be replaced before a lone "\r", or each CRLF would
                                // turn into two line feeds.
                                sShortText = sShortText.Replace("\r\n", "\n");
                                sShortText = sShortText.Replace("\n\r", "\n");
                                sShortText = sShortText.Replace("\r", "\n");
                            }

                            if (dataFormat.TextData_Input_TrimSpace)
                            {
                                sShortText = sShortText.Trim();
                            }
                        }

                        //
                        // Setting the final value
                        //

                        this.parsedValue = sShortText;
                        break;

                    case EnumNorvovanDataType.LongTextType:

                        String sLongText = value.ToString();

                        // Converts "Line breaks"
                        if (!String.IsNullOrWhiteSpace(sLongText))
                        {
                            // Long text is always normalised and trimmed, whatever dataFormat
                            // says, and has no length limit. A lone "\r" is kept.
                            sLongText = sLongText.Replace("\r\n", "\n");
                            sLongText = sLongText.Replace("\n\r", "\n");
                            sLongText = sLongText.Trim();
                        }

                        this.parsedValue = sLongText;
                        break;

                    case EnumNorvovanDataType.EnumListType:

                        try
                        {
                            // Only a NorvovanMultivalueEditor or a subclass is accepted. Any other
                            // type fails the cast and is reported with two codes and the
                            // exception. A null value never reaches this point.
                            this.parsedValue = (BririTec.NET.NorvovanMultivalueEditor)value;
                        }
                        catch (Exception e)
                        {
                            this.parsedValue = null;
                            r.AddReturnCode(EnumNorvovanReturnCode.Error_InvalidMultivalueParameter, nameSpace, "value");
                            r.AddReturnCode(BririTec.COM.EnumNorvovanReturnCode.Error_InternalException, nameSpace);
                            r.AddException(e);
                        }
                        break;

                    case EnumNorvovanDataType.ObjectListType:

                        try
                        {
                            // Same rule as for EnumListType: only a NorvovanMultivalueEditor is
                            // accepted.
                            this.parsedValue = (BririTec.NET.NorvovanMultivalueEditor)value;
                        }
                        catch (Exception e)
                        {
                            this.parsedValue = null;
                            r.AddReturnCode(EnumNorvovanReturnCode.Error_InvalidMultivalueParameter, nameSpace, "value");
                            r.AddReturnCode(BririTec.COM.EnumNorvovanReturnCode.Error_InternalException, nameSpace);
                            r.AddException(e);
                        }
                        break;

                    default:

                        // Any other DataType, Unknown included, leaves the attribute empty with no
                        // code added.
                        this.parsedValue = null;
                        break;

                }
            }
            catch (Exception e)
            {
                // Parse failures from the conversions above, such as FormatException or
                // OverflowException, end here. The attribute is left empty while its names and
                // DataType stay set.
                this.parsedValue = null;
                r.AddReturnCode(BririTec.COM.EnumNorvovanReturnCode.Error_InternalException, nameSpace);
                r.AddException(e);
            }

            return r;
        }

        #endregion
   
    }

}
