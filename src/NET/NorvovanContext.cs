/*
 * Holds the shared state behind every client: one proxy setting, one cookie holder and an Internet
 * Explorer attach flag, all created in the constructor. GetNorvovanClient checks a base URL and
 * creates clients that receive this context. Attaching switches the proxy to the system proxy and
 * sets the flag. Detaching clears the flag and can reset the cookie, but does not change the proxy
 * type. Each method reports failures as return codes in a NorvovanResult instead of throwing, and
 * tags each code with its own sourceCookieLocation string.
 */
using System;
using System.Linq;
using BririTec.Core;
using BririTec.COM;
using System.Security.Cryptography;
using System.Windows;
using System.Web;
using System.Runtime.InteropServices;
using System.Xml.XPath;

namespace BririTec.NET
{
/// <summary>
/// This class represents an access point for accessing all function provided by NORVOVAN Developer API.
/// </summary>
[Guid("693152CC-E8F3-4DB3-B5D3-82C33B9420B2")]
[ComVisible(true)]
[ClassInterface(ClassInterfaceType.None)]
[ComDefaultInterface(typeof(INorvovanContext))]
public class NorvovanContext : INorvovanContext
{
    protected bool bAttachedToInternetExplorer;
    internal NorvovanProxy proxy;
    internal NorvovanCookie cookie;

    public NorvovanContext()
    {
        // The cookie gets a reference back to this context, so it must be created in the
        // constructor, where the context already exists.
        cookie = new NorvovanCookie(this);
        proxy = new NorvovanProxy();
    }

    public INorvovanResult AttachToInternetExplorer()
    {
        string sourceCookieLocation = "BririTec.NorvovanContext.AttachToInternetExplorer()"; NorvovanResult result = new NorvovanResult();
        try
        {
            // The flag is set only after the proxy type is assigned, so if the setter throws the
            // context still reports itself as detached.
            Proxy.ProxyType = EnumNorvovanProxyType.SystemProxy;
            this.bAttachedToInternetExplorer = true;
        }
        catch (Exception exp)
        {
            result.AddReturnCode(EnumNorvovanReturnCode.Error_InternalException, sourceCookieLocation);
            result.AddException(exp);
        }
        return result;
    }

    public INorvovanResult DetachFromInternetExplorer(bool clearCookie)
    {
        string sourceCookieLocation = "BririTec.NorvovanContext.DetachFromInternetExplorer()"; NorvovanResult result = new NorvovanResult();
        try
        {
            bAttachedToInternetExplorer = false;
            if(clearCookie)
            {
                // The cookie is reset only when the caller asks; otherwise it is kept for a later
                // attach or for clients that still hold this context.
                cookie.Reset();
            }
        }
        catch (Exception exp)
        {
            result.AddReturnCode(EnumNorvovanReturnCode.Error_InternalException, sourceCookieLocation);
            result.AddException(exp);
        }
        return result;
    }

    public bool IsAttachedToInternetExplorer
    {
        get { return bAttachedToInternetExplorer; }
    }


    public INorvovanProxy Proxy
    {
        get { return proxy; }
    }


    /// <summary>
    /// Failures come back as return codes in the result; norvovanClient stays null on every failure
    /// path.
    /// </summary>
    public INorvovanResult GetNorvovanClient(string norvovanBaseUrl, out INorvovanClient norvovanClient)
    {
        string sourceCookieLocation = "BririTec.NorvovanContext.GetNorvovanClient()"; NorvovanResult result = new NorvovanResult();

        // C# requires the out parameter to be assigned before any return, including the early
        // return for a blank URL below.
        norvovanClient = null;

        if (string.IsNullOrWhiteSpace(norvovanBaseUrl))
        {
            result.AddReturnCode(EnumNorvovanReturnCode.Error_UnspecifiedNorvovanBaseUrl, sourceCookieLocation);
            return result;
        }

        string sMachine; Uri uriNorvovan;
        // GetBaseUrl splits the URL into a machine string and a Uri. If it fails, its own codes
        // are appended after Error_InvalidNorvovanBaseUrl, so the caller sees both the general and
        // the specific reason.
        NorvovanResult tmpResult = NorvovanUtility.GetBaseUrl(norvovanBaseUrl, out sMachine, out uriNorvovan);
        if(tmpResult.HasErrors)
        {
            norvovanClient = null;
            result.AddReturnCode(EnumNorvovanReturnCode.Error_InvalidNorvovanBaseUrl, sourceCookieLocation);
            result.Append(tmpResult);
        }
        else
        {
            // Every client made here receives this same context, so clients from one context share
            // its proxy and cookie objects.
            norvovanClient = new NorvovanClient(this, uriNorvovan, sMachine);
        }

        return result;
    }

}//class
}//namespace
