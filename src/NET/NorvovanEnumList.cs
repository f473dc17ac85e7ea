/*
 * Exposes a read-only list of enumeration values to COM. Items can be looked up by position, by
 * value id or by raw text. ToString joins the raw values into one display string.
 */
using Helpers;
using BririTec.Core;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.InteropServices;
using System.Security.Policy;

namespace BririTec.NET
{
   [ComVisible(true)]
   [Guid("F7642199-F325-42EA-B09B-24C0D701272A")]
   [ClassInterface(ClassInterfaceType.None)]
   [ComDefaultInterface(typeof(BririTec.COM.INorvovanEnumList))]
   public class NorvovanEnumList : NorvovanBase, BririTec.COM.INorvovanEnumList       
   {
       internal List<NorvovanEnum> itemList;

       internal NorvovanEnumList(NorvovanContext norvovanContext, NorvovanClient norvovanClient)
           : base(norvovanContext, norvovanClient) { this.itemList = new List<NorvovanEnum>(); }

       public int ItemCount { get { return this.itemList.Count; } }

       /// <summary>
       /// An out-of-range index is caught and gives null, which COM callers see as Nothing.
       /// </summary>
       public BririTec.COM.INorvovanEnum GetItem(int pos)
       {
           BririTec.COM.INorvovanEnum norvovanEnum = null;
           try
           {
               norvovanEnum = (BririTec.COM.INorvovanEnum)  this.itemList[pos];
               return norvovanEnum;
           }
           catch
           {
               return null; // Nothing
           }
       }

       /// <summary>
       /// Scans in order and returns the first match, so the earliest of any duplicate ids wins;
       /// with no match it returns null.
       /// </summary>
       public BririTec.COM.INorvovanEnum GetItemByIdAttrValue(int idAttrValue)
       {
           NorvovanEnum thisNorvovanEnum;

           for (int i = 0; i < this.ItemCount; i++)
           {
               thisNorvovanEnum = (NorvovanEnum) this.itemList[i];
               if (thisNorvovanEnum.idAttrValue == idAttrValue) { return thisNorvovanEnum; }
           }
           return null;
       }

       public BririTec.COM.INorvovanEnum GetItemByAttrValue(string attrValue)
       {
           NorvovanEnum thisNorvovanEnum;

           for (int i = 0; i < this.ItemCount; i++)
           {
               thisNorvovanEnum = (NorvovanEnum)this.itemList[i];
               // The comparison ignores case and uses the current culture, so "red" finds "Red".
               if (String.Compare(thisNorvovanEnum.attrValue, attrValue, true) == 0) { return thisNorvovanEnum; }
           }
           return null;
       }

       /// <summary>
       /// A single item is shown bare, for example "Red"; two or more are each wrapped, as in
       /// "(Red), (Blue)". Raw AttrValue is used, not the translation. Called from C# with no
       /// argument, ToString() binds to object.ToString, so pass an argument, even null, to reach
       /// this overload.
       /// </summary>
       public String ToString(BririTec.COM.INorvovanDataFormat dataFormat = null)
       {
           if (dataFormat == null) { dataFormat = this.norvovanClient.Default_NorvovanDataFormat; }
           String valueString = "";
           
           try
           {
               for (int i = 0; i < this.ItemCount; i++)
               {
                   NorvovanEnum thisItem = (NorvovanEnum) this.itemList[i];
                   if (valueString != "") { valueString += ", "; }
                   if (this.ItemCount > 1)
                   {
                       valueString += "(" + thisItem.AttrValue + ")";
                   }
                   else
                   {
                       valueString += thisItem.AttrValue;
                   }
               }
               return valueString;
           }
           catch
           {
               return "?";
           }                      
       }   
   }
}
