/*
 * Holds one attribute definition as read-only COM properties, filled from an XML element by
 * parseXml. reset sets every field to an empty default. parseXml calls reset first, so each parse
 * starts clean and any field whose XML attribute is absent keeps its default.
 */
using System.Runtime.InteropServices;
using System.Xml;
using BririTec.Core;
using BririTec.COM;
using Helpers;

namespace BririTec.NET
{
	[ComVisible(true)]
	[ClassInterface(ClassInterfaceType.None)]
	[Guid("671140D9-F5F3-468D-BF22-29788EF9F958")]
	[ComDefaultInterface(typeof(INorvovanAttribute))]
	public class NorvovanAttribute : NorvovanBase, INorvovanAttribute
	{
		internal int idAttr;
		internal string columnName;
		internal string attrName;
		internal string attrDescr;
		internal EnumNorvovanDataType dataType;
		internal EnumNorvovanFlagSystem flagSystem;
		internal int parentIdAttr;
		internal int linkageIdAttr;
		internal string idClassList;

		/// <summary>
		/// A fresh instance gets the same defaults that parseXml starts from.
		/// </summary>
		internal NorvovanAttribute(NorvovanContext norvovanContext, NorvovanClient norvovanClient) : base(norvovanContext, norvovanClient) { reset(); }

		[ComVisible(true)]
		public int IdAttr { get { return idAttr; } }
		public string ColumnName { get { return columnName; } }
		public string AttrName { get { return attrName; } }
		public string AttrDescr { get { return attrDescr; } }
		public EnumNorvovanDataType DataType { get { return dataType; } }
		public EnumNorvovanFlagSystem FlagSystem { get { return flagSystem; } }
		public int ParentIdAttr { get { return parentIdAttr; } }
		public int LinkageIdAttr { get { return linkageIdAttr; } }
		public string IdClassList { get { return idClassList; } }

		internal void reset()
		{
			this.idAttr = 0;
			this.columnName = "";
			this.attrName = "";
			this.attrDescr = "";
			this.dataType = EnumNorvovanDataType.Unknown;
			this.flagSystem = EnumNorvovanFlagSystem.Normal;
			this.parentIdAttr = 0;
			this.linkageIdAttr = 0;
			this.idClassList = "";
		}

		internal void parseXml(XmlNode node)
		{
			this.reset();
			string attrName;
			string attrValue;
			for (int i = 0; i < node.Attributes.Count; i++)
			{
				attrName = node.Attributes[i].Name;
				attrValue = node.Attributes[i].Value;
				// Names match case-insensitively, so IdAttr and idattr both set idAttr.
				// Unrecognized names fall to default and are ignored.
				switch (attrName.ToLowerInvariant())
				{
					case "idattr":
						// int.Parse throws on non-numeric text, and the exception leaves parseXml
						// with only the fields read before it set.
						this.idAttr = int.Parse(attrValue);
						break;
					case "columnname":
						this.columnName = attrValue;
						break;
					case "attrname":
						this.attrName = attrValue;
						break;
					case "datatype":
						this.dataType = EnumHelper.TryParse<EnumNorvovanDataType>(attrValue, EnumNorvovanDataType.Unknown);
						break;
					case "flagsystem":
						this.flagSystem = EnumHelper.TryParse<EnumNorvovanFlagSystem>(attrValue, EnumNorvovanFlagSystem.Normal);
						break;
					case "attrdescr":
						this.attrDescr = attrValue;
						break;
					case "parentidattr":
						this.parentIdAttr = int.Parse(attrValue);
						break;
					case "linkageidattr":
						this.linkageIdAttr = int.Parse(attrValue);
						break;
					case "idclasslist":
						this.idClassList = attrValue;
						if (string.IsNullOrWhiteSpace(this.idClassList))
							this.idClassList = "";
						// Spaces are trimmed before commas, so " ,3,7, " becomes "3,7". A lone "0"
						// also becomes "", the same value reset gives.
						this.idClassList = this.idClassList.Trim().Trim(new char[] { ',' });
						if (this.idClassList == "0") this.idClassList = "";
						break;
					default:
						break;
				}
			}
		}
	}
}
