using System;
using System.IO;
using System.Xml;
using System.Text;

namespace Helpers
{
    /// <summary>
    /// The readers return the default value instead of throwing for a null node, a missing
    /// attribute or node, or an invalid XPath.
    /// </summary>
    public static class XmlHelper
    {
        #region TryGetAttributeValue

        /// <summary>
        /// Tries to retrive the value of a node atrtibute. Returns a defined value in case of failure.
        /// </summary>
        /// <param name="node">Source node</param>
        /// <param name="attrName">Attribute name</param>
        /// <param name="defaultValue">Value to be returned in case of fauilure</param>
        /// <returns>Value read if success, defaultValue otherwise</returns>
        public static string TryGetAttributeValue(XmlNode node, string attrName, string defaultValue)
        {
            // node.Attributes is null for non-element nodes, and the indexer returns null for a
            // missing name. Both surface here as NullReferenceException.
            try
            {
                return node.Attributes[attrName].Value;
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Tries to retrive the value of a node atrtibute. Returns a defined value in case of failure.
        /// </summary>
        /// <param name="node">Source node</param>
        /// <param name="attrName">Attribute name</param>
        /// <param name="defaultValue">Value to be returned in case of fauilure</param>
        /// <returns>Value read if success, defaultValue otherwise</returns>
        public static Int32 TryGetAttributeValue(XmlNode node, string attrName, Int32 defaultValue)
        {
            try
            {
                // The catch covers only a missing node or attribute. What a present but unparsable
                // value yields is left to ParseHelper.TryParseInt.
                return ParseHelper.TryParseInt(node.Attributes[attrName].Value, defaultValue);
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Tries to retrive the value of a node atrtibute. Returns a defined value in case of failure.
        /// </summary>
        /// <param name="node">Source node</param>
        /// <param name="attrName">Attribute name</param>
        /// <param name="defaultValue">Value to be returned in case of fauilure</param>
        /// <returns>Value read if success, defaultValue otherwise</returns>
        public static Boolean TryGetAttributeValue(XmlNode node, string attrName, Boolean defaultValue)
        {
            try
            {
                return ParseHelper.TryParseBool(node.Attributes[attrName].Value, defaultValue);
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Tries to retrive the value of a node atrtibute. Returns a defined value in case of failure.
        /// </summary>
        /// <param name="node">Source node</param>
        /// <param name="attrName">Attribute name</param>
        /// <param name="defaultValue">Value to be returned in case of fauilure</param>
        /// <returns>Value read if success, defaultValue otherwise</returns>
        public static DateTime TryGetAttributeValue(XmlNode node, string attrName, DateTime defaultValue)
        {
            try
            {
                DateTime tempDate;
                ParseHelper.TryParseDateTime(node.Attributes[attrName].Value, out tempDate, defaultValue);
                return tempDate;
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Tries to retrive the value of a node atrtibute through the overload of type T (string, Int32,
        /// Boolean or DateTime). Returns a defined value in case of failure.
        /// </summary>
        /// <param name="node">Source node</param>
        /// <param name="attrName">Attribute name</param>
        /// <param name="defaultValue">Value to be returned in case of fauilure</param>
        /// <returns>Value read if success, defaultValue otherwise</returns>
        public static T TryGetAttributeValue<T>(this XmlNode node, string attrName, T defaultValue)
        {
            // T must be Int32, Boolean, DateTime or string. Each call below binds to a non-generic
            // overload, which C# prefers over this generic one for the same argument types, so
            // there is no recursion. Any other T reaches the string casts, which are outside any
            // try and throw InvalidCastException unless the values are strings or null.
            object value;
            if (typeof(T) == typeof(Int32))
                value = TryGetAttributeValue(node, attrName, (Int32)(object)defaultValue);
            else if (typeof(T) == typeof(Boolean))
                value = TryGetAttributeValue(node, attrName, (Boolean)(object)defaultValue);
            else if (typeof(T) == typeof(DateTime))
                value = TryGetAttributeValue(node, attrName, (DateTime)(object)defaultValue);
            else
                value = TryGetAttributeValue(node, attrName, (string)(object)defaultValue);
            return (T)value;
        }

        /// <summary>
        /// Tries to retrive the value of a node atrtibute as an enumeration value. Returns a defined value in case of failure.
        /// </summary>
        /// <param name="node">Source node</param>
        /// <param name="attrName">Attribute name</param>
        /// <param name="defaultValue">Value to be returned in case of fauilure</param>
        /// <returns>Value read if success, defaultValue otherwise</returns>
        public static T TryGetAttributeEnumValue<T>(XmlNode node, string attrName, T defaultValue)
        {
            try
            {
                return EnumHelper.TryParse(node.Attributes[attrName].Value, defaultValue);
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Tries to retrive the value of a node atrtibute. Returns a defined value in case of failure.
        /// </summary>
        /// <param name="doc">Source node</param>
        /// <param name="xPath">Path to the node in the form "/configuration/data/myvalue"</param>
        /// <param name="attrName">Attribute name</param>
        /// <param name="defaultValue">Value to be returned in case of fauilure</param>
        /// <returns>Value read if success, defaultValue otherwise</returns>
        public static string TryGetAttributeValue(XmlDocument doc, string xPath, string attrName, string defaultValue)
        {
            try
            {
                // SelectSingleNode returns null when nothing matches, and that ends in the catch.
                XmlNode node = doc.SelectSingleNode(xPath);
                return node.Attributes[attrName].Value;
            }
            catch
            {
                return defaultValue;
            }
        }

        #endregion

        #region TryGetNodeValue

        /// <summary>
        /// Tries to retrive the value of a node content. Returns a defined value in case of failure.
        /// </summary>
        /// <param name="doc">Source document node</param>
        /// <param name="xPath">Path to the node in the form "/configuration/data/myvalue"</param>
        /// <param name="defaultValue">Value to be returned in case of fauilure</param>
        /// <returns>Value read if success, defaultValue otherwise</returns>
        public static string TryGetNodeValue(XmlDocument doc, string xPath, string defaultValue)
        {
            try
            {
                XmlNode node = doc.SelectSingleNode(xPath);
                return node.InnerText;
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Tries to retrive the value of a node content. Returns a defined value in case of failure.
        /// </summary>
        /// <param name="doc">Source document node</param>
        /// <param name="xPath">Path to the node in the form "/configuration/data/myvalue"</param>
        /// <param name="defaultValue">Value to be returned in case of fauilure</param>
        /// <returns>Value read if success, defaultValue otherwise</returns>
        public static Int32 TryGetNodeValue(XmlDocument doc, string xPath, Int32 defaultValue)
        {
            // A missing node passes an empty string on, so the result is whatever TryParseInt
            // gives for "" with defaultValue.
            return ParseHelper.TryParseInt(TryGetNodeValue(doc, xPath, ""), defaultValue);
        }

        /// <summary>
        /// Tries to retrive the value of a node content. Returns a defined value in case of failure.
        /// </summary>
        /// <param name="doc">Source document node</param>
        /// <param name="xPath">Path to the node in the form "/configuration/data/myvalue"</param>
        /// <param name="defaultValue">Value to be returned in case of fauilure</param>
        /// <returns>Value read if success, defaultValue otherwise</returns>
        public static DateTime TryGetNodeValue(XmlDocument doc, string xPath, DateTime defaultValue)
        {
            DateTime tempDate;
            ParseHelper.TryParseDateTime(TryGetNodeValue(doc, xPath, ""), out tempDate, defaultValue);
            return tempDate;
        }

        #endregion

        // Rimuove dalla stringa elementi che non possono essere memorizzati nel tag in XML
        // http://www.w3.org/TR/xml/#charsets
        public static string SafeString(string str)
        {
            StringBuilder builder = new StringBuilder();
            int copyFrom = 0;
            for (int i = 0; i < str.Length; ++i)
            {
                // Above U+FFFD a char can only be U+FFFE or U+FFFF.
                if ((str[i] > '\ufffd') || (str[i] < ' ' && !(str[i] == '\x0009' || str[i] == '\x000A' || str[i] == '\x000D')))
                {
                    builder.Append(str, copyFrom, i - copyFrom);
                    builder.AppendFormat("&#x{0:X4};", Convert.ToUInt16(str[i]));
                    copyFrom = i + 1;
                }
            }
            builder.Append(str, copyFrom, str.Length - copyFrom);
            return builder.ToString();
        }
    }
}
