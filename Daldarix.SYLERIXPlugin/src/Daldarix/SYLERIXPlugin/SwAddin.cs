/*
 * Registers a COM add-in with SolidWorks, builds its command group, toolbar and command tabs, and
 * sends the active part or assembly to the Visualize executable. ConnectToSW sets the thread
 * cultures from the host language, creates the commands through AddCommandMgr and hooks
 * application and document events. DisconnectFromSW removes these, deletes temp copies and
 * releases the COM objects. The toolbar callbacks share MonitoredDocs and MonitoredMotionDocs,
 * both keyed by document path. FinalPush records a path on its first push and launches Visualize,
 * and later pushes of that path only save. A motion study picked in ChooseAnimationDlg is played
 * back before the save.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using SolidWorks.Interop.swpublished;
using SolidWorksTools;
using SolidWorksTools.File;
using System.Reflection;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using SolidWorks.Interop.swmotionstudy;

namespace Daldarix.SYLERIXPlugin
{
  [ComVisible(true)]
  [SwAddin(
      Description = "Transfer designs directly to SOLIDWORKS Visualize",
      Title = "SOLIDWORKS Visualize",
      LoadAtStartup = true
      )]
  [Guid("3E4B2CFC-FAC2-4DA0-860C-5311A41F2B7F")]
  public partial class SwAddin : ISwAddin
  {

    /// <summary>
    /// Static, so every instance shares one logger; it is assigned once in the static constructor.
    /// </summary>
    private static readonly VizUtils.VizLogger Log;
    /// <summary>
    /// Runs before any instance is created. The assembly resolver is hooked at the parent of the
    /// add-in's own folder before anything else loads, and Init is called before GetLogger so the
    /// logger is configured when fetched.
    /// </summary>
    static SwAddin()
    {
      VizUtils.VizAssemblyResolver.Hook( Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "..") );
      VizUtils.VizLogHelper.Init("SYLERIXPlugin");
      Log = VizUtils.VizLogHelper.GetLogger();
    }

    #region Local Variables

    /// <summary>
    /// Host application; set in ConnectToSW and released and nulled in DisconnectFromSW.
    /// </summary>
    ISldWorks iSwApp;
    ICommandManager iCmdMgr;
    /// <summary>
    /// Cookie passed by the host to ConnectToSW; it is given back to SetAddinCallbackInfo.
    /// </summary>
    int addinID;
    /// <summary>
    /// Maps each tracked ModelDoc2 to its DocumentEventHandler, so one document never gets a second
    /// handler; it is replaced with a new table in ConnectToSW.
    /// </summary>
    Hashtable openDocs = new Hashtable();

    /// <summary>
    /// Created lazily in AddCommandMgr and disposed in RemoveCommandMgr.
    /// </summary>
    BitmapHandler iBmp;

    /// <summary>
    /// Cached executable path, written by the VisExe getter and setter.
    /// </summary>
    string _VisExe;
    /// <summary>
    /// Document path to true; a key present means FinalPush has pushed that path at least once.
    /// </summary>
    Hashtable _monitoredDocs = new Hashtable();
    /// <summary>
    /// Document path to the MotionStudy chosen for it; FinalPush replays it on every push of that
    /// path.
    /// </summary>
    Hashtable _monitoredMotionDocs = new Hashtable();
    /// <summary>
    /// ModelDoc2 to the temp copy written by PushFast; DeleteTempFiles reads it at disconnect.
    /// </summary>
    Hashtable _tempDocsToDelete = new Hashtable();

    #endregion

    #region Public Properties
    public ISldWorks SwApp
    {
      get { return iSwApp; }
    }
    public ICommandManager CmdMgr
    {
      get { return iCmdMgr; }
    }

    public string VisExe
    {
      // Getter result: the cached path while that file still exists; otherwise the install
      // detector's directory joined with visExeFile, cached on success; otherwise null after
      // logging an error.
      get
      {
        // If it has an existing value, use it. 
        if (_VisExe != null
            && File.Exists(_VisExe))
        {
          return _VisExe;
        }

        // Try to find existing install
        var installDetector =
            new MachineSetupInformationCommon.DetectSolidWorksVisualizeInstalls();
        var vizInstallDir =
            installDetector
                .GetVersionSpecificInstallDir("2020");

        var exePath = Path.Combine(vizInstallDir, visExeFile);
        if (File.Exists(exePath))
        {
          return _VisExe = exePath;
        }
        else
        {
            
            Log.Error("Unable to locate latest Visualize executable!");
          return null;
        }

      }
      // Stored without checking; the next get checks that the file exists and falls back to
      // detection when it does not.
      set { _VisExe = value; }
    }

    public string currentSWLang
    {
      // Falls back to "english" before the host is connected; the result is used as a key into
      // LangDictionary.
      get
      {
        if (SwApp == null)
          return "english";

        else
          return SwApp.GetCurrentLanguage();
      }
    }
    public static string AssemblyDirectory
    {
      get
      {
        UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
        return Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));
      }
    }

    /// <summary>
    /// Compared after ChooseAnimationDlg closes, both against the localized "none" entry and as a
    /// study name for GetMotionStudy.
    /// </summary>
    public string selectedMotionStudyFromDialog { get; set; }

    public Hashtable TempDocsToDelete { get { return _tempDocsToDelete; } set { _tempDocsToDelete = value; } }
    public Hashtable MonitoredDocs { get { return _monitoredDocs; } set { _monitoredDocs = value; } }
    public Hashtable MonitoredMotionDocs { get { return _monitoredMotionDocs; } set { _monitoredMotionDocs = value; } }
    /// <summary>
    /// Defaults to 24 and is overwritten with a study's frame rate in PlaybackMotionStudy.
    /// </summary>
    public int CurrentFrameRate { get { return _currentFrameRate; } set { _currentFrameRate = value; } }
    #endregion

    #region CommandID Constants

    /// <summary>
    /// Launching checks for this file name in the detected install folder.
    /// </summary>
    public const string visExeFile = "SLDWORKSVisualize.exe";
    public const int mainCmdGroupID = 850629;
    public const int mainItemID1 = 750625;
    /// <summary>
    /// The two -1 entries match the spacer slots at positions 1 and 4 of the command group.
    /// Together with the other IDs they make the knownIDs set that is compared with what the
    /// registry stored.
    /// </summary>
    public const int mainItemID2 = -1;
    public const int mainItemID3 = 750626;
    public const int mainItemID4 = 750627;
    public const int mainItemID5 = -1;
    public const int mainItemID6 = 750628;

    /// <summary>
    /// Command IDs passed to the host's Command and RunCommand.
    /// </summary>
    private const int saveAsCommandID = 620;
    private const int switchToMotionStudyCommandID = 70118;
    private const int runFullRebuildCommandID = 70119;
    /// <summary>
    /// Written to MotionStudy.PlayMode while a study plays; the previous mode is restored
    /// afterwards.
    /// </summary>
    private const int animationPlayModeNormal = 1;

    private int _currentFrameRate = 24;

    #endregion



    Dictionary<string, string> _langDictionary;
    /// <summary>
    /// Built on first use. It maps host language names to .NET culture names; a language missing
    /// from it makes the lookup in ConnectToSW throw KeyNotFoundException.
    /// </summary>
    public Dictionary<string, string> LangDictionary
    {
      get
      {
        if (_langDictionary == null)
        {
          _langDictionary = new Dictionary<string, string>() {
          {"chinese", "zh-TW"},
          {"chinese-simplified", "zh-CN"},
          { "czech", "cs-CZ"},
          { "english", "en-US"},
          { "french", "fr-FR"},
          { "german", "de-DE"},
          { "italian", "it-IT"},
          { "japanese", "ja-JP"},
          { "korean", "ko-KR"},
          { "polish", "pl-PL"},
          { "portuguese-brazilian", "pt-BR"},
          { "russian", "ru-RU"},
          { "spanish", "es-ES"},
          { "turkish", "tr-TR"}};
        }
        return _langDictionary;
      }
    }

    #region  Registration and Un-registration
    /// <summary>
    /// Called during COM registration. It takes Description, Title and LoadAtStartup from the
    /// SwAddinAttribute on this class, writes them under an HKLM add-in key named by the type GUID,
    /// and writes the startup flag under HKCU. Any exception is shown in a message box and not
    /// rethrown, so registration itself returns normally.
    /// </summary>
    [ComRegisterFunction]
    public static void RegisterFunction(Type t)
    {
      #region Get Custom Attribute: SwAddinAttribute
      SwAddinAttribute SWattr = null;
      // Reads the attribute from the class; when it is absent SWattr stays null and the first
      // SetValue reaches the NullReferenceException handler.
      foreach (System.Attribute attr in typeof(SwAddin).GetCustomAttributes(false))
      {
        if (attr is SwAddinAttribute)
        {
          SWattr = attr as SwAddinAttribute;
          break;
        }
      }

      #endregion

      try
      {
        Microsoft.Win32.RegistryKey hklm = Microsoft.Win32.Registry.LocalMachine;
        Microsoft.Win32.RegistryKey hkcu = Microsoft.Win32.Registry.CurrentUser;

        // The GUID is wrapped in braces to form the key name.
        string keyname = "SOFTWARE\\SolidWorks\\SOLIDWORKS 2020\\Addins\\{" + t.GUID.ToString() + "}";
        Microsoft.Win32.RegistryKey addinkey = hklm.CreateSubKey(keyname);
        // Sets the key's default value to 0.
        addinkey.SetValue(null, 0);

        addinkey.SetValue("Description", SWattr.Description);
        addinkey.SetValue("Title", SWattr.Title);

        keyname = "Software\\SolidWorks\\AddInsStartup\\{" + t.GUID.ToString() + "}";
        Microsoft.Win32.RegistryKey startupkey = hkcu.CreateSubKey(keyname);
        // Convert.ToInt32 turns LoadAtStartup true into 1 and false into 0, stored as a DWORD.
        startupkey.SetValue(null, Convert.ToInt32(SWattr.LoadAtStartup), Microsoft.Win32.RegistryValueKind.DWord);
      }
      catch (System.NullReferenceException nl)
      {
        Console.WriteLine("There was a problem registering this dll: SWattr is null. \n\"" + nl.Message + "\"");
        System.Windows.Forms.MessageBox.Show("There was a problem registering this dll: SWattr is null.\n\"" + nl.Message + "\"");
      }

      catch (Exception e)
      {
        Console.WriteLine(e.Message);

        System.Windows.Forms.MessageBox.Show("There was a problem registering the function: \n\"" + e.Message + "\"");
      }
    }

    /// <summary>
    /// Deletes the two keys written by RegisterFunction. DeleteSubKey throws when a key is missing;
    /// the HKLM key is deleted first, so if it is absent the HKCU key is left in place and the
    /// error is only shown.
    /// </summary>
    [ComUnregisterFunction]
    public static void UnregisterFunction(Type t)
    {
      try
      {
        Microsoft.Win32.RegistryKey hklm = Microsoft.Win32.Registry.LocalMachine;
        Microsoft.Win32.RegistryKey hkcu = Microsoft.Win32.Registry.CurrentUser;

        string keyname = "SOFTWARE\\SolidWorks\\SOLIDWORKS 2020\\Addins\\{" + t.GUID.ToString() + "}";
        hklm.DeleteSubKey(keyname);

        keyname = "Software\\SolidWorks\\AddInsStartup\\{" + t.GUID.ToString() + "}";
        hkcu.DeleteSubKey(keyname);
      }
      catch (System.NullReferenceException nl)
      {
        Console.WriteLine("There was a problem unregistering this dll: " + nl.Message);
        System.Windows.Forms.MessageBox.Show("There was a problem unregistering this dll: \n\"" + nl.Message + "\"");
      }
      catch (Exception e)
      {
        Console.WriteLine("There was a problem unregistering this dll: " + e.Message);
        System.Windows.Forms.MessageBox.Show("There was a problem unregistering this dll: \n\"" + e.Message + "\"");
      }
    }

    #endregion


    #region ISwAddin Implementation
    /// <summary>
    /// Order matters. The callback info is registered before commands are added, so the method
    /// names passed as strings to AddCommandItem2 and used by the tabs resolve to public methods of
    /// this object. The command manager is fetched before AddCommandMgr uses it, and SwEventPtr is
    /// set before AttachEventHandlers runs.
    /// </summary>
    public bool ConnectToSW(object ThisSW, int cookie)
    {
      iSwApp = (ISldWorks)ThisSW;
      addinID = cookie;

      //Setup callbacks
      iSwApp.SetAddinCallbackInfo(0, this, addinID);

      // Get the Objects...
      Log.InfoFormat("ConnectingToSW : CultureInfo based on current SW lang \"{0}\"", currentSWLang);
      var ci = new System.Globalization.CultureInfo(LangDictionary[currentSWLang]);
      // Formatting uses the invariant culture, so numbers print the same way in every language,
      // while the UI culture follows the host so localized resource strings match its language.
      Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
      Thread.CurrentThread.CurrentUICulture = ci;
      // Also sets the UI culture for threads created after this point, not only the current one.
      CultureInfo.DefaultThreadCurrentUICulture = ci;

      iCmdMgr = iSwApp.GetCommandManager(cookie);
      AddCommandMgr();
      SwEventPtr = (SolidWorks.Interop.sldworks.SldWorks)iSwApp;
      openDocs = new Hashtable();

      AttachEventHandlers();

      return true;
    }

    /// <summary>
    /// Commands and events are removed while iCmdMgr and iSwApp are still valid; only after that
    /// are both released and nulled.
    /// </summary>
    public bool DisconnectFromSW()
    {

      RemoveCommandMgr();
      DetachEventHandlers();

      DeleteTempFiles();

      System.Runtime.InteropServices.Marshal.ReleaseComObject(iCmdMgr);
      iCmdMgr = null;
      System.Runtime.InteropServices.Marshal.ReleaseComObject(iSwApp);
      iSwApp = null;
      //The addin _must_ call GC.Collect() here in order to retrieve all managed code pointers 
      GC.Collect();
      GC.WaitForPendingFinalizers();

      GC.Collect();
      GC.WaitForPendingFinalizers();

      return true;
    }

    #endregion

    #region UI Methods
    private void DeleteTempFiles()
    {
      foreach (DictionaryEntry de in TempDocsToDelete)
      {
        if (File.Exists(de.Value.ToString()))
        {
          string strTemp = Path.GetTempPath();
          if (de.Value.ToString().Contains(strTemp))
            File.Delete(de.Value.ToString());
        }
      }
    }

    private SldWorks SwEventPtr = null;

    /// <summary>
    /// The string callbacks "PushFast", "PushAnimation", "PushUpdate", "SaveForLater" and the
    /// enable methods are bound by name, so renaming those public methods breaks the buttons.
    /// </summary>
    public void AddCommandMgr()
    {
      if (iBmp == null)
        iBmp = new BitmapHandler();
      Assembly thisAssembly;
      int cmdGroupErr = 0;
      bool ignorePreviousVersion = false;
      string toolTip = "SOLIDWORKS Visualize";
      string hint = "Transfer models to SOLIDWORKS Visualize.";

      int[] docTypes = new int[] { (int)swDocumentTypes_e.swDocASSEMBLY, (int)swDocumentTypes_e.swDocPART };

      thisAssembly = System.Reflection.Assembly.GetAssembly(this.GetType());

      int cmdIndex0, cmdIndex1, cmdIndex2, cmdIndex3;
      ICommandGroup cmdGroup;

      object registryIDs;
      // Reads the IDs the registry stored for this group the last time it was created.
      bool getDataResult = iCmdMgr.GetGroupDataFromRegistry(mainCmdGroupID, out registryIDs);

      int[] knownIDs = new int[6] { mainItemID1, mainItemID2, mainItemID3, mainItemID4, mainItemID5, mainItemID6 };

      // When stored IDs exist but differ from knownIDs, ignorePreviousVersion is passed to
      // CreateCommandGroup2 as true and also forces the tabs below to be rebuilt.
      if (getDataResult && !CompareIDs((int[])registryIDs, knownIDs))
        ignorePreviousVersion = true;

      cmdGroup = iCmdMgr.CreateCommandGroup2(
          mainCmdGroupID, toolTip, hint, "", -1, ignorePreviousVersion, ref cmdGroupErr);


      // Six PNG sizes are written to files by BitmapHandler. IconList gets the plain names and
      // MainIconList gets the underscore names; the image index given to each command refers to
      // these strips.
      string[] mainIcons = new string[6];
      string[] icons = new string[6];

      mainIcons[0] = iBmp.CreateFileFromResourceBitmap("Daldarix.SYLERIXPlugin.Resources.VisualizeToolbar20.png", thisAssembly);
      mainIcons[1] = iBmp.CreateFileFromResourceBitmap("Daldarix.SYLERIXPlugin.Resources.VisualizeToolbar32.png", thisAssembly);
      mainIcons[2] = iBmp.CreateFileFromResourceBitmap("Daldarix.SYLERIXPlugin.Resources.VisualizeToolbar40.png", thisAssembly);
      mainIcons[3] = iBmp.CreateFileFromResourceBitmap("Daldarix.SYLERIXPlugin.Resources.VisualizeToolbar64.png", thisAssembly);
      mainIcons[4] = iBmp.CreateFileFromResourceBitmap("Daldarix.SYLERIXPlugin.Resources.VisualizeToolbar96.png", thisAssembly);
      mainIcons[5] = iBmp.CreateFileFromResourceBitmap("Daldarix.SYLERIXPlugin.Resources.VisualizeToolbar128.png", thisAssembly);

      icons[0] = iBmp.CreateFileFromResourceBitmap("Daldarix.SYLERIXPlugin.Resources.VisualizeToolbar_20.png", thisAssembly);
      icons[1] = iBmp.CreateFileFromResourceBitmap("Daldarix.SYLERIXPlugin.Resources.VisualizeToolbar_32.png", thisAssembly);
      icons[2] = iBmp.CreateFileFromResourceBitmap("Daldarix.SYLERIXPlugin.Resources.VisualizeToolbar_40.png", thisAssembly);
      icons[3] = iBmp.CreateFileFromResourceBitmap("Daldarix.SYLERIXPlugin.Resources.VisualizeToolbar_64.png", thisAssembly);
      icons[4] = iBmp.CreateFileFromResourceBitmap("Daldarix.SYLERIXPlugin.Resources.VisualizeToolbar_96.png", thisAssembly);
      icons[5] = iBmp.CreateFileFromResourceBitmap("Daldarix.SYLERIXPlugin.Resources.VisualizeToolbar_128.png", thisAssembly);

      cmdGroup.IconList = mainIcons;

      cmdGroup.MainIconList = icons;

      string userButtonTitle = Daldarix.LocalizationResources.SldWorksPlugInResources.SldWorksPlugInResources.SWA_ExportSimple_Button;
      string userButtonTooltip = Daldarix.LocalizationResources.SldWorksPlugInResources.SldWorksPlugInResources.SWA_ExportSimple_Tooltip;
      string usAdvExportTitle = Daldarix.LocalizationResources.SldWorksPlugInResources.SldWorksPlugInResources.SWA_Advanced_Button;
      string usAdvExportTooltip = Daldarix.LocalizationResources.SldWorksPlugInResources.SldWorksPlugInResources.SWA_Advanced_Tooltip;
      string usUpdateTitle = Daldarix.LocalizationResources.SldWorksPlugInResources.SldWorksPlugInResources.SWA_Update_Button;
      string usUpdateTooltip = Daldarix.LocalizationResources.SldWorksPlugInResources.SldWorksPlugInResources.SWA_Update_Tooltip;
      string usSaveForLaterTitle = Daldarix.LocalizationResources.SldWorksPlugInResources.SldWorksPlugInResources.SWA_Save_Button;
      string usSaveForLaterTooltip = Daldarix.LocalizationResources.SldWorksPlugInResources.SldWorksPlugInResources.SWA_Save_Tooltip;


      int menuToolbarOption = (int)(swCommandItemType_e.swMenuItem | swCommandItemType_e.swToolbarItem);

      // Arguments are name, position, hint, tooltip, image index, callback, enable method, user ID
      // and item type. Positions 0, 2, 3 and 5 hold commands and 1 and 4 hold spacers.
      cmdIndex0 = cmdGroup.AddCommandItem2(userButtonTitle, 0, userButtonTooltip, userButtonTitle, 0,
          "PushFast", "EnableForPartsAndAssems", mainItemID1, menuToolbarOption);

      cmdGroup.AddSpacer2(1, menuToolbarOption);

      cmdIndex2 = cmdGroup.AddCommandItem2(usAdvExportTitle, 2, usAdvExportTooltip, usAdvExportTitle, 1,
          "PushAnimation", "EnableForPartsAndAssems", mainItemID3, menuToolbarOption);

      cmdIndex3 = cmdGroup.AddCommandItem2(usUpdateTitle, 3, usUpdateTooltip, usUpdateTitle, 2,
          "PushUpdate", "EnableMonitorUpdate", mainItemID4, menuToolbarOption);

      cmdGroup.AddSpacer2(4, menuToolbarOption);

      // Despite its name, cmdIndex1 holds the SaveForLater item, while cmdIndex2 and cmdIndex3
      // hold the advanced and update items.
      cmdIndex1 = cmdGroup.AddCommandItem2(usSaveForLaterTitle, 5, usSaveForLaterTooltip, usSaveForLaterTitle, 3,
       "SaveForLater", "EnableForPartsAndAssems", mainItemID6, menuToolbarOption);

      cmdGroup.HasToolbar = true;
      cmdGroup.HasMenu = true;
      cmdGroup.Activate();

      // Applies to assemblies and parts only. For each type an existing tab is removed when the
      // registry had no data or the IDs were stale, and a missing tab is then rebuilt.
      foreach (int type in docTypes)
      {
        CommandTab cmdTab;

        cmdTab = iCmdMgr.GetCommandTab(type, toolTip);


        if (cmdTab != null && (!getDataResult || ignorePreviousVersion))//if tabs exist, but stale, get rid of them
        {
          iCmdMgr.RemoveCommandTab(cmdTab);
          cmdTab = null;
        }

        //if cmdTab is null, must be first load (possibly after reset), add the commands to the tabs
        if (cmdTab == null)
        {
          cmdTab = iCmdMgr.AddCommandTab(type, toolTip);

          CommandTabBox cmdBox = cmdTab.AddCommandTabBox();

          // Tab order is fast export, advanced, update and save, each with its label below the
          // icon.
          int[] cmdIDs = new int[4];
          int[] textDisplayStyles = new int[4];


          cmdIDs[0] = cmdGroup.get_CommandID(cmdIndex0);
          textDisplayStyles[0] = (int)swCommandTabButtonTextDisplayStyle_e.swCommandTabButton_TextBelow;

          cmdIDs[1] = cmdGroup.get_CommandID(cmdIndex2);
          textDisplayStyles[1] = (int)swCommandTabButtonTextDisplayStyle_e.swCommandTabButton_TextBelow;

          cmdIDs[2] = cmdGroup.get_CommandID(cmdIndex3);
          textDisplayStyles[2] = (int)swCommandTabButtonTextDisplayStyle_e.swCommandTabButton_TextBelow;

          cmdIDs[3] = cmdGroup.get_CommandID(cmdIndex1);
          textDisplayStyles[3] = (int)swCommandTabButtonTextDisplayStyle_e.swCommandTabButton_TextBelow;

          cmdBox.AddCommands(cmdIDs, textDisplayStyles);

          // Separators are placed on the save button and on the advanced button.
          cmdTab.AddSeparator(cmdBox, cmdIDs[3]);
          cmdTab.AddSeparator(cmdBox, cmdIDs[1]);
        }

      }
      thisAssembly = null;

    }

    /// <summary>
    /// Depends on AddCommandMgr having run, since iBmp is disposed without a null check.
    /// </summary>
    public void RemoveCommandMgr()
    {
      iBmp.Dispose();

      iCmdMgr.RemoveCommandGroup(mainCmdGroupID);
    }

    /// <summary>
    /// Order-insensitive comparison of sorted copies, with duplicates counted. For example {750626,
    /// -1, 750625} matches {-1, 750625, 750626}, while arrays of different length never match.
    /// </summary>
    public bool CompareIDs(int[] storedIDs, int[] addinIDs)
    {
      List<int> storedList = new List<int>(storedIDs);
      List<int> addinList = new List<int>(addinIDs);

      addinList.Sort();
      storedList.Sort();

      if (addinList.Count != storedList.Count)
      {
        return false;
      }

      else
      {
        for (int i = 0; i < addinList.Count; i++)
        {
          if (addinList[i] != storedList[i])
            return false;
        }
      }

      return true;
    }
    #endregion

    /// <summary>
    /// Copies the model to the temp folder with a "_VISUALIZE" suffix, records the copy against the
    /// document, and launches Visualize with the appearance settings. An empty path means there was
    /// no document or the save failed, so nothing is launched. Errors are logged and rethrown.
    /// </summary>
    public void PushFast()
    {
      Log.Info("User clicked PushFast");
      try
      {
        string savedToPathName = SaveCurrentModel(toTempFolder: true);
        if (savedToPathName == "")
        {
          return;
        }
        var currentModel = (ModelDoc2) SwApp.ActiveDoc;
        // Only the first temp path recorded for a document is kept.
        if (!TempDocsToDelete.Contains(currentModel))
        {
          TempDocsToDelete.Add(currentModel, savedToPathName);
        }


        launchVisualize(savedToPathName, importMode.APPEARANCE_FAST);
      }
      catch (Exception e)
      {
        Log.Error("Unexpected error: ", e);
        throw;
      }
    }

    /// <summary>
    /// Shares PushAnimation's flow; doingUpdate makes it keep existing monitoring entries and skip
    /// the dialog for a monitored path.
    /// </summary>
    public void PushUpdate()
    {
      PushAnimation(doingUpdate: true);
    }

    /// <summary>
    /// A fresh push first clears this path from both tables, so FinalPush treats it as new and
    /// launches Visualize again. With no playable studies it pushes directly. Otherwise the dialog
    /// chooses a study, unless an update of a monitored path reuses the stored one.
    /// </summary>
    public void PushAnimation(bool doingUpdate = false)
    {
      Log.Info(doingUpdate ? "User clicked PushUpdate" : "User clicked PushAnimation");
      try
      {
        ModelDoc2 currentModel = SwApp.ActiveDoc;

        if (currentModel != null && !doingUpdate)
        {
          if (MonitoredMotionDocs.Contains(currentModel.GetPathName()))
          {
            MonitoredMotionDocs.Remove(currentModel.GetPathName());
          }

          if (MonitoredDocs.Contains(currentModel.GetPathName()))
            MonitoredDocs.Remove(currentModel.GetPathName());
        }

        // Refills motionStudyNames with the active document's studies whose duration is above
        // zero.
        getMotionStudyNames();
        if (motionStudyNames != null)
        {
          if (motionStudyNames.Count == 0)
          {
            FinalPush();
          }
          else if (motionStudyNames.Count >= 1)
          {
            ModelDocExtension doExt = currentModel.Extension;
            MotionStudyManager motionStudyMgr = (MotionStudyManager)doExt.GetMotionStudyManager();

            var needsDialog = true;
            if (doingUpdate)
            {
              // In update mode the dialog is skipped when either table already holds this path;
              // FinalPush then replays any stored study.
              if (MonitoredMotionDocs.Contains(currentModel.GetPathName()) || MonitoredDocs.Contains(currentModel.GetPathName()))
                needsDialog = false;
            }

            if (needsDialog)
            {
              ChooseAnimationDlg chooseMoStudyDlg = new ChooseAnimationDlg(this);
              if (chooseMoStudyDlg.ShowDialog() == DialogResult.Cancel)
              {
                return;
              }
              else if (selectedMotionStudyFromDialog == Daldarix.LocalizationResources.SldWorksPlugInResources.SldWorksPlugInResources.CAD_None_ComboBox)
              {
                FinalPush();
                return;
              }

              MotionStudy msToPlay = motionStudyMgr.GetMotionStudy(selectedMotionStudyFromDialog);

              // A study already stored for the path is kept and the new choice is not stored.
              if (!MonitoredMotionDocs.Contains(currentModel.GetPathName()))
              {
                MonitoredMotionDocs.Add(currentModel.GetPathName(), msToPlay);
              }

              FinalPush();
            }
            else
            {
              FinalPush();
            }
          }
        }
        else
          FinalPush();

        // Reached by every path except Cancel and "none", which both return early.
        iSwApp.Command(runFullRebuildCommandID, null);

      }
      catch (Exception e)
      {
        Log.Error("Unexpected error: ", e);
        throw;
      }
    }

    /// <summary>
    /// Optionally plays a chosen study, then runs the host's Save As with a title and issues the
    /// rebuild command. Neither monitoring table is touched.
    /// </summary>
    public void SaveForLater()
    {
      Log.Info("User hit SaveForLater");
      try
      {
        getMotionStudyNames();

        if (SwApp.ActiveDoc != null)
        {
          var currentModel = (ModelDoc2) SwApp.ActiveDoc;
          ModelDocExtension doExt = currentModel.Extension;
          MotionStudyManager motionStudyMgr = (MotionStudyManager)doExt.GetMotionStudyManager();

          // Both count checks together mean at least one study with positive duration.
          if (motionStudyNames != null
              && motionStudyNames.Count != 0
              && motionStudyNames.Count >= 1)
          {
            ChooseAnimationDlg chooseMoStudyDlg = new ChooseAnimationDlg(this);
            if (chooseMoStudyDlg.ShowDialog() == DialogResult.Cancel)
            {
              return;
            }
            else if (selectedMotionStudyFromDialog != Daldarix.LocalizationResources.SldWorksPlugInResources.SldWorksPlugInResources.CAD_None_ComboBox)
            {
              MotionStudy msToPlay = motionStudyMgr.GetMotionStudy(selectedMotionStudyFromDialog);
              PlaybackMotionStudy(msToPlay);
            }
          }

          doExt.RunCommand(saveAsCommandID, "Save As for Visualize");
          iSwApp.Command(runFullRebuildCommandID, null);
        }
      }
      catch (Exception e)
      {
        Log.Error("Unexpected error: ", e);
        throw;
      }
    }

    /// <summary>
    /// Replays the stored study for this path, then saves the model in place. Visualize is launched
    /// only on the first push of a path; later pushes only save. The path is recorded before
    /// saving, so it stays in MonitoredDocs even when the save returns empty.
    /// </summary>
    private void FinalPush()
    {
      Log.Info("FinalPush");

      var currentModel = (ModelDoc2) SwApp.ActiveDoc;
      bool monitorDocFound = false;

      if (MonitoredMotionDocs.Contains(currentModel.GetPathName()))
      {
        MotionStudy msToPlay = (MotionStudy)MonitoredMotionDocs[currentModel.GetPathName()];
        PlaybackMotionStudy(msToPlay);

      }

      if (MonitoredDocs.Contains(currentModel.GetPathName()))
      {
        monitorDocFound = true;
      }
      else
      {
        MonitoredDocs.Add(currentModel.GetPathName(), true);
      }

      var savedPathName = SaveCurrentModel(toTempFolder: false);
      if (savedPathName == "")
      {
        Log.Info("SaveCurrentModel: Returned empty string");
        return;
      }

      if (!monitorDocFound)
        launchVisualize(savedPathName, importMode.AUTOMATIC_FLEXIBLE);
    }

    /// <summary>
    /// Enable callbacks return 1 to enable a command and 0 to disable it.
    /// </summary>
    public int EnableAlways()
    {
      return 1;
    }

    /// <summary>
    /// Returns 0 with no active document.
    /// </summary>
    public int EnableForPartsAndAssems()
    {
      if (SwApp.ActiveDoc != null)
      {
        var currentModel = (ModelDoc2) SwApp.ActiveDoc;

        // Only parts and assemblies enable the commands; drawings and no document disable them.
        if (currentModel.GetType() == (int)swDocumentTypes_e.swDocASSEMBLY ||
            currentModel.GetType() == (int)swDocumentTypes_e.swDocPART)
        {
          return 1;
        }
        else
        {
          return 0;
        }
      }
      else
        return 0;
    }

    /// <summary>
    /// The exact opposite of EnableAdvancedUpdate for parts and assemblies, and 0 for anything
    /// else.
    /// </summary>
    public int EnableAdvancedExport()
    {
      if (EnableForPartsAndAssems() == 1)
      {
        if (EnableAdvancedUpdate() == 1)
          return 0;
        else
          return 1;
      }
      else
        return 0;

    }

    /// <summary>
    /// Returns 1 only when the path is monitored with true and at least one process named
    /// "SLDWORKSVisualize" is running.
    /// </summary>
    public int EnableAdvancedUpdate()
    {
      if (EnableForPartsAndAssems() == 1)
      {

        var monitorTheDoc = false;
        ModelDoc2 currentModel = SwApp.ActiveDoc;

        if (MonitoredDocs.Contains(currentModel.GetPathName()))
          monitorTheDoc = Convert.ToBoolean(MonitoredDocs[currentModel.GetPathName()]);

        var processes = Process.GetProcessesByName("SLDWORKSVisualize");
        if (monitorTheDoc && processes.Length > 0)
        {
          return 1;
        }
      }

      return 0;
    }

    /// <summary>
    /// Bound to the update button. It returns 1 only for a monitored path whose document reports
    /// unsaved changes, so the button turns off again right after a save.
    /// </summary>
    public int EnableMonitorUpdate()
    {
      if (EnableForPartsAndAssems() == 1)
      {

        var monitorTheDoc = false;

        ModelDoc2 currentModel = SwApp.ActiveDoc;

        var saveNeeded = currentModel.GetSaveFlag();

        if (MonitoredDocs.Contains(currentModel.GetPathName()))
          monitorTheDoc = Convert.ToBoolean(MonitoredDocs[currentModel.GetPathName()]);

        if (monitorTheDoc)
        {
          if (saveNeeded)
            return 1;
        }
      }
      return 0;
    }

    #region Sldworks Eventhandler Methods
    /// <summary>
    /// Always returns true; the host events are hooked by AttachSwEvents.
    /// </summary>
    public bool AttachEventHandlers()
    {
      AttachSwEvents();

      return true;
    }



    /// <summary>
    /// Walks the host's document list with GetFirstDocument and GetNext. Untracked documents get a
    /// new handler, and tracked ones have their model views reconnected.
    /// </summary>
    public void AttachEventsToAllDocuments()
    {
      ModelDoc2 swModel = iSwApp.GetFirstDocument();

      while (swModel != null)
      {
        if (!openDocs.Contains(swModel))
        {
          AttachModelDocEventHandler(swModel);
        }
        else if (openDocs.Contains(swModel))
        {
          DocumentEventHandler docHandler = (DocumentEventHandler)openDocs[swModel];

          if (docHandler != null)
            docHandler.ConnectModelViews();
        }
        swModel = swModel.GetNext();
      }
    }


    /// <summary>
    /// Returns false for null and for document types other than part, assembly or drawing. A
    /// document already in openDocs returns true with no change. A handler is attached before it is
    /// stored.
    /// </summary>
    public bool AttachModelDocEventHandler(ModelDoc2 modDoc)
    {
      if (modDoc == null)
        return false;

      DocumentEventHandler docHandler = null;

      if (!openDocs.Contains(modDoc))
      {
        switch (modDoc.GetType())
        {
          case (int)swDocumentTypes_e.swDocPART:
            {
              docHandler = new PartEventHandler(modDoc, this);
              break;

            }
          case (int)swDocumentTypes_e.swDocASSEMBLY:
            {
              docHandler = new AssemblyEventHandler(modDoc, this);
              break;

            }
          case (int)swDocumentTypes_e.swDocDRAWING:
            {
              docHandler = new DrawingEventHandler(modDoc, this);
              break;

            }
          default:
            return false; //Unsupported document type
        }

        docHandler.AttachEventHandlers();
        openDocs.Add(modDoc, docHandler);
      }
      return true;
    }


    /// <summary>
    /// Removes the document's entry from openDocs and returns true; the handler object is dropped
    /// together with the entry.
    /// </summary>
    public bool DetachModelEventHandler(ModelDoc2 modDoc)
    {
      DocumentEventHandler docHandler = (DocumentEventHandler)openDocs[modDoc];
      openDocs.Remove(modDoc);
      modDoc = null;
      docHandler = null;

      return true;
    }

    /// <summary>
    /// Host events are detached first. The keys are copied into an array before the loop, so the
    /// loop stays valid even if openDocs changes while handlers detach.
    /// </summary>
    public bool DetachEventHandlers()
    {
      DetachSwEvents();

      //Close events on all currently open docs
      DocumentEventHandler docHandler;
      Object[] keys = new Object[openDocs.Count];

      //Remove all document event handlers
      openDocs.Keys.CopyTo(keys, 0);
      foreach (ModelDoc2 key in keys)
      {
        docHandler = (DocumentEventHandler)openDocs[key];
        docHandler.DetachEventHandlers();
        docHandler = null;
      }
      return true;
    }





    /// <summary>
    /// These notification methods return 0 and do nothing.
    /// </summary>
    public int CommandOpenPreNotify(int command, int reason)
    {
      return 0;
    }

    public int CommandCloseNotify(int command, int reason)
    {
      return 0;
    }

    public int OnDocChange()
    {
      return 0;
    }

    public int OnDocLoad(string docTitle, string docPath)
    {
      return 0;
    }

    int FileOpenPostNotify(string FileName)
    {
      return 0;
    }

    /// <summary>
    /// Rescans every open document, which includes the new one.
    /// </summary>
    public int OnFileNew(object newDoc, int docType, string templateName)
    {
      AttachEventsToAllDocuments();
      return 0;
    }

    /// <summary>
    /// Tracks the active document if it is new; a null document is rejected by
    /// AttachModelDocEventHandler.
    /// </summary>
    public int OnModelChange()
    {
      ModelDoc2 currentModel = SwApp.ActiveDoc;
      AttachModelDocEventHandler(currentModel);

      return 0;
    }
    #endregion

    #region Methods Specific to this AddIn

    /// <summary>
    /// Returns the saved path, or "" when there is no document or the save fails. An unsaved model
    /// first runs Save As so it gets a path. The temp copy uses the title plus "_VISUALIZE", with
    /// the extension taken from the document type when the title has none. For example, part
    /// "Bracket" becomes "&lt;temp&gt;\Bracket_VISUALIZE.SLDPRT".
    /// </summary>
    private string SaveCurrentModel(bool toTempFolder = false)
    {
      Log.Info($"SaveCurrentModel toTempFolder = {toTempFolder}");

      ModelDoc2 currentModel = SwApp.ActiveDoc;

      if (currentModel == null)
        return "";

      var currentModelExtension = currentModel.Extension;

      var currentModelPath = currentModel.GetPathName();

      // An empty path means the document has never been saved; it is read again after the Save As
      // command.
      if (currentModelPath.Length == 0) //Then the model is not saved yet
      {
        Log.Info("SaveCurrentModel : Unsaved model needs saving first");
        currentModelExtension.RunCommand(saveAsCommandID, "Save As for Visualize");
        currentModelPath = currentModel.GetPathName();
      }

      var newTempFile = currentModelPath; 
      if (toTempFolder)
      {
        var tempFolderPath = Path.GetTempPath();
        var originalTitle = currentModel.GetTitle();
        var filenameNoExt = Path.GetFileNameWithoutExtension(originalTitle);
        var extensionOnly = Path.GetExtension(originalTitle);

        if (extensionOnly.Length == 0)
        {
          if (currentModel.GetType() == (int)swDocumentTypes_e.swDocASSEMBLY)
          {
            extensionOnly = ".SLDASM";
          }
          else if (currentModel.GetType() == (int)swDocumentTypes_e.swDocPART)
          {
            extensionOnly = ".SLDPRT";
          }
        }

        string strSuffix = "_VISUALIZE";
        var outTempFilename = filenameNoExt + strSuffix + extensionOnly;
        newTempFile = Path.Combine(tempFolderPath, outTempFilename);
        Log.Info($"SaveCurrentModel : newTempFile = {newTempFile}");
      }

      int lErrors = 0;
      int lWarnings = 0;
      bool success = false;
      if (toTempFolder)
      {
        // The temp copy is written with the copy option, so the open document keeps its own path,
        // and referenced files are saved as well.
        success = currentModelExtension.SaveAs(newTempFile, (int)swSaveAsVersion_e.swSaveAsCurrentVersion, (int)(swSaveAsOptions_e.swSaveAsOptions_Copy | swSaveAsOptions_e.swSaveAsOptions_SaveReferenced), null, ref lErrors, ref lWarnings);
      }
      else
      {
        // Without toTempFolder the document is saved in place and its own path is returned.
        success = currentModel.Save3((int)(swSaveAsOptions_e.swSaveAsOptions_Copy | swSaveAsOptions_e.swSaveAsOptions_SaveReferenced), ref lErrors, ref lWarnings);
      }

      if (success)
      {
        return newTempFile;
      }
      else
      {
        Log.Error($"SaveCurrentModel : FAILED TO SAVE.  errors = {lErrors} warnings = {lWarnings}");
        // Failure shows the localized save-failed message and returns "", which every caller
        // checks.
        iSwApp.SendMsgToUser2(Daldarix.LocalizationResources.SldWorksPlugInResources.SldWorksPlugInResources.SWA_SaveFail_Message, 1, 2);
        return "";
      }
    }


    /// <summary>
    /// Uses VisExe or else asks for the file. A chosen file is cached through the setter. On Cancel
    /// the result stays null, and the later Process.Start then fails inside launchVisualize's try,
    /// where its message box reports it.
    /// </summary>
    private string getVisualizeExePath()
    {
      var visualizeEXE = VisExe;
      if (visualizeEXE == null)
      {
        FileDialog browseDialog = new OpenFileDialog();
        browseDialog.Title = "Browse for Visualize executable (SLDWORKSVisualize.exe)";
        browseDialog.InitialDirectory = "C:\\Program Files";
        browseDialog.Filter = "exe files (*.exe)|*.exe";
        browseDialog.RestoreDirectory = true;
        if (browseDialog.ShowDialog() == DialogResult.OK)
        {
          visualizeEXE = VisExe = browseDialog.FileName;
        }
      }

      return visualizeEXE;
    }

    /// <summary>
    /// Rebuilt on each call of getMotionStudyNames; it holds only studies of the active document
    /// with a duration above zero.
    /// </summary>
    public System.Collections.ArrayList motionStudyNames = new System.Collections.ArrayList();
    private enum importMode
    {
      /// <summary>
      /// Basically Appearance, but with no Import Setting Dialog pop-up.
      /// </summary>
      APPEARANCE_FAST,
      /// <summary>
      /// One model can be updated later.
      /// </summary>
      AUTOMATIC_FLEXIBLE,
      /// <summary>
      /// Animations should be imported.
      /// </summary>
      AUTOMATIC_ANIMATIONS
    }

    /// <summary>
    /// Picks an XML file in the "ImportSettings" folder next to the add-in by mode, with the
    /// appearance file as the default, and starts the executable with the model and that file.
    /// </summary>
    private void launchVisualize(string fileNameIn, importMode importModeIn)
    {
      Log.Info($"launchVisualize : fileNameIn = {fileNameIn} importModeIn = {importModeIn}");

      var importSettingsPath = AssemblyDirectory;

      importSettingsPath = Path.Combine(importSettingsPath, "ImportSettings");

      switch (importModeIn)
      {
        case importMode.APPEARANCE_FAST:
          {
            importSettingsPath = Path.Combine(importSettingsPath, "AppearanceImportSettings.xml");
            break;
          }
        case importMode.AUTOMATIC_FLEXIBLE:
          {
            importSettingsPath = Path.Combine(importSettingsPath, "LiveUpdateImportSettings.xml");
            break;
          }
        case importMode.AUTOMATIC_ANIMATIONS:
          {
            importSettingsPath = Path.Combine(importSettingsPath, "AutomaticImportSettings.xml");
            break;
          }
        default:
          {
            importSettingsPath = Path.Combine(importSettingsPath, "AppearanceImportSettings.xml");
            break;
          }
      }

      var visualizeEXE = getVisualizeExePath();
      Log.Info($"visualizeEXE : {visualizeEXE}");

      try
      {
        // Both paths are quoted so spaces survive, for example "\"C:\Temp\A_VISUALIZE.SLDASM\"
        // --suppress_import_dialog --override_import_settings_xml
        // \"...\AppearanceImportSettings.xml\"".
        string commandLineOptions = "\"" + fileNameIn + "\" --suppress_import_dialog --override_import_settings_xml \"" + importSettingsPath + "\"";
        Log.Info($"commandLineOptions : {commandLineOptions}");

        Process.Start(visualizeEXE, commandLineOptions);
      }
      catch (Exception e)
      {
        Log.Error("Could not read file from disk.", e);
        MessageBox.Show("Error: Could not read file from disk. Original error: " + e.Message);
      }

    }

    /// <summary>
    /// Saves the study's play mode, switches it to normal and rewinds it to 0, offers recalculation
    /// when the results are out of date, waits for playback, and restores the mode.
    /// </summary>
    private void playMotionStudy(MotionStudy motionStudyToPlay, bool needTempFileForTranslation = true)
    {
      Log.Info("playMotionStudy: " + motionStudyToPlay.Name);
      ModelDoc2 currentModel = SwApp.ActiveDoc;
      ModelDocExtension doExt = currentModel.Extension;

      var ogPlayMode = (swAnimationPlayMode_e)motionStudyToPlay.PlayMode;

      motionStudyToPlay.PlayMode = animationPlayModeNormal;

      motionStudyToPlay.SetTime(0);
      var studyType = motionStudyToPlay.StudyType;
      if (motionStudyToPlay.GetResults(studyType).IsOutOfDate())
      {
        // The study is recalculated only when the user answers Yes; on No the existing results are
        // played.
        if (iSwApp.SendMsgToUser2(Daldarix.LocalizationResources.SldWorksPlugInResources.SldWorksPlugInResources.SWA_Recalculate_Motion_Study_Msg,
                (int)swMessageBoxIcon_e.swMbQuestion, (int)swMessageBoxBtn_e.swMbYesNo) == (int)swMessageBoxResult_e.swMbHitYes)
          motionStudyToPlay.Calculate();
      }

      Log.Info("playMotionStudy: About to enter playback loop");
      // The empty loop polls on the calling thread and exits once the time reaches the duration or
      // the study stops playing.
      do { }
      while (motionStudyToPlay.GetTime() != motionStudyToPlay.GetDuration() && motionStudyToPlay.IsPlaying == true);
      Log.Info("playMotionStudy: Finished playback loop");

      motionStudyToPlay.PlayMode = (int)ogPlayMode;
    }

    /// <summary>
    /// Leaves the list empty when there is no active document. The count from GetMotionStudyCount
    /// bounds the loop over the name array.
    /// </summary>
    private void getMotionStudyNames()
    {
      ModelDocExtension doExt = null;
      MotionStudyManager motionStudyMgr = null;

      int numMotionStudies = 0;
      motionStudyNames.Clear();
      if (SwApp.ActiveDoc != null)
      {
        doExt = ((ModelDoc2)SwApp.ActiveDoc).Extension;
        motionStudyMgr = (MotionStudyManager)doExt.GetMotionStudyManager();
        numMotionStudies = motionStudyMgr.GetMotionStudyCount();

        string[] motionStudyNamesSW = (string[])motionStudyMgr.GetMotionStudyNames();
        for (int i = 0; i < numMotionStudies; i++)
        {
          MotionStudy motionStudy = motionStudyMgr.GetMotionStudy(motionStudyNamesSW[i]);
          if (motionStudy.GetDuration() > 0)
            motionStudyNames.Add(motionStudyNamesSW[i]);
        }
      }
    }
    /// <summary>
    /// Ignores null. It stores the study's frame rate, sends the switch command with the name and
    /// rate as strings, then plays the study. For example, a rate of 30 sends {"Motion Study 1",
    /// "30"}.
    /// </summary>
    private void PlaybackMotionStudy(MotionStudy motionStudyToPlay)
    {
      if (motionStudyToPlay != null)
      {
        Log.Info("PlaybackMotionStudy: " + motionStudyToPlay.Name);

        var msType = motionStudyToPlay.StudyType;
        CurrentFrameRate = motionStudyToPlay.GetProperties(msType).GetFrameRate();

        string[] argStringArray = new string[2] { motionStudyToPlay.Name, CurrentFrameRate.ToString() };
        iSwApp.Command(switchToMotionStudyCommandID, argStringArray);

        playMotionStudy(motionStudyToPlay, false);
      }
    }
    #endregion

  }
}
