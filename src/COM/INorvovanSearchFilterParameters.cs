/*
 * Declares the dual COM interface for search filter parameters. A filter is chosen by id or name,
 * then values, dates and min-max ranges are set per attribute or column name. Reset is also
 * available.
 */
using System;
using System.Runtime.InteropServices;
namespace BririTec.COM
{
	[ComVisible(true), Guid("2688FF53-C144-4797-B37D-FD55CD6A0EBB"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface INorvovanSearchFilterParameters
	{
		void Reset();
		int SelectIdFilter { get; set; }
		string SelectFilterName { get; set; }
		void SetValue(string attrName_columnName, string value);
		void SetDateTime(string attrName_columnName, DateTime value);
		void SetValueRange(string attrName_columnName, string minValue, string maxValue);
		void SetDateTimeRange(string attrName_columnName, DateTime minValue, DateTime maxValue);
	}
}
