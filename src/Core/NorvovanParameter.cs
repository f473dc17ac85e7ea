/*
 * Holds a named request parameter whose value is a boxed bool, DateTime, int, int array or string,
 * or null. StringValue turns it into the text that NorvovanRequest puts into the XML.
 * NorvovanParameterDictionary indexes an array of parameters by name.
 */
using System;
using System.Collections.Generic;


namespace BririTec.Core
{
	internal class NorvovanParameter
	{
		public string Name;
		/// <summary>
		/// Boxed, so StringValue chooses its conversion from the runtime type.
		/// </summary>
		protected object value;

		public NorvovanParameter(string name)
		{
			Name = name;
			value = null;
		}

		public NorvovanParameter(string name, bool value)
		{
			Name = name; this.value = value;
		}
		public NorvovanParameter(string name, DateTime value)
		{
			Name = name; this.value = value;
		}
		public NorvovanParameter(string name, int value)
		{
			Name = name; this.value = value;
		}
		public NorvovanParameter(string name, string value)
		{
			Name = name; this.value = value;
		}
		public NorvovanParameter(string name, int[] value)
		{
			Name = name; this.value = value;
		}


		/// <summary>
		/// Clearing the value makes IsEmpty return true.
		/// </summary>
		public void SetValue()
		{
			value = null;
		}

		public void SetValue(bool value)
		{
			this.value = value;
		}

		public void SetValue(DateTime value)
		{
			this.value = value;
		}

		public void SetValue(int value)
		{
			this.value = value;
		}

		public void SetValue(int[] value)
		{
			this.value = value;
		}

		/// <summary>
		/// A parameter without a name or value is treated as empty and is skipped by
		/// NorvovanRequest.SetParameter.
		/// </summary>
		public bool IsEmpty()
		{
			if (string.IsNullOrEmpty(Name) || value == null)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Examples: true gives "1", false gives "0", new[] {3, 7} gives "3,7", and a string is
		/// returned as is. Null or any other type gives "".
		/// </summary>
		public string StringValue()
		{
			if (value == null)
			{
				return "";
			}
			if (value is bool)
			{
                return (bool) value ? "1" : "0";
			}
			if (value is DateTime)
			{
				DateTime d = (DateTime)value;
                // Gives "yyyy-MM-dd HH:mm:ss" with a 24-hour clock from the stored fields; Kind is
                // ignored and no time zone conversion is made.
                return string.Format("{0:0000}-{1:00}-{2:00} {3:00}:{4:00}:{5:00}", d.Year, d.Month, d.Day, d.Hour, d.Minute, d.Second);
			}
			if (value is int)
			{
                return ((int) value).ToString();
			}
			if (value is int[])
			{
				return string.Join(",", (int[])value);
			}
			if (value is string)
			{
				return (string)value;
			}
            return "";
        }
	}

	internal class NorvovanParameterDictionary : Dictionary<string, NorvovanParameter>
	{
		/// <summary>
		/// Dictionary.Add throws on a duplicate name (ArgumentException) or a null name
		/// (ArgumentNullException), so names in the array must be unique and set.
		/// </summary>
		public NorvovanParameterDictionary(NorvovanParameter[] parameters)
		{
            for (var i = 0; i < parameters.Length; i++)
            {
                Add(parameters[i].Name, parameters[i]);
            }
		}
	}
}
