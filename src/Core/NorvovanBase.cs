/*
 * Gives COM-visible objects a shared base and a few helpers. Each NorvovanBase stores a context
 * and a client, and its URL properties read through that client. NorvovanBaseList wraps a list and
 * answers out-of-range reads with a default value instead of an exception.
 * NorvovanBaseMultivalueEditor does not change any collection; it records edits as a clear flag
 * plus pending add and remove dictionaries. A key derived from each value indexes both
 * dictionaries, and every add or remove cancels the opposite entry, so a key is pending in at most
 * one of them. NorvovanHtmlScriptManager passes event infos to a host and makes new ones by name.
 */
using Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.InteropServices;
using System.Security.Policy;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace BririTec.Core
{
    /// <summary>
    /// With ClassInterfaceType.None no class interface is generated, so COM clients reach this
    /// object only through INorvovanBase.
    /// </summary>
    [ComDefaultInterface(typeof(BririTec.COM.INorvovanBase))]
    [Guid("2BC2203C-06A5-4F40-B2DE-7406E149B32F")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class NorvovanBase : BririTec.COM.INorvovanBase
    {
        /// <summary>
        /// Protected so that derived types can pass the same context and client on to the child
        /// objects they create.
        /// </summary>
        protected BririTec.NET.NorvovanContext norvovanContext;
        protected BririTec.NET.NorvovanClient norvovanClient;

        /// <summary>
        /// Both arguments are stored as given, without a null check, and every property below reads
        /// through norvovanClient.
        /// </summary>
        internal NorvovanBase(BririTec.NET.NorvovanContext norvovanContext, BririTec.NET.NorvovanClient norvovanClient)
        {
            this.norvovanContext = norvovanContext;
            this.norvovanClient = norvovanClient;
        }

        public BririTec.COM.INorvovanContext NorvovanContext {get { return norvovanContext; }}
        public BririTec.COM.INorvovanClient NorvovanClient { get { return norvovanClient; } }

        /// <summary>
        /// Both URL properties read the stored client on each call, so a client given as null makes
        /// them throw NullReferenceException.
        /// </summary>
        public String NorvovanBaseUrl { get { return norvovanClient.NorvovanBaseUrl; } }
        public Uri NorvovanBaseUri { get { return norvovanClient.NorvovanBaseUri; } }
    }

    /// <summary>
    /// Generic types cannot be exposed through COM, so the list stays hidden from it.
    /// </summary>
    [ComVisible(false)]
    public class NorvovanBaseList<TItem> : NorvovanBase, INorvovanBaseList<TItem> 
    {
        /// <summary>
        /// Internal so that code in the same assembly can fill it; this class itself only reads it.
        /// </summary>
        internal List<TItem> itemList;

        internal NorvovanBaseList(BririTec.NET.NorvovanContext norvovanContext, BririTec.NET.NorvovanClient norvovanClient): base(norvovanContext, norvovanClient)
        {
            this.itemList = new List<TItem>();
        }

        public int ItemCount{ get { return itemList.Count; } }

        /// <summary>
        /// Any bad index, negative or past the end, is caught and yields default(TItem): null for
        /// reference types, 0 for int. With three items, GetItem(3) returns the default.
        /// </summary>
        public TItem GetItem(int pos)
        {
            try
            {
                return itemList[pos];
            }
            catch 
            {
                return default(TItem);
            }
        }

    }

    [ComVisible(false)]
    public abstract class NorvovanBaseMultivalueEditor <TKey,TValue> : INorvovanBaseMultivalueEditor<TKey,TValue>
    {           
        
        internal bool flagClear;
        internal Dictionary<TKey, TValue> addDictionary;
        internal Dictionary<TKey, TValue> removeDictionary;

        /// <summary>
        /// Decides which values count as the same entry; two values with equal keys replace each
        /// other in the pending dictionaries.
        /// </summary>
        internal abstract TKey GetValueKey(TValue value);
        
        internal NorvovanBaseMultivalueEditor()
        {
            // The dictionaries must exist before the first AddValue or RemoveValue, which would
            // otherwise throw on null.
            ResetUpdateInfo();
        }

        public bool FlagClear { get { return flagClear; } }
        
        /// <summary>
        /// The clear flag and every pending add and remove are dropped.
        /// </summary>
        public void ResetUpdateInfo()
        {
            this.flagClear = false;
            
            // New dictionaries are allocated rather than cleared, so a reference to the old ones
            // keeps its contents.
            this.addDictionary = new Dictionary<TKey, TValue>();
            this.removeDictionary = new Dictionary<TKey, TValue>();
        }

        /// <summary>
        /// The flag stays true until ResetUpdateInfo; values added after this call are recorded as
        /// additions that follow the clear.
        /// </summary>
        public void RemoveAllValues()
        {            
            this.flagClear = true;
            this.addDictionary.Clear();
            this.removeDictionary.Clear();
        }

        /// <summary>
        /// A second removal of the same key replaces the stored value with the newer one. The
        /// pending add for that key is then cancelled, so AddValue(x) followed by RemoveValue(x)
        /// leaves x only in removeDictionary.
        /// </summary>
        public void RemoveValue(TValue value)
        {
           TKey key = GetValueKey(value);

            if (this.removeDictionary.ContainsKey(key)) { this.removeDictionary.Remove(key); }
            this.removeDictionary.Add(key, value);

            this.addDictionary.Remove(key);
        }

        /// <summary>
        /// Mirrors RemoveValue: the latest value for a key wins, and any pending removal of that
        /// key is cancelled.
        /// </summary>
        public void AddValue(TValue value)
        {
            TKey key = GetValueKey (value);

            if (this.addDictionary.ContainsKey(key)) { this.addDictionary.Remove(key); }
            this.addDictionary.Add(key, value);

            this.removeDictionary.Remove(key);
        }

        /// <summary>
        /// The order matters when both values share a key: remove then add leaves the key only in
        /// addDictionary, ready to be added.
        /// </summary>
        public void ReplaceValue(TValue valueToRemove, TValue valueToAdd)
        {
            this.RemoveValue(valueToRemove);
            this.AddValue(valueToAdd);
        }

        /// <summary>
        /// Clearing first means the clear also drops the pending entries, and only this value is
        /// recorded after it.
        /// </summary>
        public void ReplaceAllWithValue(TValue value)
        {
            this.RemoveAllValues();
            this.AddValue(value);
        }

        /// <summary>
        /// Items are added in index order, so a later item whose key equals an earlier one replaces
        /// it. A null list throws NullReferenceException.
        /// </summary>
        public void AddValues(INorvovanBaseList<TValue> valueList)
        {
            if (valueList.ItemCount > 0)
            {
                for (int i = 0; i < valueList.ItemCount; i++)
                {
                    this.AddValue(valueList.GetItem(i));
                }
            }            
        }
        
        /// <summary>
        /// Items are removed in index order; a null list throws NullReferenceException.
        /// </summary>
        public void RemoveValues(INorvovanBaseList<TValue> valueList)
        {
            if (valueList.ItemCount > 0)
            {
                for (int i = 0; i < valueList.ItemCount; i++)
                {
                    this.RemoveValue(valueList.GetItem(i));
                }
            }
        }

        /// <summary>
        /// All removals are recorded before any addition, so a key that appears in both lists ends
        /// up pending as an add.
        /// </summary>
        public void ReplaceValues(INorvovanBaseList<TValue> valueListToRemove, INorvovanBaseList<TValue> valueListToAdd)
        {
            this.RemoveValues(valueListToRemove);
            this.AddValues(valueListToAdd);
        }

        /// <summary>
        /// Every pending edit is discarded and the flag is set, then the list's values become the
        /// only pending additions.
        /// </summary>
        public void ReplaceAllWithValues(INorvovanBaseList<TValue> valueList)
        {
            this.RemoveAllValues();
            this.AddValues(valueList);
        }

        /// <summary>
        /// The array overloads behave like the list overloads; a null array throws
        /// NullReferenceException on Length.
        /// </summary>
        public void RemoveValues(TValue[] valueArray)
        {
            if (valueArray.Length > 0)
            {
                for (int i = 0; i < valueArray.Length; i++)
                {
                    this.RemoveValue(valueArray[i]);
                }
            }
        }

        public void AddValues(TValue[] valueArray)
        {
            if (valueArray.Length > 0)
            {
                for (int i = 0; i < valueArray.Length; i++)
                {
                    this.AddValue(valueArray[i]);
                }
            }
        }

        /// <summary>
        /// As with the list overload, removals come first, so a key found in both arrays ends up
        /// pending as an add.
        /// </summary>
        public void ReplaceValues(TValue[] valueArrayToRemove, TValue[] valueArrayToAdd)
        {
            this.RemoveValues(valueArrayToRemove);
            this.AddValues(valueArrayToAdd);
        }

        public void ReplaceAllWithValues(TValue[] valueArray)
        {
            this.RemoveAllValues();
            this.AddValues(valueArray);
        }
    }

    [ComVisible(true)]
    public class NorvovanHtmlScriptManager
    {
        internal INorvovanHtmlScriptManager host;
        /// <summary>
        /// Public mutable fields, so COM callers can read or overwrite them.
        /// </summary>
        public string ProgID = "BririTec.NorvovanHtmlScriptManager";
        public string Version = "1.0";

        public NorvovanHtmlScriptManager(INorvovanHtmlScriptManager host)
        {
            this.host = host;
        }

        /// <summary>
        /// The event info is passed to the host unchanged; a null host makes this throw.
        /// </summary>
        public void RaiseEvent(BririTec.COM.INorvovanHtmlScriptEventInfo eventInfo)
        {
            this.host.RaiseEvent(eventInfo);
        }

        /// <summary>
        /// Only eventName is set on the new instance; the other members keep their defaults.
        /// </summary>
        public BririTec.COM.INorvovanHtmlScriptEventInfo CreateEventInfo(string eventName)
        {
            return new BririTec.NET.NorvovanHtmlScriptEventInfo() { eventName = eventName };
        }
    }
}
