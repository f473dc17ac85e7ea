/*
 * Holds one keyed data record with its type, number, text payload, data type and expiration. The
 * constructor calls Reset, so each new item starts from the defaults Reset sets.
 */
namespace BririTec.NET
{
    using System;
    using System.Runtime.InteropServices;

    using BririTec.COM;
    using BririTec.Core;

    [Guid("EC4737C3-AD75-4C43-A68D-335AB4CF453B"), ClassInterface(ClassInterfaceType.None), ComDefaultInterface(typeof(COM.INorvovanKeyDataItem)), ComVisible(true)]
    public class NorvovanKeyDataItem : NorvovanBase, COM.INorvovanKeyDataItem
    {
        internal NorvovanKeyDataItem(NorvovanContext norvovanContext, NorvovanClient norvovanClient)
            : base(norvovanContext, norvovanClient)
        {
            Reset();
        }

        public string RecordKey { get; set; }

        public EnumNorvovanKeyDataRecordType RecordType { get; set; }

        public int RecordNumber { get; set; }

        public string RecordData { get; set; }

        public string DataType { get; set; }

        public DateTime ExpirationDate { get; set; }

        /// <summary>
        /// Can also be called later to return an item to the same defaults it had when constructed.
        /// </summary>
        public void Reset()
        {
            RecordKey = "";
            RecordType = EnumNorvovanKeyDataRecordType.RequestComplete;
            RecordNumber = 0;
            RecordData = "";
            DataType = "text";
            ExpirationDate = DateTime.MinValue;
        }
    }
}
