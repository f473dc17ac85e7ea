/*
 * Collects search filter settings and renders them as one query string. A stored filter (by id, or
 * by name when no id is set), per-attribute conditions, or both can be given. Each Set method
 * stores a one-element array for a single value or a two-element array for a range under the
 * attribute name. GetQueryString joins everything with commas, quoting and escaping names and
 * values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BririTec.Core;

#pragma warning disable 1591
namespace BririTec.NET
{
	[System.Runtime.InteropServices.ComVisible(true)]
	[System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
	[System.Runtime.InteropServices.Guid("DA29E3BD-8F32-4ABF-8286-70FCA3066271")]
	[System.Runtime.InteropServices.ComDefaultInterface(typeof(COM.INorvovanSearchFilterParameters))]
	public class NorvovanSearchFilterParameters : NorvovanBase, COM.INorvovanSearchFilterParameters
	{
		/// <summary>
		/// The array length decides how an entry is rendered: length 2 is a range, and any other
		/// length uses element 0 only.
		/// </summary>
		internal Dictionary<string,string[]> valueList;

		internal NorvovanSearchFilterParameters(NorvovanContext norvovanContext,NorvovanClient norvovanClient): base(norvovanContext, norvovanClient)
		{
			valueList = new Dictionary<string,string[]>();
			// Reset clears valueList, so it must run after the dictionary is created.
			Reset();
		}

		public void Reset()
		{
			this.SelectIdFilter = 0;
			this.SelectFilterName = "";
			valueList.Clear();
		}

		public int SelectIdFilter { get; set; }
		public String SelectFilterName { get; set; }

		public void SetValue(string attrName_columnName, string value)
		{
			// Blank or null names are ignored without error. Removing the entry first makes a
			// repeated name replace its old value, including a switch between a single value and a
			// range.
			if (string.IsNullOrWhiteSpace(attrName_columnName)) return;
			if (valueList.ContainsKey(attrName_columnName))
			{
				valueList.Remove(attrName_columnName);
			}
			valueList.Add(attrName_columnName, new string[]{value});
		}

		public void SetDateTime(string attrName_columnName, System.DateTime value)
		{
			if (string.IsNullOrWhiteSpace(attrName_columnName)) return;
			if (valueList.ContainsKey(attrName_columnName))
			{
				valueList.Remove(attrName_columnName);
			}
			// Dates are stored as the text that the client's DateTimeToString produces.
			valueList.Add(attrName_columnName, new string[] { this.norvovanClient.DateTimeToString(value) });
		}

		public void SetValueRange(string attrName_columnName, string minValue, string maxValue)
		{
			if (string.IsNullOrWhiteSpace(attrName_columnName)) return;
			if (valueList.ContainsKey(attrName_columnName))
			{
				valueList.Remove(attrName_columnName);
			}
			valueList.Add(attrName_columnName, new string[] { minValue, maxValue });
		}

		public void SetDateTimeRange(string attrName_columnName, System.DateTime minValue, System.DateTime maxValue)
		{
			if (string.IsNullOrWhiteSpace(attrName_columnName)) return;
			if (valueList.ContainsKey(attrName_columnName))
			{
				valueList.Remove(attrName_columnName);
			}
			valueList.Add(attrName_columnName, new string[] { this.norvovanClient.DateTimeToString(minValue), this.norvovanClient.DateTimeToString(maxValue) });
		}

		internal string GetQueryString()
		{
			string searchExpression = "";

			// A positive id wins, and the filter name is used only when the id is 0 or negative.
			if (SelectIdFilter > 0)
			{
				searchExpression += ("IdFilter:" + SelectIdFilter);
			}
			else if (!string.IsNullOrWhiteSpace(SelectFilterName))
			{
				searchExpression += ("FilterName:\"" + Escape(SelectFilterName) + "\"");
			}

			// With SelectIdFilter 5, SetValue("Status","Open") and
			// SetValueRange("Amount","10","20"), the result is
			// IdFilter:5,"Status":"Open","Amount":{range:["10","20"]}. The comma goes before every
			// entry except a leading one.
			for (int n = 0; n < valueList.Count; n++)
			{
				if(searchExpression != "") searchExpression += ",";
				string key = valueList.Keys.ElementAt(n);
				string[] values = valueList[key];
				if(values.Length == 2)
				{
					searchExpression += ("\"" + Escape(key) + "\":{range:[\"" + Escape(values[0]) + "\"" + ",\"" + Escape(values[1]) + "\"]" + "}");
				}
				else
				{
					searchExpression += ("\"" + Escape(key) + "\":\"" + Escape(values[0]) + "\"");
				}
			}

			return searchExpression;
		}

		/// <summary>
		/// A backslash or a quote inside a quoted text is preceded by a backslash.
		/// </summary>
		private static string Escape(string text)
		{
			// Backslashes are doubled before quotes are escaped, so the backslash added for a
			// quote is not doubled again. For example, a"b\c becomes a\"b\\c, and null becomes "".
			return (text ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"");
		}
	}
}
