/*
 * Holds the documents of one result in order for COM callers, who read them by count and by
 * zero-based position.
 */
using System;
using System.Collections.Generic;
using BririTec.Core;
using BririTec.COM;
using Helpers;
using Newtonsoft.Json;
using System.Runtime.InteropServices;

namespace BririTec.NET
{
//=======================================================
[Guid("8D6CD290-E9E5-4032-BB79-1B2183365DA4")]
[ComVisible(true)]
[ClassInterface(ClassInterfaceType.None)]
[ComDefaultInterface(typeof(INorvovanDocumentList))]
public class NorvovanDocumentList : NorvovanBase, INorvovanDocumentList
{
    internal List<NorvovanDocument> itemList;

    internal NorvovanDocumentList(NorvovanContext norvovanContext, NorvovanClient norvovanClient)
        : base(norvovanContext, norvovanClient)
    {
        this.itemList = new List<NorvovanDocument>();
    }
        
    public int ItemCount
    {
        get { return this.itemList.Count; }
    }

    public INorvovanDocument GetItem(int pos)
    {
        // An out-of-range position returns null instead of throwing; for example, pos 3 or -1 with
        // three items gives null.
        try { return this.itemList[pos]; } catch { return null; }
    }
}//class

}//namespace
