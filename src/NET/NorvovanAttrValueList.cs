/*
 * Collects attribute values keyed by the exact string the caller supplies and folds every outcome
 * of SetAttrValue into one shared GlobalResult. SetAttrValue builds a NorvovanAttrValue for each
 * call: keys that the client parses as XML attribute names become attribute entries, and all other
 * keys become column entries. The lookup methods walk the entries by position. xmlRequestEnvelope
 * turns every defined entry into a V element under a Vs root.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml;

using BririTec.Core;
using BririTec.COM;

namespace BririTec.NET
{
    [Guid("FD9B853D-3A66-45FF-B730-1EFD5D9D8FA5")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
	[ComDefaultInterface(typeof(INorvovanAttrValueList))]
	public class NorvovanAttrValueList : NorvovanBase, INorvovanAttrValueList
    {
        /// <summary>
        /// Receives the result of every SetAttrValue call, whether it succeeded or failed, so
        /// warnings can be inspected after many calls; Clear does not reset it.
        /// </summary>
        protected INorvovanResult globalResult;
        /// <summary>
        /// Uses the default case-sensitive comparer, so "Price" and "price" are separate keys even
        /// though the name lookups below ignore case.
        /// </summary>
        internal Dictionary <string, NorvovanAttrValue> itemDictionary;

        internal NorvovanAttrValueList(NorvovanContext norvovanContext, NorvovanClient norvovanClient)
            : base(norvovanContext, norvovanClient)
        {
            globalResult = new NorvovanResult();
			itemDictionary = new Dictionary<string, NorvovanAttrValue>();
        }

		public INorvovanResult GlobalResult
        {
            get { return globalResult; }
        }

        /// <summary>
        /// If ParseXmlAttrName accepts the key, the parsed data type replaces the dataType argument
        /// and the entry carries only an attribute name; otherwise the whole key is used as the
        /// column name. Exceptions are recorded as Error_InternalException instead of being thrown.
        /// </summary>
        public INorvovanResult SetAttrValue(string columnName_attrName, object attrValue, EnumNorvovanDataType dataType = EnumNorvovanDataType.Unknown, INorvovanDataFormat dataFormat = null)
        {
			const string sourceName = "BririTec.NorvovanObjectMaker.SetAttrValue()";
            NorvovanResult result = new NorvovanResult();

			try
			{
				// A null format falls back to the library-wide default before the value is
				// converted.
				if (dataFormat == null)
				{
					dataFormat = Library.Instance.defaultNorvovanDataFormat;
				}

				string columnName;
				string attrName;
				EnumNorvovanDataType xmlDataType;
				if (norvovanClient.ParseXmlAttrName(columnName_attrName, out attrName, out xmlDataType))
				{
					columnName = "";
					dataType = xmlDataType;
				}
				else {
					attrName = "";
					columnName = columnName_attrName;
				}

				NorvovanAttrValue item = new NorvovanAttrValue(norvovanContext, norvovanClient);
				result = (NorvovanResult)item.SetValue(dataType, attrName, columnName, attrValue, dataFormat);

				// Returning here skips the append at the end, so a failed result reaches
				// GlobalResult once, and any earlier value under the same key is kept.
				if (result.HasErrors)
				{
					GlobalResult.Append(result);
					return result;
				}

				// Assigning a key again replaces the stored entry and adds only a warning, not an
				// error.
				if (itemDictionary.ContainsKey(columnName_attrName))
				{
					result.AddReturnCode(EnumNorvovanReturnCode.Warning_MultipleAttributeAssignment, sourceName, columnName_attrName);
				}

				itemDictionary[columnName_attrName] = item;


			}
			catch (System.Exception ex)
			{
				result.AddReturnCode(EnumNorvovanReturnCode.Error_InternalException, sourceName);
				result.AddException(ex);
			}

			GlobalResult.Append(result);
			return result;
        }


        public void Clear()
        {
			itemDictionary.Clear();
        }

		public int ItemCount
		{
			get { return itemDictionary.Count; }
		}

		/// <summary>
		/// Out-of-range positions, negative or at least ItemCount, return null through the catch.
		/// </summary>
		public INorvovanAttrValue GetItem(int pos)
		{
			try
			{
				return itemDictionary[itemDictionary.Keys.ElementAt(pos)];
			}
			catch
			{
				return null;
			}
		}

		public INorvovanAttrValue GetItemById(int idAttr)
		{
			NorvovanAttrValue item;
			for (int pos = 0; pos < ItemCount; pos++)
			{
				item = itemDictionary[itemDictionary.Keys.ElementAt(pos)];
				if (item.idAttr == idAttr)
				{
					return item;
				}
			}

			return null;
		}

		/// <summary>
		/// Null or blank names become "" so that they compare equal to an empty attrName; the
		/// comparison ignores case and returns the first match.
		/// </summary>
		public INorvovanAttrValue GetItemByName(string attrName)
		{
			if (string.IsNullOrWhiteSpace(attrName))
				attrName = "";

			NorvovanAttrValue item;
			for (int pos = 0; pos < ItemCount; pos++)
			{
				item = itemDictionary[itemDictionary.Keys.ElementAt(pos)];
				if (string.Compare(item.attrName, attrName, true) == 0)
				{
					return item;
				}
			}

			return null;
		}

		public INorvovanAttrValue GetItemByColumnName(string columnName)
		{
			if (string.IsNullOrWhiteSpace(columnName))
				columnName = "";

			NorvovanAttrValue item;
			for (int pos = 0; pos < ItemCount; pos++)
			{
				item = itemDictionary[itemDictionary.Keys.ElementAt(pos)];
				if (string.Compare(item.columnName, columnName, true) == 0)
				{
					return item;
				}
			}

			return null;
		}
		
		/// <summary>
		/// Entries that are undefined are skipped; empty ones still produce v="". For example, a
		/// column entry "qty" and an attribute entry "Color" yield &lt;Vs&gt;&lt;V n="qty"
		/// v="..."/&gt;&lt;V a="Color" v="..."/&gt;&lt;/Vs&gt;.
		/// </summary>
		internal string xmlRequestEnvelope()
        {
            XmlDocument objXmlDoc = new XmlDocument();
            objXmlDoc.LoadXml("<Vs/>");
            XmlElement xmlVs = objXmlDoc.DocumentElement;
            XmlElement xmlV;
            NorvovanAttrValue item;
            for (int pos = 0; pos < itemDictionary.Count; pos++)
            {
                item = itemDictionary[itemDictionary.Keys.ElementAt(pos)];
                if (!item.IsUndefined) {
                    xmlV = (XmlElement)xmlVs.AppendChild(objXmlDoc.CreateElement("V"));
					// The column name takes precedence, so an entry with both names writes only n,
					// and an entry with neither writes only v.
					if (!string.IsNullOrWhiteSpace(item.columnName))
					{
						xmlV.SetAttribute("n", item.columnName);
					}
					else if (!string.IsNullOrWhiteSpace(item.attrName))
					{
						xmlV.SetAttribute("a", item.attrName);
					}
					if (!item.IsEmpty)
					{
						xmlV.SetAttribute("v", item.ToString(null, null));
					}
					else
					{
						xmlV.SetAttribute("v", "");
					}
                }
            }

            return objXmlDoc.OuterXml;
        }
	}


}
