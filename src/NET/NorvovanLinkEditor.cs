/*
 * Tracks pending link additions and removals for a multivalue link field and writes them out as
 * XML fragments. The COM-facing methods cast their lists to the generic base list type and hand
 * them to the base editor, which files each link under the string GetValueKey builds.
 * GetUpdateInfoStrings then reads addDictionary, removeDictionary and flagClear. A clear yields
 * only the full new list; otherwise the additions and removals come out as separate fragments.
 */
namespace BririTec.NET
{
    using BririTec.COM;
    using BririTec.Core;
    using System;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Xml;

    [ComVisible(true), ComDefaultInterface(typeof(COM.INorvovanLinkEditor)), ClassInterface(ClassInterfaceType.None), Guid("A0125232-1754-4A9F-9CA2-89C9AADC1D46")]
    public class NorvovanLinkEditor : NorvovanBaseMultivalueEditor<string, INorvovanLink>, COM.INorvovanLinkEditor
    {
        /// <summary>
        /// The explicit cast throws InvalidCastException when the passed list does not implement
        /// the generic base list interface; a null list is passed on as null.
        /// </summary>
        public void RemoveValues(BririTec.COM.INorvovanLinkList valueList)
        {
            base.RemoveValues((INorvovanBaseList<INorvovanLink>)valueList);
        }

        public void AddValues(BririTec.COM.INorvovanLinkList valueList)
        {
            base.AddValues((INorvovanBaseList<INorvovanLink>)valueList);
        }

        public void ReplaceValues(BririTec.COM.INorvovanLinkList valueListToRemove, BririTec.COM.INorvovanLinkList valueListToAdd)
        {
            base.ReplaceValues((INorvovanBaseList<INorvovanLink>)valueListToRemove, (INorvovanBaseList<INorvovanLink>)valueListToAdd);
        }

        public void ReplaceAllWithValues(BririTec.COM.INorvovanLinkList valueList)
        {
            base.ReplaceAllWithValues((INorvovanBaseList<INorvovanLink>)valueList);
        }

        /// <summary>
        /// Identity of a link, tried in order: target object with document, then URL, then link id.
        /// Example: IdObjectTo 5 and IdDoc 0 give "IdObjectTo=5 AND IdDoc=0" whatever the Url or
        /// description, so two such links count as the same value. A null link, or one with none of
        /// these, gives "".
        /// </summary>
        internal override string GetValueKey(INorvovanLink link)
        {
            if (link != null)
            {
                if (link.IdObjectTo > 0)
                {
                    return ("IdObjectTo=" + link.IdObjectTo + " AND IdDoc=" + link.IdDoc);
                }
                if (!string.IsNullOrEmpty(link.Url))
                {
                    return ("Url=" + link.Url);
                }
                if (link.IdLink > 0)
                {
                    return ("IdLink=" + link.IdLink);
                }
            }
            return "";
        }

        internal void GetUpdateInfoStrings(out string linkList, out string linkListToAdd, out string linkListToRemove)
        {
            linkList = "";
            linkListToAdd = "";
            linkListToRemove = "";
            XmlDocument document = new XmlDocument();
            // With flagClear set, the added links form the complete new list, so an empty "<Vs />"
            // is still produced when nothing was added.
            if (this.addDictionary.Count > 0 || this.flagClear)
            {
                document.LoadXml("<?xml version=\"1.0\" encoding=\"UTF-8\" ?><root/>");
                XmlElement newChild = document.CreateElement("Vs");
                for (int i = 0; i < this.addDictionary.Count; i++)
                {
                    INorvovanLink link = this.addDictionary[this.addDictionary.Keys.ElementAt<string>(i)];
                    // Entries with neither a target object nor a URL are dropped. A null Url is
                    // sent as "".
                    if ((link.IdObjectTo != 0) || !string.IsNullOrWhiteSpace(link.Url))
                    {
                        string str = string.IsNullOrWhiteSpace(link.LinkDescr) ? "" : link.LinkDescr.ToString();
                        XmlElement element2 = document.CreateElement("V");
                        // Example: IdObjectTo 5, IdDoc 7, a null Url and description "x" produce
                        // <V o="5" u="" f="7" d="x" />; a blank description is written as d="".
                        element2.SetAttribute("o", link.IdObjectTo.ToString());
                        element2.SetAttribute("u", link.Url ?? "");
                        element2.SetAttribute("f", link.IdDoc.ToString());
                        element2.SetAttribute("d", str);
                        newChild.AppendChild(element2);
                    }
                }
                if (this.flagClear)
                {
                    // Removals are not written when clearing, so linkListToAdd and
                    // linkListToRemove stay empty.
                    linkList = newChild.OuterXml;
                    return;
                }
                else
                {
                    linkListToAdd = newChild.OuterXml;
                }
            }
            // Reached only when not clearing.
            if (this.removeDictionary.Count > 0)
            {
                document.LoadXml("<?xml version=\"1.0\" encoding=\"UTF-8\" ?><root/>");
                XmlElement element3 = document.CreateElement("Vs");
                for (int j = 0; j < this.removeDictionary.Count; j++)
                {
                    INorvovanLink link2 = this.removeDictionary[this.removeDictionary.Keys.ElementAt<string>(j)];
                    XmlElement element4 = document.CreateElement("V");
                    // A removal is written using the first of link id, target object or URL that
                    // it has. The link id goes in as element text, as in <V>12</V>, and f is added
                    // only for IdDoc above 0. A link with none of the three is left out.
                    if (link2.IdLink > 0)
                    {
                        element4.InnerText = link2.IdLink.ToString();
                        element3.AppendChild(element4);
                    }
                    else if (link2.IdObjectTo > 0)
                    {
                        element4.SetAttribute("o", link2.IdObjectTo.ToString());
                        if (link2.IdDoc > 0)
                        {
                            element4.SetAttribute("f", link2.IdDoc.ToString());
                        }
                        element3.AppendChild(element4);
                    }
                    else if (!string.IsNullOrWhiteSpace(link2.Url))
                    {
                        element4.SetAttribute("u", link2.Url.ToString());
                        element3.AppendChild(element4);
                    }
                }
                // An empty "<Vs />" still results when every removal was left out.
                linkListToRemove = element3.OuterXml;
            }
        }
    }
}
