/*
 * Holds one enumeration value of an attribute: its ids, its raw text and an optional translation.
 * It is filled either from the attributes of an XML node or directly by the selector.
 * TranslatedValue gives the translation when there is one and the raw text otherwise.
 */
using Helpers;
using BririTec.Core;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.InteropServices;
using System.Security.Policy;
using System.Xml;

namespace BririTec.NET
{
    [ComVisible(true)]
    [Guid("10842DE0-BCB1-4B1B-BA70-2A07C8CF003A")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(BririTec.COM.INorvovanEnum))]
    public class NorvovanEnum : NorvovanBase, BririTec.COM.INorvovanEnum
    {
        internal int idAttr;
        internal int idAttrValue;
        internal string attrValue;
        internal string languageTranslation;

        internal NorvovanEnum(NorvovanContext norvovanContext, NorvovanClient norvovanClient)
            : base(norvovanContext, norvovanClient) 
        {
            // An item that is never filled reads as ids 0 and empty strings.
            this.idAttr = 0;
            this.idAttrValue = 0;
            this.attrValue = "";
            this.languageTranslation = "";
        }

        public int IdAttr { get { return this.idAttr; } }
        public int IdAttrValue { get { return this.idAttrValue; } }
        public string AttrValue { get { return this.attrValue; } }
        public string LanguageTranslation { get { return this.languageTranslation; } }
        /// <summary>
        /// A translation that is blank or only whitespace falls back to the raw value: AttrValue
        /// "Red" with Language " " gives "Red".
        /// </summary>
        public string TranslatedValue
        {
            get
            {
                if (String.IsNullOrWhiteSpace(this.languageTranslation)==true)
                {
                    return this.attrValue;
                }
                else
                {
                    return this.languageTranslation;
                }
            }            
        }

        internal void parseXml(XmlNode xmlNode)
        {
            this.idAttr = XmlHelper.TryGetAttributeValue<Int32>(xmlNode, "IdAttr", 0);
            this.idAttrValue = XmlHelper.TryGetAttributeValue<Int32>(xmlNode, "IdAttrValue", 0);
            this.attrValue = XmlHelper.TryGetAttributeValue<String>(xmlNode, "AttrValue", "");
            // The XML attribute named Language holds the translated text, matching how the
            // selector reads the same rows.
            this.languageTranslation = XmlHelper.TryGetAttributeValue<String>(xmlNode, "Language", "");
        }
   }
}
