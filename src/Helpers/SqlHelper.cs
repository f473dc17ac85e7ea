/*
 * Wraps a string as an N'...' SQL literal with single quotes doubled; a null or blank string gives
 * N''.
 */
using System;

namespace Helpers
{
    class SqlHelper
    {
        public static String SqlNVarchar(String str)
        {
            if (String.IsNullOrWhiteSpace(str)) { return "N''"; }
            return "N'" + str.Replace("'", "''") + "'";
        }
    }
}
