/*
 * Turns strings into ints, bools and dates using the invariant culture, giving a default instead
 * of throwing on bad input. Both bool overloads go through an int parse, so booleans are read as
 * numbers.
 */
namespace Helpers
{
    using System;
    using System.Globalization;

    internal static class ParseHelper
    {
        /// <summary>
        /// Despite its name this overload parses a date with the invariant culture. Failure
        /// gives defaultValue, which is null by default.
        /// </summary>
        public static DateTime? TryParseInt(string str, DateTime? defaultValue = new DateTime?())
        {
            try
            {
                return new DateTime?(DateTime.Parse(str, (IFormatProvider) CultureInfo.InvariantCulture));
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// NumberStyles.Integer allows surrounding white space and a leading sign but no thousands
        /// separator or decimal point. So " -7 " gives -7, while "1,000", "1.5", null or a value
        /// past int range give defaultValue.
        /// </summary>
        public static int TryParseInt(string str, int defaultValue = 0)
        {
            try
            {
                int result = 0;
                if (int.TryParse(str, NumberStyles.Integer, CultureInfo.InvariantCulture.NumberFormat, out result))
                {
                    return result;
                }
            }
            catch
            {
            }
            return defaultValue;
        }

        /// <summary>
        /// int.Parse throws on null, bad format or overflow, and each of these gives defaultValue,
        /// which is null unless one is passed.
        /// </summary>
        public static int? TryParseInt(string str, int? defaultValue = new int?())
        {
            try
            {
                return new int?(int.Parse(str, (IFormatProvider) CultureInfo.InvariantCulture.NumberFormat));
            }
            catch
            {
            }
            return defaultValue;
        }

        /// <summary>
        /// The int overload turns a failed parse into 0, so any nonzero integer gives true, and
        /// text such as "true" or "" gives false.
        /// </summary>
        public static bool TryParseBool(string str, bool defaultValue = false)
        {
            try
            {
                return (TryParseInt(str, 0) != 0);
            }
            catch
            {
            }
            return defaultValue;
        }

        /// <summary>
        /// Uses the nullable int overload, so only a parsed number becomes a bool: "0" gives false,
        /// "-3" gives true, and "true" gives defaultValue.
        /// </summary>
        public static bool? TryParseBool(string str, bool? defaultValue = new bool?())
        {
            try
            {
                int? number = TryParseInt(str, new int?());
                return number.HasValue ? new bool?(number.Value != 0) : defaultValue;
            }
            catch
            {
            }
            return defaultValue;
        }

        /// <summary>
        /// AllowWhiteSpaces accepts white space around and inside the text; on failure the out
        /// value is set to defaultValue and false is returned.
        /// </summary>
        public static bool TryParseDateTime(string str, out DateTime dateTime, DateTime defaultValue)
        {
            DateTime time;
            if (DateTime.TryParse(str, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out time))
            {
                dateTime = time;
                return true;
            }
            dateTime = defaultValue;
            return false;
        }

        public static bool TryParseVariantDateTime(string str, out DateTime? dateTime, DateTime? defaultValue)
        {
            DateTime time;
            if (DateTime.TryParse(str, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out time))
            {
                dateTime = new DateTime?(time);
                return true;
            }
            dateTime = defaultValue;
            return false;
        }
    }
}
