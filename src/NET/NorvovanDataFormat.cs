/*
 * Holds COM-visible boolean options for reading and writing text, adding a cache-busting marker to
 * document links, and naming and showing recordset columns. The constructor and Reset both call
 * Copy with a null source, so a new object and a reset object get the same defaults. Clone calls
 * Copy with a null destination to get a new filled instance. The three column-name flags act as a
 * group, where setting one to true clears the other two.
 */
using System;

using BririTec.COM;

namespace BririTec.NET
{
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ComDefaultInterface(typeof(INorvovanDataFormat))]
    [System.Runtime.InteropServices.Guid("78EF6BD6-050A-4569-9615-9ACED798B64D")]
    public class NorvovanDataFormat : INorvovanDataFormat, ICloneable
    {
        /// <summary>
        /// Internal, so COM and outside callers get instances only through Clone or Copy, and each
        /// one starts from the Copy defaults.
        /// </summary>
        internal NorvovanDataFormat()
        {
            this.Reset();
        }

        #region INorvovanDataFormat 成員

        /// <summary>
        /// Overwrites every option on this instance in place, so existing references keep the same
        /// object with default values.
        /// </summary>
        public void Reset()
        {
            this.Copy(null, this);
        }

        public bool TextData_Input_LineSeparator_SingleLineFeed { get; set; }

        public bool TextData_Input_TrimSpace { get; set; }

        public bool TextData_Output_LineSeparator_CrLf { get; set; }


        public bool DocUrl_AntiCache { get; set; }

        internal bool _recordset_Attribute_ColumnNameIs_AttrName;
        public bool Recordset_Attribute_ColumnNameIs_AttrName
        {
            get { return this._recordset_Attribute_ColumnNameIs_AttrName; }
            // Setting this to true clears the LanguageLabel and ColumnName flags, so only one
            // column-name source is on. The two sibling setters follow the same pattern.
            set
            {
                this._recordset_Attribute_ColumnNameIs_AttrName = value;
                this._recordset_Attribute_ColumnNameIs_LanguageLabel = !value;
                this._recordset_Attribute_ColumnNameIs_ColumnName = !value;
            }
        }

        internal bool _recordset_Attribute_ColumnNameIs_LanguageLabel;
        public bool Recordset_Attribute_ColumnNameIs_LanguageLabel
        {
            get { return this._recordset_Attribute_ColumnNameIs_LanguageLabel; }
            set
            {
                this._recordset_Attribute_ColumnNameIs_AttrName = !value;
                this._recordset_Attribute_ColumnNameIs_LanguageLabel = value;
                this._recordset_Attribute_ColumnNameIs_ColumnName = !value;
            }
        }

        internal bool _recordset_Attribute_ColumnNameIs_ColumnName;
        public bool Recordset_Attribute_ColumnNameIs_ColumnName
        {
            get { return this._recordset_Attribute_ColumnNameIs_ColumnName; }
            set
            {
                this._recordset_Attribute_ColumnNameIs_AttrName = !value;
                this._recordset_Attribute_ColumnNameIs_LanguageLabel = !value;
                this._recordset_Attribute_ColumnNameIs_ColumnName = value;
            }
        }

        /// <summary>
        /// Second spelling that reads and writes the same ShowHiddenColumn property, so both names
        /// always agree.
        /// </summary>
        public bool Recorser_Attribute_ColumnVisibility_ShowHiddenColumn
        {
            get { return this.Recordset_Attribute_ColumnVisibility_ShowHiddenColumn; }
            set { this.Recordset_Attribute_ColumnVisibility_ShowHiddenColumn = value; }
        }

        public bool Recordset_Attribute_ColumnVisibility_ShowHiddenColumn { get; set; }

        public bool Recordset_Document_ColumnVisibility_ShowColumn { get; set; }

        #endregion

        #region ICloneable 成員

        /// <summary>
        /// Copy makes the new instance through the constructor, which already applies the defaults,
        /// and then overwrites every option from this one.
        /// </summary>
        public object Clone()
        {
            return this.Copy(this, null);
        }

        /// <summary>
        /// Copies src into dst and returns dst; a null dst gets a new instance. A null src writes
        /// defaults: the four text and link flags true, and ColumnName as the only column-name
        /// choice. dstObject must be null or a NorvovanDataFormat.
        /// </summary>
        public object Copy(object srcObject, object dstObject)
        {
            NorvovanDataFormat dstFormat;
            if (dstObject == null) dstFormat = new NorvovanDataFormat();
            else dstFormat = (dstObject as NorvovanDataFormat);
            // A source of any other type becomes null here, so it gets the defaults rather than an
            // error.
            NorvovanDataFormat srcFormat = srcObject as NorvovanDataFormat;

            dstFormat.TextData_Input_LineSeparator_SingleLineFeed = (srcFormat == null ||
                srcFormat.TextData_Input_LineSeparator_SingleLineFeed);
            dstFormat.TextData_Input_TrimSpace = (srcFormat == null ||
                srcFormat.TextData_Input_TrimSpace);

            dstFormat.TextData_Output_LineSeparator_CrLf = (srcFormat == null ||
                srcFormat.TextData_Output_LineSeparator_CrLf);
            dstFormat.DocUrl_AntiCache = (srcFormat == null ||
                srcFormat.DocUrl_AntiCache);

            // Writes the backing fields rather than the setters, because each setter also rewrites
            // the two sibling flags. Calling the three setters in a row would let the last one
            // decide all three flags, and the source combination would be lost.
            dstFormat._recordset_Attribute_ColumnNameIs_AttrName = (srcFormat != null &&
                srcFormat._recordset_Attribute_ColumnNameIs_AttrName);
            dstFormat._recordset_Attribute_ColumnNameIs_LanguageLabel = (srcFormat != null &&
                srcFormat._recordset_Attribute_ColumnNameIs_LanguageLabel);
            dstFormat._recordset_Attribute_ColumnNameIs_ColumnName = (srcFormat == null ||
                srcFormat._recordset_Attribute_ColumnNameIs_ColumnName);
            dstFormat.Recordset_Attribute_ColumnVisibility_ShowHiddenColumn = (srcFormat != null &&
                srcFormat.Recordset_Attribute_ColumnVisibility_ShowHiddenColumn);
            dstFormat.Recordset_Document_ColumnVisibility_ShowColumn = (srcFormat != null &&
                srcFormat.Recordset_Document_ColumnVisibility_ShowColumn);

            return dstFormat;
        }

        #endregion
    }
}
