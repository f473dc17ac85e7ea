/*
 * Holds one parent-attribute-child link, with its position, read from the attributes of an XML
 * node.
 */
using Helpers;
using System;
using System.Globalization;
using System.Xml;

namespace BririTec.Core
{
    class NorvovanLinkageInfo
    {
        internal int idParent;
        internal int idAttr;
        internal int idChild;
        internal float pos;

        /// <summary>
        /// Overwrites all four fields. A Pos that fails to parse leaves pos at 0, because TryParse
        /// sets its out value to zero on failure.
        /// </summary>
        internal void parseXml(XmlNode xmlNode)
        {
            this.idParent = XmlHelper.TryGetAttributeValue<Int32>(xmlNode, "IdParent", 0);
            this.idAttr = XmlHelper.TryGetAttributeValue<Int32>(xmlNode, "IdAttr", 0);
            this.idChild = XmlHelper.TryGetAttributeValue<Int32>(xmlNode, "IdChild", 0);
            // Pos may be fractional, read with a point as decimal separator.
            float.TryParse(XmlHelper.TryGetAttributeValue(xmlNode, "Pos", ""), NumberStyles.Float, CultureInfo.InvariantCulture, out this.pos);
        }
    }
}
