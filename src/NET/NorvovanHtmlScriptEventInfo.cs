/*
 * Carries the name of a script event and its arguments keyed by name, exposed to COM; Clone makes
 * a separate copy by calling Copy with no destination.
 */
namespace BririTec.NET
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;

    using BririTec.COM;

    [ClassInterface(ClassInterfaceType.None), Guid("347A874A-83C2-495A-91CE-36D38353801A")]
    [ComDefaultInterface(typeof(COM.INorvovanHtmlScriptEventInfo))]
    [ComVisible(true)]
    public class NorvovanHtmlScriptEventInfo : COM.INorvovanHtmlScriptEventInfo, ICloneable
    {
        internal string eventName;
        internal Dictionary<string, object> eventArgs;

        internal NorvovanHtmlScriptEventInfo()
        {
            eventName = "";
            eventArgs = new Dictionary<string, object>();
        }

        public object Clone()
        {
            return Copy(this, null);
        }

        /// <summary>
        /// dstObject must be null or of this type, since another type leaves info2 null and the
        /// next line throws. The destination gets a fresh dictionary holding the same value
        /// references, so adding or removing entries in one map leaves the other unchanged. A
        /// source of another type yields a null name and no arguments.
        /// </summary>
        public object Copy(object srcObject, object dstObject)
        {
            NorvovanHtmlScriptEventInfo ex = srcObject as NorvovanHtmlScriptEventInfo;
            NorvovanHtmlScriptEventInfo info2 = (dstObject == null) ? new NorvovanHtmlScriptEventInfo() : (dstObject as NorvovanHtmlScriptEventInfo);
            info2.eventName = ((ex == null) ? null : ex.eventName);
            info2.eventArgs = new Dictionary<string, object>();
            if (ex != null)
            {
                foreach (KeyValuePair<string, object> pair in ex.eventArgs)
                {
                    info2.eventArgs[pair.Key] = pair.Value;
                }
            }
            return info2;
        }

        public string EventName
        {
            get { return eventName; }
        }

        /// <summary>
        /// A missing key, a null stored value or a null argName each throw inside the try and give
        /// defaultValue.
        /// </summary>
        public string GetArgValueString(string argName, string defaultValue = "")
        {
            try
            {
                return eventArgs[argName].ToString();
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Adds the entry or overwrites an existing one; a null argName throws to the caller.
        /// </summary>
        public void SetArgValueString(string argName, string argValue)
        {
            eventArgs[argName] = argValue;
        }
    }
}
