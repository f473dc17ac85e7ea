/*
 * Builds a browser query string from named fields, an extended search expression taken from the
 * search filter parameters, and an optional fragment. Fields come first, in the order they were
 * set, then search={...}, then #fragment. GetUrl prefixes the result with the client's base URL
 * and a path.
 */
using Helpers;
using BririTec.Core;
using System;
using System.Collections.Specialized;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.InteropServices;
using System.Security.Policy;

namespace BririTec.NET
{
    [ComVisible(true)]
    [GuidAttribute("A73E106A-183A-4215-8B8A-DF1E02DD8463")]
    [ClassInterfaceAttribute(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(BririTec.COM.INorvovanBrowserQueryString))]
    public class NorvovanBrowserQueryString : NorvovanBase, BririTec.COM.INorvovanBrowserQueryString
    {
        internal NorvovanSearchFilterParameters searchFilterParameters;
        /// <summary>
        /// A default NameValueCollection compares keys without regard to case and keeps their
        /// insertion order, which is the order used in ToString.
        /// </summary>
        internal NameValueCollection fieldList;

        internal NorvovanBrowserQueryString(NorvovanContext norvovanContext, NorvovanClient norvovanClient)
            : base(norvovanContext, norvovanClient)
        {
            this.fieldList = new NameValueCollection();            
            this.searchFilterParameters = new NorvovanSearchFilterParameters(norvovanContext, norvovanClient);
            // Runs only after both members exist, since Reset clears them both.
            this.Reset();
        }

        public void Reset()
        {
            this.fieldList.Clear();
            this.SearchFilterParameters.Reset();
        }

        /// <summary>
        /// A blank name is ignored, and the name is trimmed. A null or blank value is stored as an
        /// empty string, and setting an existing name replaces its value instead of adding a second
        /// one.
        /// </summary>
        public void SetField(String unescapedName, String unescapedValue)
        {
            if (String.IsNullOrWhiteSpace(unescapedName)) { return; }
            String nameStr = unescapedName.Trim();
            String valueStr = unescapedValue; if (String.IsNullOrWhiteSpace(unescapedValue)) { valueStr = ""; }
            this.fieldList.Set(nameStr, valueStr);
        }

        public BririTec.COM.INorvovanSearchFilterParameters SearchFilterParameters { get { return this.searchFilterParameters; } }
        public string Fragment { get; set; }

        /// <summary>
        /// Names and values are percent-escaped, so a field a = "x y" becomes "a=x%20y".
        /// </summary>
        public override String ToString()
        {            
            String queryString = "";
            String name;
            String value;

            for (int i = 0; i < this.fieldList.Count; i++)
            {
                if (queryString != "") { queryString += "&"; }
                name = this.fieldList.Keys[i];
                value = this.fieldList[i];
                queryString += System.Uri.EscapeDataString(name) + "=" + System.Uri.EscapeDataString(value);            
            }

            // --- Extended Search Expression ---
            String searchExpr = this.searchFilterParameters.GetQueryString();
            if (String.IsNullOrWhiteSpace(searchExpr) == false) 
            {
                if (queryString != "") { queryString += "&"; }
                // Only the content is escaped; the braces stay literal around it.
                queryString += ("search={" + System.Uri.EscapeDataString(searchExpr) + "}");                
            }
            // --- Fragment ---
            if (String.IsNullOrWhiteSpace(this.Fragment) == false) 
            {
                // This writes back to the property, so ToString has a side effect: a Fragment of
                // "##top" is stored as "top" and produces "#top".
                this.Fragment = this.Fragment.TrimStart(new char[] { '#' });
                if (String.IsNullOrWhiteSpace(this.Fragment) == false)
                {
                    queryString += ("#" + this.Fragment);
                }
            }

            return queryString;
        }

        public String GetUrl(string relativePath)
        {
            return this.norvovanClient.NorvovanBaseUrl + relativePath + "?" + this.ToString();
        }

        public void AddSecurityToken(string sToken)
        {
            // A blank token falls back to the client's session cookie value; either way it
            // replaces any earlier stoken field.
            if (String.IsNullOrWhiteSpace(sToken)) { sToken = this.norvovanClient.IcFilterSessionCookieValue; }
            this.SetField("stoken", sToken);
        }
   }
}
