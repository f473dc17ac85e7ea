/*
 * Fetches one page of an attribute's enumeration values from a web service and keeps that page's
 * items. The attribute can be chosen by id, by column name "enum_<id>" or by attribute name, and a
 * language can be set as well. GetPage sends these with the paging settings, turns each returned
 * row into a NorvovanEnum and sets the counters from the response. GetAdoRecordset copies the
 * items currently held into an in-memory ADO recordset, so it reflects the last GetPage. The
 * SelectIdAttr and SelectColumnName setters keep those two values in step.
 */
using ADODB;
using Helpers;
using BririTec.Core;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Policy;
using System.Xml;

namespace BririTec.NET
{
    [GuidAttribute("237AEA14-33FB-4A8C-A299-FBCB7F8B4DC7")]
    [ClassInterfaceAttribute(ClassInterfaceType.None)]
    [ComVisibleAttribute(true)]
    [ComDefaultInterface(typeof(BririTec.COM.INorvovanEnumSelector))]
    public class NorvovanEnumSelector : NorvovanBaseSelector, BririTec.COM.INorvovanEnumSelector
    {
        internal int selectIdAttr;
        internal string selectColumnName;
        internal string selectAttrName;

        /// <summary>
        /// Has no initializer; Reset creates it, because the base constructor calls Reset before
        /// this constructor body runs.
        /// </summary>
        protected List<NorvovanEnum> itemList;

        internal NorvovanEnumSelector(NorvovanContext norvovanContext, NorvovanClient norvovanClient)
            : base (norvovanContext, norvovanClient) 
        {
            // Reset already ran from the base constructor; this second call clears the same list
            // and leaves the same state.
            this.Reset(true);
        }

        public int SelectIdAttr
        {
            get
            {
                return this.selectIdAttr;
            }

            set
            {
                // An id of 42 gives column "enum_42"; zero or a negative id clears both values.
                if (value > 0)
                {
                    this.selectIdAttr = value;
                    this.selectColumnName = "enum_" + this.selectIdAttr.ToString();
                }
                else
                {
                    this.selectIdAttr = 0;
                    this.selectColumnName = "";
                }
            }
        }

        public string SelectColumnName
        {
            get
            {
                return this.selectColumnName;
            }

            set
            {
                try
                {
                   
                    // The input is lowercased and "enum_" is removed before parsing: "ENUM_42"
                    // gives "enum_42" and id 42. A null value, or a remainder that will not parse
                    // such as "enum_x", throws and clears both values.
                    this.selectColumnName = value.ToLower();
                    this.selectIdAttr = int.Parse(selectColumnName.Replace("enum_", ""));
                }
                catch
                {
                    this.selectIdAttr = 0;
                    this.selectColumnName = "";
                }
            }
        }

        /// <summary>
        /// Used by GetPage only when SelectIdAttr is not positive.
        /// </summary>
        public string SelectAttrName
        { get { return this.selectAttrName; } set { this.selectAttrName = value; } }

        public string SelectIdLanguage { get; set; }

        /// <summary>
        /// The query settings and items are cleared on every call; fullReset also clears
        /// SelectIdLanguage. The attribute selection survives both kinds of reset, and the counters
        /// stay until GetPage zeroes them.
        /// </summary>
        public override void Reset(bool fullReset)
        {
            this.SearchExpression = "";
            this.PageExpression = "";
            this.OrderBy = "[AttrValue] ASC";
            this.PageSize = 0;
            // The null check covers the first call, which comes from the base constructor before
            // itemList exists.
            if (this.itemList == null) { this.itemList = new List<NorvovanEnum>(); } else { this.itemList.Clear(); }
            if (fullReset == true)
            {
               this.SelectIdLanguage = "";
            }
        }

        public int ItemCount
        {
            get
            {
                return this.itemList.Count;
            }
        }

        public BririTec.COM.INorvovanEnum GetItem(int pos)
        {
            BririTec.COM.INorvovanEnum norvovanEnum = null;
            try
            {
                norvovanEnum = (BririTec.COM.INorvovanEnum) this.itemList[pos];
                return norvovanEnum;
            }
            catch
            {
                return null; // Nothing
            }
        }


        public override BririTec.COM.INorvovanResult GetPage(int pageNumber)
        {
            String thisProcedureName = "BririTec.NorvovanEnumSelector.GetPage()";
            NorvovanResult norvovanResult = new NorvovanResult();
            
            try
            {
                // The counters and items are cleared first, so after an error response they read
                // zero and empty.
                this.queryIdSubject = 0;
                this.recordCount = 0;
                this.pageCount = 0;
                this.pageNumber = 0;
                itemList.Clear();

                NorvovanRequest norvovanRequest = new NorvovanRequest(this);

                String searchExpr = this.SearchExpression;
                // A null search expression is sent as an empty string, while PageExpression is
                // passed as it is.
                if (String.IsNullOrWhiteSpace(searchExpr)) { searchExpr = ""; }
                norvovanRequest.SetParameter("SearchExpression", searchExpr);
                norvovanRequest.SetParameter("PageExpr", this.PageExpression);
                norvovanRequest.SetParameter("PageSize", this.PageSize);
                norvovanRequest.SetParameter("PageNumber", pageNumber);

                // Selected Attribute
                if (this.SelectIdAttr > 0)
                {
                    // An id takes priority; otherwise the name is sent in the same parameter
                    // wrapped in braces, so "Color" becomes "{Color}". If neither is set, no
                    // IdAttr is sent.
                    norvovanRequest.SetParameter("IdAttr", this.SelectIdAttr);
                }
                else if (String.IsNullOrWhiteSpace(this.SelectAttrName) == false)
                {
                    norvovanRequest.SetParameter("IdAttr", "{" + this.SelectAttrName + "}");
                }


                // SelectIdLanguage 
                if(String.IsNullOrWhiteSpace(this.SelectIdLanguage)==false)
                {
                    norvovanRequest.SetParameter("IdLanguage", this.SelectIdLanguage);
                }

               // OrderBy 
                if (String.IsNullOrWhiteSpace(this.OrderBy) == true) { this.OrderBy = "[AttrValue] ASC"; }
                // A blank OrderBy has just been replaced in the property itself, so the caller
                // sees "[AttrValue] ASC" afterwards.
                norvovanRequest.SetParameter("OrderBy", this.OrderBy);
              
                NorvovanResponse norvovanResponse;
                // Holds the full address: the base URL followed by the fixed service path.
                String relativeUrl = this.NorvovanBaseUrl + @"/norvovan/system/webservices/AttrEnumValues_Items.asp";
                norvovanResult = this.norvovanClient.ParseResponse(relativeUrl, ref norvovanRequest, out norvovanResponse);

                if (norvovanResult.HasErrors)
                {
                    return norvovanResult;
                }
                else
                {
                    // The subject id is recorded only when the response has no errors.
                    queryIdSubject = this.norvovanClient.GetCurrentIdSubject();

                    XmlNodeList nodeList = norvovanResponse.XmlDoc.SelectNodes("//Data/row");


                    // A missing node throws NullReferenceException and a non-numeric one throws
                    // FormatException. The catch below reports either, and any counters set before
                    // the failure keep their values.
                    this.pageNumber = Int32.Parse(norvovanResponse.XmlDoc.SelectSingleNode("//PageNumber").InnerText);
                    this.recordCount = Int32.Parse(norvovanResponse.XmlDoc.SelectSingleNode("//RecordCount").InnerText);
                    this.pageCount = Int32.Parse(norvovanResponse.XmlDoc.SelectSingleNode("//PageCount").InnerText);

                    XmlNode xmlNode;
                    NorvovanEnum norvovanEnum;
                    String attrName, valueStr;

                    for (int i = 0; i < nodeList.Count; i++)
                    {
                        xmlNode = nodeList[i];
                        
                        norvovanEnum = new NorvovanEnum(this.norvovanContext, this.norvovanClient);

                        for (int j = 0; j < xmlNode.Attributes.Count; j++)
                        {
                            attrName = xmlNode.Attributes[j].Name;
                            valueStr = xmlNode.Attributes[j].Value;
                            

                            // Attribute names are matched without regard to case, and unknown
                            // attributes are ignored. Missing ones leave the defaults of 0 or an
                            // empty string. A non-numeric id throws and ends the page, and the
                            // items added before it stay in the list.
                            switch (attrName.ToLowerInvariant())
                            {
                                case "idattr":
                                    norvovanEnum.idAttr = Int32.Parse(valueStr);
                                    break;
                                case "idattrvalue":
                                    norvovanEnum.idAttrValue = Int32.Parse(valueStr);
                                    break;
                                case "attrvalue":
                                    norvovanEnum.attrValue = valueStr;
                                    break;
                                case "language":
                                    norvovanEnum.languageTranslation = valueStr;
                                    break;
                            }
                        }

                        this.itemList.Add(norvovanEnum);
                                            
                    }

                    return norvovanResult;
                }                
            }

            catch (Exception ex)
            {
                // The exception is reported inside the result rather than rethrown, tagged with
                // this procedure's name.
                norvovanResult.AddReturnCode(COM.EnumNorvovanReturnCode.Error_InternalException, thisProcedureName);
                norvovanResult.AddException(ex);
                return norvovanResult;
            }
        }

        /// <summary>
        /// No request is made here; call GetPage first, or the recordset opens with no rows.
        /// </summary>
        public override BririTec.COM.INorvovanResult GetAdoRecordset(out ADODB.Recordset adoRecordset, BririTec.COM.INorvovanDataFormat dataFormat = null)
        {
          String thisProcedureName = "BririTec.NorvovanEnumSelector.GetAdoRecordset()";
          NorvovanResult norvovanResult = new NorvovanResult();
          adoRecordset = null;
                    
          try
          {
                     adoRecordset = new Recordset();
                     adoRecordset.Fields.Append("IdAttr", DataTypeEnum.adInteger, 0, FieldAttributeEnum.adFldUnspecified, Missing.Value);
                     adoRecordset.Fields.Append("IdAttrValue", DataTypeEnum.adInteger, 0, FieldAttributeEnum.adFldUnspecified, Missing.Value);
                     adoRecordset.Fields.Append("AttrValue", DataTypeEnum.adVarWChar, 256, FieldAttributeEnum.adFldUnspecified, Missing.Value);
                     adoRecordset.Fields.Append("LanguageTranslation", DataTypeEnum.adVarWChar, 4000, FieldAttributeEnum.adFldUnspecified, Missing.Value);
                     adoRecordset.Fields.Append("TranslatedValue", DataTypeEnum.adVarWChar, 4000, FieldAttributeEnum.adFldUnspecified, Missing.Value);                     
                     
                     // Opening with no source or connection creates an in-memory recordset from
                     // the appended fields, so every field must be appended before this call.
                     adoRecordset.Open(Missing.Value, Missing.Value, CursorTypeEnum.adOpenUnspecified, LockTypeEnum.adLockUnspecified, -1);

                     for (int i = 0; i < this.ItemCount; i++)
                     {
                         adoRecordset.AddNew(Missing.Value, Missing.Value);
                         // The loop stays within ItemCount, so GetItem never returns null here.
                         NorvovanEnum thisNorvovanEnum = (NorvovanEnum) this.GetItem(i);
                         adoRecordset.Fields["IdAttr"].Value = thisNorvovanEnum.IdAttr;
                         adoRecordset.Fields["IdAttrValue"].Value = thisNorvovanEnum.IdAttrValue;
                         adoRecordset.Fields["AttrValue"].Value = thisNorvovanEnum.AttrValue;
                         adoRecordset.Fields["LanguageTranslation"].Value = thisNorvovanEnum.LanguageTranslation;
                         adoRecordset.Fields["TranslatedValue"].Value = thisNorvovanEnum.TranslatedValue;                         
                         adoRecordset.Update(Missing.Value, Missing.Value);
                     }

                     // MoveFirst is skipped on an empty recordset, where there is no row to move
                     // to.
                     if (this.ItemCount > 0)
                     {
                         adoRecordset.MoveFirst();
                     }
          }
          catch (Exception ex)
          {
              // adoRecordset is not reset here, so a failure after its creation gives the caller a
              // partly filled recordset along with the error result.
              norvovanResult.AddReturnCode(COM.EnumNorvovanReturnCode.Error_InternalException, thisProcedureName);
              norvovanResult.AddException(ex);
          }
          return norvovanResult;
        }

    }
}
