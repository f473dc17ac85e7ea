/*
 * Defines the abstract base for paged queries. Callers set the search, page expression, order and
 * page size, then call GetPage or GetAll. The subclass fills the record, page and subject
 * counters, which are exposed read-only.
 */
using ADODB;
using Helpers;
using BririTec.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.InteropServices;
using System.Security.Policy;

namespace BririTec.Core
{
   [ComVisibleAttribute(false)]
   public abstract class NorvovanBaseSelector : BririTec.Core.NorvovanBase
   {        

       [ComVisible(true)]
       public abstract void Reset(Boolean fullReset);

       [ComVisible(true)]
       public string SearchExpression { get; set; }
       [ComVisible(true)]
       public string PageExpression { get; set; }
       [ComVisible(true)]
       public String OrderBy { get; set; }
       [ComVisible(true)]
       public int PageSize { get; set; }

       [ComVisible(true)]
       public BririTec.COM.INorvovanResult GetAll()
       {
           // Reset(false) runs first, so the query settings go back to the subclass defaults
           // before page 1 is fetched. In NorvovanEnumSelector this empties SearchExpression and
           // sets PageSize to 0.
           this.Reset(false);
           return this.GetPage(1);
       }

       [ComVisible(true)]
       public abstract BririTec.COM.INorvovanResult GetPage(int pageNumber);

       [ComVisible(true)]
       public int RecordCount 
       { 
           get
           {
               return this.recordCount;
           }
       }

       [ComVisible(true)]
       public int PageCount
       {
           get
           {
               return this.pageCount;
           }
       }

       [ComVisible(true)]
       public int PageNumber
       {
           get
           {
               return this.pageNumber;
           }
       }

       /// <summary>
       /// Builds a recordset from items already fetched and returns it through the out parameter.
       /// </summary>
       public abstract BririTec.COM.INorvovanResult GetAdoRecordset(out ADODB.Recordset adoRecordset, BririTec.COM.INorvovanDataFormat dataFormat = null);
       
       [ComVisible(true)]
       public int QueryIdSubject
       {
           get
           {
               return this.queryIdSubject;
           }
       }

       /// <summary>
       /// Written only by subclasses, normally in GetPage.
       /// </summary>
       protected int recordCount;
       protected int pageCount;
       protected int pageNumber;
       protected int queryIdSubject;
       

       internal NorvovanBaseSelector(BririTec.NET.NorvovanContext norvovanContext, BririTec.NET.NorvovanClient norvovanClient)
           : base(norvovanContext, norvovanClient) 
       {
           this.queryIdSubject = 0;
           // Calling the abstract Reset here runs the subclass override before the subclass
           // constructor body, so that override must cope with fields the subclass has not yet
           // initialized.
           this.Reset(true);
       }
   }
}
