using System;
using System.Runtime.InteropServices;
namespace BririTec.COM
{
    /// <summary>
    /// Options of an object search, sent as the int parameter Options. NoPartialRecordCount asks
    /// the server for the exact RecordCount instead of a partial one.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public enum EnumNorvovanFindOptions : int
    {
        None = 0,
        NoPartialRecordCount = 1,
    }
}
