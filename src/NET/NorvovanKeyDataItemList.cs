/*
 * Exposes a list of key data items to COM callers through a count and index access, while filling
 * and clearing happen only inside the assembly through ItemList and Clear.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using BririTec.COM;
using BririTec.Core;

namespace BririTec.NET
{
    [ClassInterface(ClassInterfaceType.None), Guid("93624C03-8F1E-47D4-BA18-F6EDA1341B13")]
    [ComDefaultInterface(typeof(INorvovanKeyDataItemList)), ComVisible(true)]
    public class NorvovanKeyDataItemList : NorvovanBase, INorvovanKeyDataItemList
    {
        internal List<INorvovanKeyDataItem> ItemList;

        internal NorvovanKeyDataItemList(NorvovanContext norvovanContext, NorvovanClient norvovanClient)
            : base(norvovanContext, norvovanClient)
        {
            ItemList = new List<INorvovanKeyDataItem>();
        }

        public int ItemCount
        {
            get { return ItemList.Count; }
        }

        /// <summary>
        /// A negative or too large pos throws inside the try and gives null instead of an
        /// exception.
        /// </summary>
        public INorvovanKeyDataItem GetItem(int pos)
        {
            try
            {
                return ItemList[pos];
            }
            catch
            {
                return null;
            }
        }

        internal void Clear()
        {
            ItemList.Clear();
        }
    }
}
