/*
 * Holds the option flags sent with an action request. Construction and Reset both set the same
 * defaults, so every new instance starts from a known state.
 */
using Helpers;
using BririTec.Core;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.InteropServices;
using System.Security.Policy;

namespace BririTec.NET
{
   [ComVisible(true)]
   [ComDefaultInterface(typeof(BririTec.COM.INorvovanActionNotify))]
   [ClassInterface(ClassInterfaceType.None)]
   [Guid("9AC1C92F-BDFF-47DC-8B2B-67E15B05D390")]

   internal class NorvovanActionNotify : NorvovanBase, BririTec.COM.INorvovanActionNotify
   {        
       internal NorvovanActionNotify(NorvovanContext norvovanContext, NorvovanClient norvovanClient)
           : base(norvovanContext, norvovanClient) 
       {
           Reset(true);
       }
       public int IdAction { get; set; }
       public bool SkipAction { get; set; }
       public bool SkipNotify { get; set; }
       public bool AlwaysNotify { get; set; }
       public bool CheckObjectLock { get; set; }

       /// <summary>
       /// Sets IdAction to 0 and every flag to false except CheckObjectLock, which becomes true.
       /// The fullReset argument does not affect the outcome.
       /// </summary>
       public void Reset(bool fullReset = false)
       {
           IdAction = 0;
           SkipAction = false;
           SkipNotify = false;
           AlwaysNotify = false;
           CheckObjectLock = true;
       }
   }
}
