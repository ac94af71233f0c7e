/*
 * Manages one shared native HDR Light Studio library for many editor objects, of which at most one
 * is active at a time. The static IsRunning setter loads the library (a version 5 or version 4
 * wrapper), hooks its four callbacks, and disposes it when unloaded or when the application exits.
 * Activating an instance first saves the previous instance's state string into that instance's
 * cache, then pushes its own cached state into the library. Library callbacks reach static
 * handlers that forward to the active instance. That instance moves onto its dispatcher thread,
 * refreshes IsModified, TargetFile and BackgroundFile from the state XML, and raises Event.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using System.Xml;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.General;
using Daldarix.Common.Interfaces;
using Daldarix.Exchange.Common.PlugIn;
using Daldarix.Exchange.Util;

namespace Daldarix.Plugin.Hdrls
{
  [PlugIn("HDR Light Studio", Version = "1.0.0.0")]
  public class HdrLightStudio : DispatcherObject, IHdrEditor, IDisposable
  {
    private static readonly ILog log = LogManager.GetLogger();

    #region DLL Loading

    /// <summary>
    /// Only the IsRunning setter takes this lock, around creating and disposing the shared library
    /// object.
    /// </summary>
    private static readonly object Lock = new object();
    /// <summary>
    /// The library wrapper shared by every instance; null means not running.
    /// </summary>
    private static IHdrDll dll;

    /// <summary>
    /// Exit is hooked only when a WPF Application exists when the type is first used; otherwise the
    /// library is released only by setting IsRunning to false.
    /// </summary>
    static HdrLightStudio()
    {
      var app = Application.Current;
      if (app != null)
      {
        app.Exit += app_Exit;
      }
    }

    /// <summary>
    /// Clears the active slot without calling Suspend, so the active instance's cache is not
    /// refreshed from the library.
    /// </summary>
    static void app_Exit(object sender, ExitEventArgs e)
    {
      if (dll != null)
      {
        dll.Dispose();
        dll = null;
      }
      TheActiveInstance = null;
    }

    protected static bool IsRunning
    {
      get { return dll != null; }
      // Setting true loads the library under a double-checked lock. A load failure is logged and
      // leaves dll null, so the setter returns and IsRunning stays false. Setting false disposes
      // the library and clears the active slot without Suspend.
      set
      {
        if (IsRunning == value)
          return;
        if (value)
        {
          lock (Lock)
          {
            if (dll == null)
            {
              try
              {
                dll = HDRLightStudioUtils.Hdrlsv5Installed ? new HdrDll5() : (IHdrDll) new HdrDll4();
                // The handlers are static, so they route through TheActiveInstance rather than any
                // particular instance.
                dll.OnCurrentNodeMoved += CurrentNodeMovedEvent;
                dll.OnEnvMapUpdate += EnvMapUpdateEvent;
                dll.OnLiveUpdateFile += OnLiveUpdateFileEvent;
                dll.OnVisibilityChanged += OnVisibilityChangedEvent;
              } 
              catch(Exception ex)
              {
                log.Error("Failed to load the HDRLightStudio dll", ex);
              }
            }
          }
          if (dll == null)
            return;
          // Runs only when the value changes from false to true and a library exists.
          dll.LightPaintingDisabled = true;
        }
        else
        {
          lock (Lock)
          {
            if (dll != null)
            {
              dll.Dispose();
              dll = null;
            }
          }
          TheActiveInstance = null;
        }
      }
    }

    /// <summary>
    /// Reads null and ignores writes while the library is not loaded.
    /// </summary>
    private static string ExternalState
    {
      get { return IsRunning ? dll.State : null; }
      set
      {
        if (IsRunning)
          dll.State = value;
      }
    }

    private static bool ExternalVisible
    {
      get { return IsRunning && dll.IsVisible; }
      set
      {
        if (IsRunning)
          dll.IsVisible = value;
      }
    }

    #endregion

    #region Dispose/Finalization

    ~HdrLightStudio()
    {
      Dispose(false);
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    private bool disposed;

    /// <summary>
    /// Only an explicit Dispose deactivates the instance: it saves state, hides the window and
    /// frees the active slot. The finalizer path touches no shared state. The library stays loaded,
    /// and repeated calls do nothing.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      if (disposed)
        return;

      if (disposing)
      {
        IsActive = false;
      }

      disposed = true;
    }

    #endregion

    #region Events

    /// <summary>
    /// Node-move and visibility callbacks raise this with this instance as sender and
    /// EventArgs.Empty. File updates raise it with TheActiveInstance as sender and
    /// HdrFileUpdateEventArgs.
    /// </summary>
    public event EventHandler Event;

    private void Twitch()
    {
      // Callbacks can arrive on another thread; Invoke reruns this synchronously on the instance's
      // dispatcher, so handlers run on the instance's thread.
      if (!CheckAccess())
      {
        Dispatcher.Invoke(new Action(Twitch));
      }
      else
      {
        if (Event != null)
          Event(this, EventArgs.Empty);
      }
    }

    private void LiveUpdateFileEvent(HdrFileUpdateEventArgs args)
    {
      if (!CheckAccess())
      {
        Dispatcher.Invoke(new Action(() => LiveUpdateFileEvent(args)));
      }
      else
      {
        var externalState = ExternalState;
        // _state is not updated here, so IsModified stays true until State is read or set.
        IsModified = externalState != _state;
        if (IsModified)
          UpdatePropertiesFromState(externalState);
        // Production updates set TargetFile after the state refresh, so the callback filename
        // overrides the export file from the state. Live preview files only flag that a render is
        // needed.
        if (args.IsProduction)
        {
          TargetFile = args.Filename;
          IsRenderNeeded = false;
        }
        else
          IsRenderNeeded = true;
        log.DebugFormat("IsRenderNeeded={0}", IsRenderNeeded);
        if (Event != null)
          Event(TheActiveInstance, args);
      }
    }

    private void LiveUpdateRawEvent(HdrRawUpdateEventArgs args)
    {
      if (!CheckAccess())
      {
        Dispatcher.Invoke(new Action(() => LiveUpdateRawEvent(args)));
      }
      else
      {
        IsModified = ExternalState != _state;
        if (Event != null)
          Event(TheActiveInstance, args);
      }
    }

    /// <summary>
    /// Forwards only when an active instance has at least one subscriber.
    /// </summary>
    private static void TwitchActiveInstance()
    {
      if (ActiveInstanceListening)
        TheActiveInstance.Twitch();
    }

    private static HdrLightStudio TheActiveInstance { get; set; }

    private static bool ActiveInstanceListening
    {
      get { return TheActiveInstance != null && TheActiveInstance.Event != null; }
    }

    /// <summary>
    /// The coordinates are ignored; the library always receives HDRLS_OK.
    /// </summary>
    private static eDllReturn CurrentNodeMovedEvent(float fU, float fV)
    {
      TwitchActiveInstance();
      return eDllReturn.HDRLS_OK;
    }

    private static eDllReturn OnVisibilityChangedEvent(bool visible)
    {
      TwitchActiveInstance();
      return eDllReturn.HDRLS_OK;
    }

    private static eDllReturn EnvMapUpdateEvent(string rstrFilename)
    {
      // Converts the path to backslashes, e.g. "C:/out/env.hdr" becomes "C:\out\env.hdr", and
      // marks it as production.
      rstrFilename = rstrFilename.Replace('/', '\\');
      if (ActiveInstanceListening)
        TheActiveInstance.LiveUpdateFileEvent(new HdrFileUpdateEventArgs
                                              {
                                                Filename = rstrFilename,
                                                IsProduction = true
                                              });
      return eDllReturn.HDRLS_OK;
    }

    private static eDllReturn OnLiveUpdateFileEvent(string rstrFilename)
    {
      // Not marked as production, so IsRenderNeeded becomes true.
      rstrFilename = rstrFilename.Replace('/', '\\');
      if (ActiveInstanceListening)
        TheActiveInstance.LiveUpdateFileEvent(new HdrFileUpdateEventArgs {Filename = rstrFilename});
      return eDllReturn.HDRLS_OK;
    }

    #endregion

    #region Active Properties

    public bool IsActive
    {
      // True only while this is the active slot and the library is loaded.
      get { return TheActiveInstance == this && IsRunning; }
      set
      {
        if (IsActive == value)
          return;
        if (value)
        {
          IsRunning = true;
          if (TheActiveInstance != this)
          {
            log.InfoFormat("Activating instance.");
            // The previous instance is suspended before Resume so its state is saved before the
            // library state is overwritten.
            if (TheActiveInstance != null)
              TheActiveInstance.Suspend();
            TheActiveInstance = this;
            Resume();
          }
        }
        else
        {
          // Deactivating an instance that is not active does nothing.
          if (TheActiveInstance != this)
          {
            return;
          }
          log.InfoFormat("De-activating instance.");
          Suspend();
          ExternalVisible = false;
          TheActiveInstance = null;
        }
      }
    }

    public bool IsOpen
    {
      get { return IsActive && ExternalVisible; }
      // Opening an inactive instance first activates it, possibly suspending another, then shows
      // the window. Closing an inactive instance does nothing. Closing hides the window but leaves
      // the instance active.
      set
      {
        if (value == IsOpen)
          return;
        if (!IsActive)
        {
          if (value)
          {
            IsActive = true;
          }
          else
          {
            return;
          }
        }
        ExternalVisible = value;
      }
    }

    #endregion

    public string BackgroundFile { get; set; }

    public string TargetFile { get; set; }

    #region State

    public string State
    {
      // While active, pulls the library state and refreshes the derived file properties when it
      // differs from the cache. While inactive, returns the cache unchanged.
      get
      {
        if (IsActive)
        {
          var externalState = ExternalState;
          if (_state != externalState)
          {
            _state = externalState;
            UpdatePropertiesFromState(_state);
          }
        }
        return _state;
      }
      set
      {
        // When active, the value is pushed and then read back, so _state matches what the library
        // reports. When inactive, only the cache changes and TargetFile and BackgroundFile keep
        // their old values.
        _state = value;
        if (IsActive)
        {
          ExternalState = _state;
          _state = ExternalState;
          UpdatePropertiesFromState(_state);
        }
      }
    }

    private string _state;

    /// <summary>
    /// Saves the library state into this instance's cache before another instance takes over.
    /// </summary>
    private void Suspend()
    {
      _state = ExternalState;
    }

    /// <summary>
    /// Pushes this instance's cached state into the library.
    /// </summary>
    private void Resume()
    {
      ExternalState = _state;
    }

    /// <summary>
    /// Set only by live file updates; true when the library state differs from the cached _state.
    /// </summary>
    public bool IsModified { get; private set; }

    public bool IsRenderNeeded { get; private set; }

    private void UpdatePropertiesFromState(string state)
    {
      if (string.IsNullOrEmpty(state))
      {
        TargetFile = null;
        BackgroundFile = null;
        return;
      }
      try
      {
        var xml = new XmlDocument();
        xml.LoadXml(state);
        TargetFile =
          xml.GetInnerText("//export/file").Replace('/', '\\');
        var backplate = xml.GetInnerText("//background/backplatefilename");
        if (backplate != null)
          backplate = backplate.Replace('/', '\\');
        BackgroundFile = backplate;
      }
      catch(Exception ex)
      {
        log.Error("Failed to Update Properties.", ex);
        TargetFile = null;
        BackgroundFile = null;
      }
    }

    #endregion

    #region IHdrEditor Methods

    public bool SetBackground(string file)
    {
      // Returns false when inactive or when file is null.
      return IsActive && file != null && dll.SetBackgroundImage(file);
    }

    /// <summary>
    /// Matches every TextureFilename element that has a text child, in document order.
    /// </summary>
    private string fileNodeSelector = "//TextureFilename[text()]";

    /// <summary>
    /// Reads through State, which syncs from the library while active. Returns backslash paths in
    /// document order; empty or unparsable state is logged and yields an empty list.
    /// </summary>
    public IEnumerable<string> GetLinkedTextureFilenames()
    {
      var files = new List<string>();
      try
      {
        var xml = new XmlDocument();
        xml.LoadXml(State);
        var nl = xml.SelectNodes(fileNodeSelector);
        if (nl != null)
        {
          foreach (XmlNode node in nl)
          {
            string file = node.InnerText;
            file = file.Replace('/', '\\');
            files.Add(file);
          }
        }
      }
      catch (Exception ex)
      {
        log.Error("Failed to get linked texture filenames.", ex);
      }

      return files;
    }

    /// <summary>
    /// Pairs names with matched nodes by position and stops at the shorter of the two. For example,
    /// three nodes and two names replace only the first two. Names are written unchanged, and
    /// State's setter pushes the result into the library when active.
    /// </summary>
    public void ReplaceLinkedTextureFilenames(IEnumerable<string> list)
    {
      if (list == null)
        return;

      try
      {
        var xml = new XmlDocument();
        xml.LoadXml(State);
        var nl = xml.SelectNodes(fileNodeSelector);
        if (nl != null)
        {
          var enu = list.GetEnumerator();
          bool changed = false;
          foreach (XmlNode item in nl)
          {
            if (!enu.MoveNext())
              break;
            item.InnerText = enu.Current;
            changed = true;
          }
          if (changed)
            State = xml.OuterXml;
        }
      }
      catch (Exception ex)
      {
        log.Error("Failed to replace linked texture filenames.", ex);
      }
    }

    public bool PositionLight(double u, double v)
    {
      // False when inactive; otherwise the library's result.
      return IsActive && dll.PositionLight(u, v);
    }

    public bool SelectLight(double u, double v)
    {
      return IsActive && dll.SelectLight(u, v);
    }

    #endregion

    /// <summary>
    /// Returns the process-wide active instance, which may be another object or null.
    /// </summary>
    public IHdrEditor ActiveInstance
    {
      get { return TheActiveInstance; }
    }

    /// <summary>
    /// Setting this on any instance loads or unloads the library for all instances.
    /// </summary>
    bool IHdrEditor.IsRunning
    {
      get { return IsRunning; }
      set { IsRunning = value; }
    }

    public IHdrEditor NewInstance()
    {
      return new HdrLightStudio();
    }

    public bool IsLicensed
    {
      // Reports licensed when the library is not loaded; the library is asked only while running.
      get { return IsRunning == false || dll.IsLicensed; }
    }
  }
}
