/*
 * Wraps a WPF browser control in a WinForms UserControl that COM clients can host as an ActiveX
 * control. The constructor builds an ElementHost whose child is the WPF control, then gives the
 * embedded web browser a script manager that wraps this control. Navigate, InvokeScript and
 * CurrentUrl pass straight through to that child. Script events reach subscribers only through
 * RaiseEvent. The static register and unregister hooks add and remove the registry entries COM
 * needs to load the control.
 */
namespace BririTec
{
  using COM;
  using Core;
  using Microsoft.Win32;
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Drawing;
  using System.Reflection;
  using System.Runtime.InteropServices;
  using System.Text;
  using System.Windows.Forms;
  using Integration = System.Windows.Forms.Integration;
  using BririTec.NET;

  [Guid("9D218D3A-6A46-4D61-B4F9-6620287B0C4F")]
  [ProgId("BririTec.NorvovanBrowserControl")]
  [ClassInterface(ClassInterfaceType.AutoDual)]
  [ComSourceInterfaces(typeof(INorvovanBrowserControlEvents))]
  [ComDefaultInterface(typeof(INorvovanBrowserControl))]
  [ComVisible(true)]
  public class NorvovanBrowserControl : UserControl, INorvovanBrowserControl, INorvovanHtmlScriptManager
  {
    /// <summary>
    /// Keeps this delegate type out of the COM type library.
    /// </summary>
    [ComVisible(false)]
    public delegate void ScriptEventHandler(INorvovanHtmlScriptEventInfo uploadInfo);
    private ScriptEventHandler scriptEvent;

    private NorvovanClient norvovanClient;
    private Uri targetUri;

    private IContainer components;
    Integration.ElementHost elementHost;
    BririTec.WPF.BrowserControl wpfBrowserControl;

    public NorvovanBrowserControl()
    {
      // Must run before the next line, because browserControl reads elementHost.Child, which is
      // null until InitializeComponent sets it.
      this.InitializeComponent();

      this.browserControl.webBrowser.ObjectForScripting = new NorvovanHtmlScriptManager(this);
    }

    [ComRegisterFunction]
    public static void RegisterClass(string key)
    {
      // The key arrives as a full registry path; removing the hive prefix lets it be opened
      // relative to Registry.ClassesRoot.
      StringBuilder builder = new StringBuilder(key);
      builder.Replace("HKEY_CLASSES_ROOT\\", String.Empty);
      RegistryKey regKey = Registry.ClassesRoot.OpenSubKey(builder.ToString(), true);
      // An empty Control subkey marks the class as an ActiveX control for host containers.
      RegistryKey controlKey = regKey.CreateSubKey("Control");
      controlKey.Close();
      RegistryKey inprocServer32 = regKey.OpenSubKey("InprocServer32", true);
      // CodeBase lets COM find the assembly by file path rather than only in the global assembly
      // cache.
      inprocServer32.SetValue("CodeBase", Assembly.GetExecutingAssembly().CodeBase);
      inprocServer32.Close();
      regKey.Close();
    }

    [ComUnregisterFunction]
    public static void UnregisterClass(string key)
    {
      StringBuilder builder = new StringBuilder(key);
      builder.Replace(@"HKEY_CLASSES_ROOT\", String.Empty);
      RegistryKey regKey = Registry.ClassesRoot.OpenSubKey(builder.ToString(), true);
      // Returns quietly if the class key is already gone.
      if (regKey == null)
        return;
      regKey.DeleteSubKey("Control", false);
      RegistryKey inprocServer32 = regKey.OpenSubKey("InprocServer32", true);
      inprocServer32.DeleteValue("CodeBase", false);
      inprocServer32.Close();
      regKey.Close();
    }

    public event ScriptEventHandler ScriptEvent
    {
      add
      {
        ScriptEventHandler handler;
        // Lock-free subscribe: if another thread swaps the delegate between the read and
        // CompareExchange, the returned value differs and the loop retries with the newer list.
        ScriptEventHandler oldHandler = this.scriptEvent;
        do
        {
          handler = oldHandler;
          Delegate combined = Delegate.Combine(handler, value);
          oldHandler = System.Threading.Interlocked.CompareExchange(ref this.scriptEvent, (ScriptEventHandler)combined, handler);
        }
        while (oldHandler != handler);
      }
      remove
      {
        ScriptEventHandler handler;
        ScriptEventHandler oldHandler = this.scriptEvent;
        do
        {
          handler = oldHandler;
          // Delegate.Remove leaves the list unchanged when the handler was never added.
          Delegate remaining = Delegate.Remove(handler, value);
          oldHandler = System.Threading.Interlocked.CompareExchange<ScriptEventHandler>(ref this.scriptEvent, (ScriptEventHandler)remaining, handler);
        }
        while (oldHandler != handler);
      }
    }

    public void RaiseEvent(INorvovanHtmlScriptEventInfo eventInfo)
    {
      // Does nothing when no handler is subscribed.
      if (this.scriptEvent != null)
        this.scriptEvent(eventInfo);
    }

    /// <summary>
    /// Null or whitespace URLs become an empty string, so callers never receive null.
    /// </summary>
    public string CurrentUrl { get { return string.IsNullOrWhiteSpace(this.browserControl.CurrentUrl) ? "" : this.browserControl.CurrentUrl; } }
    public INorvovanResult Navigate(INorvovanClient norvovanClient, string relativePageUrl, string escapedQueryString = "")
    {
      return this.browserControl.Navigate(norvovanClient, relativePageUrl, escapedQueryString);
    }
    public object InvokeScript(string scriptName, object arg1 = null, object arg2 = null, object arg3 = null, object arg4 = null, object arg5 = null, object arg6 = null, object arg7 = null, object arg8 = null, object arg9 = null, object arg10 = null)
    {
      // Always passes ten arguments; for example, InvokeScript("f", 1) sends 1 followed by nine
      // nulls.
      return this.browserControl.InvokeScript(scriptName, new object[] { arg1, arg2, arg3, arg4, arg5, arg6, arg7, arg8, arg9, arg10 });
    }

    private BririTec.WPF.BrowserControl browserControl
    {
      get
      {
        // Yields null if the host's child is not the WPF browser control.
        return this.elementHost.Child as BririTec.WPF.BrowserControl; 
      }
    }
    
    // Inner Form Controls
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
        components.Dispose();
      // Disposes the web browser as well as the components container.
      if (disposing)
        this.browserControl.webBrowser.Dispose();
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.elementHost = new System.Windows.Forms.Integration.ElementHost();
      this.wpfBrowserControl = new BririTec.WPF.BrowserControl();
      this.SuspendLayout();
      this.elementHost.Dock = System.Windows.Forms.DockStyle.Fill;
      this.elementHost.Location = new System.Drawing.Point(0, 0);
      this.elementHost.Name = "elementHost";
      this.elementHost.Size = new System.Drawing.Size(351, 239);
      this.elementHost.TabIndex = 0;
      this.elementHost.Text = "elementHost";
      this.elementHost.Child = this.wpfBrowserControl;
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.elementHost);
      this.Name = "NorvovanBrowserControl";
      this.Size = new System.Drawing.Size(351, 239);
      this.ResumeLayout(false);
    }
  }
}
