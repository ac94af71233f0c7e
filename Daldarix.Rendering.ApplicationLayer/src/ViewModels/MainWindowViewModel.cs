/*
 * Backs the main window's bindings: it holds panel visibility flags, the current document,
 * viewport, image viewer and browser selections, the welcome-window content (recent documents,
 * tips, tutorials) and menu flags derived from the license. The constructor hooks user settings,
 * the license and error reporting, so changes made elsewhere reach the bindings as property
 * notifications. Turning easy mode on or off changes several properties at once: timeline,
 * document tabs, library, easy mode panel and welcome window. Renderer pausing is tracked per
 * reason, and viewports are paused or resumed only when the combined state flips. Tip and tutorial
 * positions are kept in application settings and move forward when each list is first loaded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Security;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using AvalonDock;
using Newtonsoft.Json;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Interfaces.Licensing;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.ViewModels;
using Daldarix.LocalizationResources.ProTipOfTheDayResources;
using Daldarix.LocalizationResources.StdTipOfTheDayResources;
using GettingStartedWelcomeResources = Daldarix.LocalizationResources.GettingStartedWelcomeResources;
using Daldarix.Presentation.BasicControls;
using Daldarix.Rendering.ApplicationLayer.Controllers;
using Daldarix.Rendering.ApplicationLayer.LongJobs;
using Daldarix.Rendering.ApplicationLayer.Properties;
using Daldarix.UI;
using Daldarix.UI.WebBrowsing;
using Microsoft.Win32;
using System.Net.Http;
using System.IO;
using System.Reflection;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels
{
  /// <summary>
  /// View model for the main window. Its collections, selections and flags are bound from the
  /// window, and each setter raises change notification under the property's own name so those
  /// bindings refresh.
  /// </summary>
  [Obfuscation(Exclude = true)]
  public class MainWindowViewModel : BaseViewModel, IMainWindowViewModel
  {
    private readonly ProgressViewModel progressViewModel;
    private readonly RenderDeviceModeViewModel _renderDeviceModeViewModel;
    private readonly IComposerProductSettings productSettings;
    private readonly IUserSettings userSettings;
    private readonly ISharedApplicationSettings applicationSettings;
    /// <summary>
    /// Built once in the constructor, so error reports carry the render device mode in effect at
    /// that time, not any later change to it.
    /// </summary>
    private readonly string _renderDeviceModeMsg;
    private readonly EasyModeViewModel easyModeViewModel;
    private readonly PDMVaultViewModel pdmVaultViewModel;

    private static readonly ILog log = LogManager.GetLogger();

    /// <summary>
    /// Assigned only in the constructor. The private setter keeps outside code from replacing it.
    /// </summary>
    public IMainWindowController mainWindowController { get; private set; }


    /// <summary>
    /// Backing flag only. The public getter also ORs in AlwaysShowWelcomeWindow.
    /// </summary>
    bool showWelcomeWindow;
    /// <summary>
    /// While AlwaysShowWelcomeWindow is true this reads true whatever was last set. The setter has
    /// no equality guard, so every assignment raises a notification.
    /// </summary>
    public bool ShowWelcomeWindow
    {
      get { return showWelcomeWindow || AlwaysShowWelcomeWindow; }
      set
      {
        this.showWelcomeWindow = value;
        this.RaiseThisPropertyChanged("ShowWelcomeWindow");
      }
    }

    /// <summary>
    /// Starts true but is overwritten in the constructor from the stored never-show setting.
    /// </summary>
    private bool alwaysShowWelcomeWindow = true;
    /// <summary>
    /// Stores the inverse in NeverShowWelcomeWindow and saves user settings at once, so the choice
    /// outlives the session.
    /// </summary>
    public bool AlwaysShowWelcomeWindow
    {
      get { return alwaysShowWelcomeWindow; }
      set
      {
        alwaysShowWelcomeWindow = value;
        userSettings.NeverShowWelcomeWindow = !value;
        userSettings.Save();
        this.RaiseThisPropertyChanged("AlwaysShowWelcomeWindow");
      }
    }

    public EasyModeViewModel EasyModeViewModel
    {
      get { return easyModeViewModel; }
    }

    /// <summary>
    /// Instances are supplied by the caller and kept for the life of this object. The user settings
    /// and license handlers attached here are never detached in this class.
    /// </summary>
    public MainWindowViewModel(
      ProgressViewModel progressViewModel,
      RenderDeviceModeViewModel renderDeviceModeViewModel,
      IComposerProductSettings productSettings,
      IUserSettings userSettings,
      EasyModeViewModel easyModeViewModel,
      ISharedApplicationSettings applicationSettings,
      PDMVaultViewModel pdmVaultViewModel,
      IMainWindowController mainWindowController)
    {
      this.easyModeViewModel = easyModeViewModel;

      this.progressViewModel = progressViewModel;
      _renderDeviceModeViewModel = renderDeviceModeViewModel;
      this.productSettings = productSettings;
      this.userSettings = userSettings;
      this.applicationSettings = applicationSettings;
      this.pdmVaultViewModel = pdmVaultViewModel;
      this.mainWindowController = mainWindowController;

      _renderDeviceModeMsg = $"RenderDeviceMode is {renderDeviceModeViewModel.RenderDeviceMode}";

      // Each error report raised through ErrorReporting gets the render device mode line appended.
      ErrorReporting.ErrorGenerated += (s, e) =>
      {
        e.ErrorReport.AddInfo(_renderDeviceModeMsg);
      };

      // Lets easy mode changes made directly on the settings object still reach bindings on
      // IsEasyModeActive.
      userSettings.PropertyChanged += OnUserSettingsPropertyChanged;

      // A raster display method starts with the NotRaytrace pause reason set, so
      // AllRenderersPaused is true from the start. Add cannot collide here because the
      // dictionary's field initializer has already run and left it empty.
      if (userSettings.DisplayMethod == DisplayMethodEnum.Raster)
      {
        pausedReasons.Add(RendererPausedReason.NotRaytrace, true);
      }

      // Set through the field so the property setter does not save user settings again during
      // construction.
      this.alwaysShowWelcomeWindow = !userSettings.NeverShowWelcomeWindow;
      // Goes through the property so the initial value raises a notification.
      this.ShowWelcomeWindow = !userSettings.NeverShowWelcomeWindow;

      //  Hook up a notification to the 'License' property of the 'productSettings' so
      //  we'll be notified of updates to the license.
      if (this.ProductSettings.License != null)
      {
        // Only a license present at construction time is hooked. If License is null here, no
        // license changes are relayed later.
        this.ProductSettings.License.PropertyChanged += OnLicensePropertyChanged;
      }
    }

    public PDMVaultViewModel PDMVaultViewModel
    {
      get { return pdmVaultViewModel; }
    }

    /// <summary>
    /// A missing license reads as false, and so does Is3DXPlatformOffline below.
    /// </summary>
    public bool Is3DxWorkOffline => ProductSettings.License?.Is3DxWorkOffline ?? false;

    public bool Is3DXPlatformOffline => ProductSettings.License?.Is3DxPlatformOffline ?? false;

    public bool EnableUvEditing => userSettings.EnableUvEditing;

    private bool uvEditorVisible;
    public bool UVEditorVisible
    {
      get { return uvEditorVisible; }
      set
      {
        uvEditorVisible = value;
        RaiseThisPropertyChanged("UVEditorVisible");
      }
    }

    private bool useOldAppearanceSystem;
    public bool UseOldAppearanceSystem
    {
      get { return useOldAppearanceSystem; }
      set
      {
        useOldAppearanceSystem = value;
        RaiseThisPropertyChanged("UseOldAppearanceSystem");
      }
    }

    /// <summary>
    /// Starts locked. The guard skips notification when the value does not change.
    /// </summary>
    private bool interfaceLocked = true;
    public bool InterfaceLocked
    {
      get { return interfaceLocked; }
      set
      {
        if (interfaceLocked == value)
          return;

        interfaceLocked = value;
        this.RaiseThisPropertyChanged("InterfaceLocked");
      }
    }

    /// <summary>
    /// Library and easy mode exclude each other. Showing the library switches easy mode off.
    /// </summary>
    private bool libraryVisible = false;
    public bool LibraryVisible
    {
      get { return libraryVisible; }
      set
      {
        if (libraryVisible == value)
          return;

        // Assigned before IsEasyModeActive is cleared. When that setter sets LibraryVisible back
        // to true, this setter is re-entered and returns at the equality guard.
        libraryVisible = value;

        if (value)
          IsEasyModeActive = false;

        this.RaiseThisPropertyChanged("LibraryVisible");
      }
    }

    /// <summary>
    /// These four mode flags compare the current document's tab. With no document, each reads
    /// false.
    /// </summary>
    public bool IsCameraMode
    {
      get { return (this.CurrentDocument != null && this.CurrentDocument.CurrentTab == DocumentViewTabs.CameraTab); }
    }

    public bool IsSceneMode
    {
      get { return (this.CurrentDocument != null && this.CurrentDocument.CurrentTab == DocumentViewTabs.SceneTab); }
    }

    public bool IsAppearanceMode
    {
      get { return (this.CurrentDocument != null && this.CurrentDocument.CurrentTab == DocumentViewTabs.MaterialTab); }
    }

    public bool IsModelMode
    {
      get { return (this.CurrentDocument != null && this.CurrentDocument.CurrentTab == DocumentViewTabs.ModelTab); }
    }

    private bool documentVisible = false;
    public bool DocumentVisible
    {
      get { return documentVisible; }
      set {
        documentVisible = value;
        this.RaiseThisPropertyChanged("DocumentVisible");
      }
    }

    private bool isDiagnosticsMenuVisible = true;

    public bool IsDiagnosticsMenuVisible
    {
      get { return isDiagnosticsMenuVisible; }
      set
      {
        isDiagnosticsMenuVisible = value;
        RaiseThisPropertyChanged("IsDiagnosticsMenuVisible");
      }
    }

    private bool timelineVisible = true;
    public bool TimelineVisible
    {
      get { return timelineVisible; }
      set
      {
        timelineVisible = value;
        RaiseThisPropertyChanged("TimelineVisible");
      }
    }

    private bool outputViewerVisible = false;
    public bool OutputViewerVisible
    {
      get { return outputViewerVisible; }
      set
      {
        if (outputViewerVisible == value)
          return;

        outputViewerVisible = value;
        this.RaiseThisPropertyChanged("OutputViewerVisible");
      }
    }

    /// <summary>
    /// Works only when the current viewport is a ViewportViewModel. Otherwise the getter returns
    /// false and the setter does nothing and raises no notification.
    /// </summary>
    public bool PhysicsManagerOpen
    {
      get
      {
        ViewportViewModel viewport = CurrentViewport as ViewportViewModel;
        return (viewport == null) ? false : viewport.AnimationTimelineViewModel.IsPhysicsManagerOpen;
      }
      set
      {
        ViewportViewModel viewport = CurrentViewport as ViewportViewModel;

        if (viewport == null)
          return;

        viewport.AnimationTimelineViewModel.IsPhysicsManagerOpen = value;

        this.RaiseThisPropertyChanged("PhysicsManagerOpen");
      }
    }

    private bool _platformVisible = false;
    public bool PlatformVisible
    {
      get { return _platformVisible; }
      set {
        _platformVisible = value;
        this.RaiseThisPropertyChanged("PlatformVisible");
      }
    }

    private bool _viewportSettingsVisible = false;
    public bool ViewportSettingsVisible
    {
      get { return _viewportSettingsVisible; }
      set
      {
        _viewportSettingsVisible = value;
        RaiseThisPropertyChanged("ViewportSettingsVisible");
      }
    }

    private bool fullScreen = false;
    public bool FullScreen
    {
      get { return fullScreen; }
      set
      {
        fullScreen = value;
        this.RaiseThisPropertyChanged("FullScreen");
      }
    }

    private bool presentationMode = false;
    public bool PresentationMode
    {
      get { return presentationMode; }
      set
      {
        presentationMode = value;
        RaiseThisPropertyChanged("PresentationMode");
      }
    }

    private bool neurayIsInitialized;
    public bool NeurayIsInitialized
    {
      get { return neurayIsInitialized; }
      set
      {
        neurayIsInitialized = value;
        RaiseThisPropertyChanged("NeurayIsInitialized");
      }
    }

    /// <summary>
    /// This group of license flags reads false when there is no license and otherwise passes the
    /// license's own flag through.
    /// </summary>
    public bool IsActivateLicenseVisible
    {
      get { return ProductSettings.License != null && ProductSettings.License.IsShowActivate; }
    }

    public bool IsDeactivateLicenseVisible
    {
      get { return ProductSettings.License != null && ProductSettings.License.IsShowDeactivate; }
    }

    public bool IsShowNetworkLicenseManagerVisible
    {
      get { return ProductSettings.License != null && ProductSettings.License.IsShowSnlManager; }
    }

    public bool IsShowLoginVisible
    {
      get { return ProductSettings.License != null && ProductSettings.License.IsShowLogin; }
    }

    public bool IsShowLogoffVisible
    {
      get { return ProductSettings.License != null && ProductSettings.License.IsShowLogoff; }
    }

    public bool IsShowTakeLicenseOfflineVisible
    {
      get { return ProductSettings.License != null && ProductSettings.License.IsShowTakeLicenseOffline; }
    }

    public bool OnlineIsOffline
    {
      get { return ProductSettings.License != null && ProductSettings.License.OnlineIsOffline; }
    }

    public bool IsShowCheckForUpdates
    {
      get { return ProductSettings.License != null && ProductSettings.License.IsShowCheckForUpdates; }
    }

    public bool Is3DxWorks
    {
      get { return ProductSettings.License != null && ProductSettings.License.Is3DxWorks; }
    }

    private bool _stellarOptionVisible;
    public bool StellarOptionVisible
    {
      get { return _stellarOptionVisible; }
      set
      {
        if (_stellarOptionVisible == value)
          return;

        _stellarOptionVisible = value;
        RaiseThisPropertyChanged("StellarOptionVisible");
      }
    }

    /// <summary>
    /// Maps license property names to the names bound on this view model, for example IsShowLogin
    /// becomes IsShowLoginVisible. Names not listed are ignored.
    /// </summary>
    private void OnLicensePropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      switch (e.PropertyName)
      {
        case "IsShowLogin":
          RaisePropertyChanged("IsShowLoginVisible");
          break;
        case "IsShowLogoff":
          RaisePropertyChanged("IsShowLogoffVisible");
          break;
        case "IsShowTakeLicenseOffline":
          RaisePropertyChanged("IsShowTakeLicenseOfflineVisible");
          break;
        case "OnlineIsOffline":
          RaisePropertyChanged("OnlineIsOffline");
          break;
        case "IsShowCheckForUpdates":
          RaisePropertyChanged("IsShowCheckForUpdates");
          break;
      }
    }

    /// <summary>
    /// The state lives in the easy mode view model. This property only forwards it and raises its
    /// own notification.
    /// </summary>
    public bool EasyModeLibraryMode
    {
      get { return easyModeViewModel.IsLibraryMode; }
      set
      {
        easyModeViewModel.IsLibraryMode = value;
        RaiseThisPropertyChanged("EasyModeLibraryMode");
      }
    }

    /// <summary>
    /// Timeline visibility saved when easy mode turns on. Null means nothing is saved, so turning
    /// easy mode off leaves the timeline as it is.
    /// </summary>
    private bool? _wasTimelineVisible;
    /// <summary>
    /// Stored in user settings and saved on each change. The equality guard makes repeated
    /// assignments, including ones that arrive while the change is still spreading, do nothing.
    /// </summary>
    public bool IsEasyModeActive
    {
      get { return userSettings.IsEasyModeActive; }
      set
      {
        if (userSettings.IsEasyModeActive.Equals(value))
          return;

        userSettings.IsEasyModeActive = value;
        userSettings.Save();

        // When easy mode turns on, the camera panel of the current viewport is closed, if there is
        // a viewport.
        if (value && this.currentViewport != null)
          this.currentViewport.ShowCameraPanel = false;

        // Hide the timeline if enabling easy mode and restore it when easy mode is
        // disabled. We need to track the previous visibility of the timeline since the
        // user might have it hidden on their own.
        if (value)
        {
          _wasTimelineVisible = TimelineVisible;
          TimelineVisible = false;
        }
        else if (_wasTimelineVisible.HasValue)
        {
          TimelineVisible = _wasTimelineVisible.Value;
          // Cleared after restoring, so a second off transition without an on in between does not
          // restore a stale value.
          _wasTimelineVisible = null;
        }

        // make sure the document tabs are always visible, independent of easy mode or not
        // this leaves open the possibility to set it to false - which should definitely happen
        // when "real" easy mode is activated, see libraryvisible settings
        if (!value)
          DocumentVisible = true;

        // toggle so that there is always one of documents/library visible
        LibraryVisible = !value;
        // Enabling easy mode gives LibraryVisible false and easy mode panel visible. Disabling
        // gives DocumentVisible true, LibraryVisible true and easy mode panel hidden.
        easyModeViewModel.Visible = value;

        // Show the welcome window if 'always show' option is checked, otherwise toggle it based on
        // the IsEasyModeActive value
        ShowWelcomeWindow = value && alwaysShowWelcomeWindow;

        // Raised last, after all dependent properties have been updated.
        this.RaiseThisPropertyChanged("IsEasyModeActive");
      }
    }

    /// <summary>
    /// Backing list for the recent documents view. The setter builds a grouped, sorted view over
    /// it.
    /// </summary>
    ObservableCollection<ISamplesAndRecentDocumentsViewModel> recentDocuments;
    /// <summary>
    /// Assigning the same instance again does nothing. A null assignment notifies but leaves the
    /// previous view and its handler in place.
    /// </summary>
    public ObservableCollection<ISamplesAndRecentDocumentsViewModel> RecentDocuments
    {
      get { return recentDocuments; }
      set
      {
        if (recentDocuments == value)
          return;

        recentDocuments = value;
        RaiseThisPropertyChanged("RecentDocuments");

        if (recentDocuments != null)
        {
          // The default view is shared by every binding to this collection, so the grouping and
          // sorting below apply wherever the collection is shown.
          _recentDocumentsView = (CollectionView)CollectionViewSource.GetDefaultView(recentDocuments);

          var groupDescription = new PropertyGroupDescription("DocumentType");

          var documentTypeSort = new SortDescription("DocumentType", ListSortDirection.Ascending);
          var pinnedSort = new SortDescription("IsPinned", ListSortDirection.Descending);
          // Sort keys apply in order: document type ascending, pinned items first, then list
          // position. For example, two pinned Normal items sort by Index ahead of unpinned Normal
          // items.
          var indexSort = new SortDescription("Index", ListSortDirection.Ascending);

          _recentDocumentsView.GroupDescriptions.Add(groupDescription);
          _recentDocumentsView.SortDescriptions.Add(documentTypeSort);
          _recentDocumentsView.SortDescriptions.Add(pinnedSort);
          _recentDocumentsView.SortDescriptions.Add(indexSort);

          // If we have any recent documents, show the recent documents tab instead of samples
          if (recentDocuments.Count > 0)
            SelectedWelcomeWindowView = WelcomeWindowView.RecentViz;

          // Items present at assignment keep whatever Index and DocumentType they already carry
          // until the first collection change.
          recentDocuments.CollectionChanged += (sender, e) =>
          {
            // If we gain a recent document, show the recent documents tab instead of samples
            if (recentDocuments.Count > 0)
              SelectedWelcomeWindowView = WelcomeWindowView.RecentViz;

            // Every item is renumbered to its current position and its type is recomputed, so
            // Index stays in step with the collection after inserts and removals.
            for (var i = 0; i < recentDocuments.Count; ++i)
            {
              var recentDoc = recentDocuments[i];
              recentDoc.Index = i;
              recentDoc.DocumentType = GetItemDocumentType(recentDoc);
            }

            // Refresh is needed because changed item properties do not re-sort the view by
            // themselves.
            _recentDocumentsView.Refresh();
          };
        }
      }
    }

    /// <summary>
    /// Same arrangement as RecentDocuments, but this view is sorted without the pinned key.
    /// </summary>
    ObservableCollection<ISamplesAndRecentDocumentsViewModel> recentSoldiWorksDocuments;
    public ObservableCollection<ISamplesAndRecentDocumentsViewModel> RecentSoldiWorksDocuments
    {
      get { return recentSoldiWorksDocuments; }
      set
      {
        if (recentSoldiWorksDocuments == value)
          return;

        recentSoldiWorksDocuments = value;
        RaiseThisPropertyChanged("RecentSoldiWorksDocuments");

        if (recentSoldiWorksDocuments != null)
        {
          _recentSolidWorksDocumentsView = (CollectionView)CollectionViewSource.GetDefaultView(recentSoldiWorksDocuments);

          var groupDescription = new PropertyGroupDescription("DocumentType");
          var documentTypeSort = new SortDescription("DocumentType", ListSortDirection.Ascending);
          var indexSort = new SortDescription("Index", ListSortDirection.Ascending);

          _recentSolidWorksDocumentsView.GroupDescriptions.Add(groupDescription);
          _recentSolidWorksDocumentsView.SortDescriptions.Add(documentTypeSort);
          _recentSolidWorksDocumentsView.SortDescriptions.Add(indexSort);

          // If we have any recent documents, show the recent documents tab instead of samples
          if (recentSoldiWorksDocuments.Count > 0)
            SelectedWelcomeWindowView = WelcomeWindowView.RecentViz;

          recentSoldiWorksDocuments.CollectionChanged += (sender, e) =>
          {
            // Reads through the property, which returns the same backing field.
            if (RecentSoldiWorksDocuments.Count > 0)
              SelectedWelcomeWindowView = WelcomeWindowView.RecentViz;

            for (int i = 0; i < recentSoldiWorksDocuments.Count; ++i)
            {
              var recentDoc = recentSoldiWorksDocuments[i];
              recentDoc.Index = i;
              recentDoc.DocumentType = GetItemDocumentType(recentDoc);
            }

            _recentSolidWorksDocumentsView.Refresh();
          };
        }
      }
    }

    //  Based on settings, check where the content was published from
    //  Composer Platform = Project, anything else = File
    private DocumentType GetItemDocumentType(ISamplesAndRecentDocumentsViewModel item)
    {
      //  If the platform is not supported, it's a file
      if (!productSettings.FeatureSettings.SupportsPlatform)
        return DocumentType.Normal;

      //  if cache path of user setting is not part of item file's path
      //  then it's not Composer Platform
      if (!item.PathToFolder.ToLowerInvariant().Contains(userSettings.DefaultCachePath.ToLowerInvariant()))
        return DocumentType.Normal;

      // Reached only when the platform feature is supported and the folder contains the cache
      // path, ignoring case. For example, cache "D:\Cache" and folder "d:\cache\job1" give
      // Platform.
      return DocumentType.Platform;
    }

    /// <summary>
    /// RecentDocuments must have been assigned a non-null collection first, or the view field is
    /// still null.
    /// </summary>
    public void RefreshRecentDocumentsView()
    {
      _recentDocumentsView.Refresh();
    }

    readonly ObservableCollection<SamplesAndRecentDocumentsViewModel> presetDocuments = new ObservableCollection<SamplesAndRecentDocumentsViewModel>();
    public ObservableCollection<SamplesAndRecentDocumentsViewModel> PresetDocuments
    {
      get { return presetDocuments; }
    }

    private CollectionView _recentDocumentsView;
    private CollectionView _recentSolidWorksDocumentsView;

    /// <summary>
    /// True once any sample has been added to PresetDocuments.
    /// </summary>
    public bool SamplesLoaded
    {
      get { return presetDocuments.Count != 0; }
    }

    /// <summary>
    /// Base for tutorial addresses. LoadTutorialList appends a numeric suffix to it with
    /// string.Format.
    /// </summary>
    const string _tutorialPrefix = "http://training.example/master/";

    private List<TutorialViewModel> tutorialList;
    /// <summary>
    /// The list loads on first read. That first read also moves the stored index forward one step,
    /// so each session opens on the next tutorial. With 16 tutorials, a stored 15 becomes (15 + 1)
    /// % 16 = 0.
    /// </summary>
    public TutorialViewModel Tutorial
    {
      get
      {
        if (tutorialList == null)
        {
          LoadTutorialList();
          Settings.Default.LastTutorialIndex = (Settings.Default.LastTutorialIndex + 1) % tutorialList.Count;
        }

        return tutorialList[Settings.Default.LastTutorialIndex];
      }
    }

    private List<string> tipOfTheDayList;
    /// <summary>
    /// Loads on first read and moves forward one step like Tutorial. The modulo is skipped when the
    /// list is empty, which avoids dividing by zero.
    /// </summary>
    public string TipOfTheDay
    {
      get
      {
        if (tipOfTheDayList == null)
        {
          tipOfTheDayList = new List<string>();
          LoadTipsOfTheDay();

          if (tipOfTheDayList.Count > 0)
            Settings.Default.LastTipOfTheDayIndex = (Settings.Default.LastTipOfTheDayIndex + 1) % tipOfTheDayList.Count;
        }

        // With an empty list, for example when there is no license, any index is out of range and
        // this fallback text is returned.
        if (Settings.Default.LastTipOfTheDayIndex >= tipOfTheDayList.Count)
          return "No tips of the day loaded.";

        return tipOfTheDayList[Settings.Default.LastTipOfTheDayIndex];
      }
    }

    private WelcomeWindowView selectedWelcomeWindowView;
    public WelcomeWindowView SelectedWelcomeWindowView
    {
      get { return selectedWelcomeWindowView; }
      set
      {
        if (selectedWelcomeWindowView == value)
          return;

        selectedWelcomeWindowView = value;
        this.RaiseThisPropertyChanged("SelectedWelcomeWindowView");
      }
    }

    /// <summary>
    /// TipOfTheDay must have been read first, because that read creates the list. The index wraps
    /// from the last tip to the first.
    /// </summary>
    public void NextTipOfTheDay()
    {
      if (tipOfTheDayList.Count > 0)
        Settings.Default.LastTipOfTheDayIndex = (Settings.Default.LastTipOfTheDayIndex + 1) % tipOfTheDayList.Count;
      RaisePropertyChanged("TipOfTheDay");
    }

    /// <summary>
    /// Steps back and wraps from 0 to the last tip. With 5 tips, 0 becomes 4 and 3 becomes 2.
    /// </summary>
    public void PreviousTipOfTheDay()
    {
      if (tipOfTheDayList.Count > 0)
        Settings.Default.LastTipOfTheDayIndex = Settings.Default.LastTipOfTheDayIndex == 0 ? tipOfTheDayList.Count - 1 : --Settings.Default.LastTipOfTheDayIndex;
      RaisePropertyChanged("TipOfTheDay");
    }

    /// <summary>
    /// Tutorial must have been read first so that the list exists. The index wraps from the last
    /// entry to the first, and NextTutorial and PreviousTutorial share this index.
    /// </summary>
    public void NextTutorial()
    {
      Settings.Default.LastTutorialIndex = (Settings.Default.LastTutorialIndex + 1) % tutorialList.Count;
      RaisePropertyChanged("Tutorial");
    }

    public void PreviousTutorial()
    {
      Settings.Default.LastTutorialIndex = Settings.Default.LastTutorialIndex == 0 ? tutorialList.Count - 1 : --Settings.Default.LastTutorialIndex;
      RaisePropertyChanged("Tutorial");
    }

    private bool loadingDocument = false;
    public bool LoadingDocument
    {
      get { return loadingDocument; }
      set
      {
        loadingDocument = value;
        this.RaiseThisPropertyChanged("LoadingDocument");
      }
    }

    private string loadingDocumentInfo = null;
    public string LoadingDocumentInfo
    {
      get { return loadingDocumentInfo; }
      set
      {
        loadingDocumentInfo = value;
        this.RaiseThisPropertyChanged("LoadingDocumentInfo");
      }
    }

    private readonly ObservableCollection<ImageViewerViewModel> imageViewerViewModels = new ObservableCollection<ImageViewerViewModel>();
    public ObservableCollection<ImageViewerViewModel> ImageViewerViewModels
    {
      get { return imageViewerViewModels; }
    }

    readonly ObservableCollection<IViewportViewModel> viewportViewModels = new ObservableCollection<IViewportViewModel>();
    public ObservableCollection<IViewportViewModel> ViewportViewModels
    {
      get { return viewportViewModels; }
    }

    private DocumentViewModel currentDocument;
    /// <summary>
    /// Detaches from the previous document and attaches to the new one, so only the current
    /// document's changes are relayed. DocumentEditingEnabled is then recomputed for the new
    /// selection.
    /// </summary>
    public DocumentViewModel CurrentDocument
    {
      get { return currentDocument; }
      set
      {
        if (currentDocument == value) return;

        if (currentDocument != null)
        {
          currentDocument.PropertyChanged -= OnCurrentDocumentPropertyChanged;
        }

        currentDocument = value;

        this.RaiseThisPropertyChanged("CurrentDocument");
        RaiseDocumentEditingEnabledChanged();

        if (currentDocument != null)
        {
          currentDocument.PropertyChanged += OnCurrentDocumentPropertyChanged;
        }
      }
    }

    private IViewportViewModel currentViewport;
    public IViewportViewModel CurrentViewport
    {
      get { return currentViewport; }
      set
      {
        if (currentViewport == value) return;

        currentViewport = value;

        this.RaiseThisPropertyChanged("CurrentViewport");
      }
    }

    private ImageViewerViewModel currentImageViewerViewModel;
    public ImageViewerViewModel CurrentImageViewerViewModel
    {
      get { return currentImageViewerViewModel; }
      set
      {
        if (currentImageViewerViewModel == value) return;

        currentImageViewerViewModel = value;

        this.RaiseThisPropertyChanged("CurrentImageViewerViewModel");
      }
    }

    private WebBrowserViewModel currentWebBrowserViewModel;
    public WebBrowserViewModel CurrentWebBrowserViewModel
    {
      get { return currentWebBrowserViewModel; }
      set
      {
        if (currentWebBrowserViewModel == value) return;

        currentWebBrowserViewModel = value;

        this.RaiseThisPropertyChanged("CurrentWebBrowserViewModel");
      }
    }

    private readonly ObservableCollection<WebBrowserViewModel> webBrowserViewModels = new ObservableCollection<WebBrowserViewModel>();
    public ObservableCollection<WebBrowserViewModel> WebBrowserViewModels
    {
      get { return webBrowserViewModels; }
    }

    private DockableContent currentDockableTab;
    public DockableContent CurrentDockableTab
    {
      get { return currentDockableTab; }
      set
      {
        currentDockableTab = value;
        this.RaiseThisPropertyChanged("CurrentDockableTab");
      }
    }

    private DocumentContent selectedDocumentContent;
    /// <summary>
    /// Null is ignored, so the last non-null selection stays in effect.
    /// </summary>
    public DocumentContent SelectedDocumentContent
    {
      get
      {
        return selectedDocumentContent;
      }
      set
      {
        if (value == null || selectedDocumentContent == value)
          return;

        selectedDocumentContent = value;

        this.RaiseThisPropertyChanged("SelectedDocumentContent");
        this.RaiseDocumentEditingEnabledChanged();
      }
    }

    private bool userPausedRendering;
    /// <summary>
    /// Maps onto the User pause reason. Renderers stop only if no other reason had already paused
    /// them.
    /// </summary>
    public bool UserPausedRendering
    {
      get { return userPausedRendering; }
      set
      {
        if (userPausedRendering == value) return;

        userPausedRendering = value;

        if (userPausedRendering)
        {
          this.PauseAllRenderers(RendererPausedReason.User);
        }
        else
        {
          this.UnpauseAllRenderers(RendererPausedReason.User);
        }

        this.RaiseThisPropertyChanged("UserPausedRendering");
      }
    }

    public IComposerProductSettings ProductSettings
    {
      get { return productSettings; }
    }

    public IFeatureSettings FeatureSettings
    {
      get { return productSettings.FeatureSettings; }
    }

    public IUserSettings UserSettings
    {
      get { return userSettings; }
    }

    public ISharedApplicationSettings ApplicationSettings
    {
      get { return applicationSettings; }
    }

    /// <summary>
    /// The flag is stored on the document itself, so switching documents shows that document's own
    /// value. Only RaiseDocumentEditingEnabledChanged sets it, and with no document the assignment
    /// is dropped.
    /// </summary>
    public bool DocumentEditingEnabled
    {
      get { return (CurrentDocument != null && CurrentDocument.DocumentEditingEnabled); }
      private set {
        if (CurrentDocument == null || CurrentDocument.DocumentEditingEnabled == value) return;

        CurrentDocument.DocumentEditingEnabled = value;
        this.RaiseThisPropertyChanged("DocumentEditingEnabled");
      }
    }

    /// <summary>
    /// Maps each pause reason to whether it is active. Released reasons stay in the dictionary with
    /// false, and renderers count as paused while any entry is true.
    /// </summary>
    private readonly Dictionary<RendererPausedReason, bool> pausedReasons = new Dictionary<RendererPausedReason, bool>();
    public bool AllRenderersPaused
    {
      get
      {
        return pausedReasons.Values.Any(x => x);
      }
    }

    public ProgressViewModel Progress
    {
      get { return progressViewModel; }
    }

    public RenderDeviceModeViewModel RenderDeviceMode
    {
      get { return _renderDeviceModeViewModel; }
    }

    /// <summary>
    /// Created on first read, so every binding shares one command instance.
    /// </summary>
    private RelayCommand launchQueueCommand;
    public RelayCommand LaunchQueueCommand
    {
      get
      {
        if (launchQueueCommand == null)
          launchQueueCommand = new RelayCommand(ExecuteLaunchQueue, CanLaunchQueue);
        return launchQueueCommand;
      }
    }

    private MainLibraryViewModel libraryViewModel;
    public MainLibraryViewModel LibraryViewModel
    {
      get { return libraryViewModel; }
      set
      {
        libraryViewModel = value;
        RaiseThisPropertyChanged("LibraryViewModel");
      }
    }

    /// <summary>
    /// Evaluated once and cached, so installing or removing the executable later does not change
    /// the result for this view model.
    /// </summary>
    private bool CanLaunchQueue(object obj)
    {
      if (canLaunchQueue.HasValue) return canLaunchQueue.Value;

      var queueInstallationFolder = GetQueueInstallationFolder();
      var queueAppPath = System.IO.Path.Combine(queueInstallationFolder, "Daldarix Queue.exe");

      // The empty-folder check matters because Path.Combine with an empty folder gives a bare file
      // name, which File.Exists would resolve against the current directory.
      canLaunchQueue = !string.IsNullOrEmpty(queueInstallationFolder) && System.IO.File.Exists(queueAppPath);
      return canLaunchQueue.Value;
    }

    private void ExecuteLaunchQueue(object obj)
    {
      var queueInstallationFolder = GetQueueInstallationFolder();

      if (string.IsNullOrEmpty(queueInstallationFolder))
        return;

      // The path is quoted so a folder containing spaces is passed as one file name.
      var queueAppPath = string.Format("\"{0}\"", System.IO.Path.Combine(queueInstallationFolder, "Daldarix Queue.exe"));
      var startInfo = new ProcessStartInfo() { FileName = queueAppPath };
      Process.Start(startInfo);
    }

    private bool? canLaunchQueue = null;

    /// <summary>
    /// Reads the installation folder from a local machine registry key, opened read-only. A missing
    /// key, a missing value or a SecurityException all give an empty string, so callers only need
    /// to test for empty.
    /// </summary>
    private static string GetQueueInstallationFolder()
    {
      try
      {
        using (var queueInstallationKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Daldarix\Queue", RegistryKeyPermissionCheck.ReadSubTree, System.Security.AccessControl.RegistryRights.ExecuteKey))
        {
          if (queueInstallationKey == null)
            return string.Empty;

          return (string)queueInstallationKey.GetValue(@"InstallationFolder") ?? string.Empty;
        }
      }
      catch (SecurityException)
      {
        return string.Empty;
      }
    }

    /// <summary>
    /// Records the reason and acts only when the combined state flips from running to paused. For
    /// example, if NotRaytrace is already active, adding User changes nothing visible.
    /// </summary>
    public void PauseAllRenderers(RendererPausedReason reason)
    {
      var oldValue = AllRenderersPaused;

      if (pausedReasons.ContainsKey(reason))
      {
        pausedReasons[reason] = true;
      }
      else
      {
        pausedReasons.Add(reason, true);
      }

      if (oldValue != AllRenderersPaused)
      {
        // Each entry in ViewportViewModels must be a ViewportViewModel, or this cast throws.
        foreach (var viewport in ViewportViewModels)
        {
          ((ViewportViewModel)viewport).RenderViewportManager.Pause();
        }

        RaisePropertyChanged("AllRenderersPaused");
      }
    }

    /// <summary>
    /// A reason that was never recorded is ignored. Renderers resume only when the last active
    /// reason is cleared, and the notification is raised before the viewports are resumed.
    /// </summary>
    public void UnpauseAllRenderers(RendererPausedReason reason)
    {
      var oldValue = AllRenderersPaused;

      if (pausedReasons.ContainsKey(reason))
      {
        pausedReasons[reason] = false;
      }

      if (oldValue != AllRenderersPaused)
      {
        RaisePropertyChanged("AllRenderersPaused");

        foreach (var viewport in ViewportViewModels)
        {
          ((ViewportViewModel)viewport).RenderViewportManager.Unpause();
        }
      }
    }

    /// <summary>
    /// Fills tipOfTheDayList, which the caller must create first. Standard tips are always added,
    /// and pro tips for every license flavor except VizStandard. The resource sets fall back to
    /// parent cultures when the current UI culture has none.
    /// </summary>
    private void LoadTipsOfTheDay()
    {
      if (productSettings.License != null)
      {
        var licenseFlavor = productSettings.License.LicenseFlavor;

        foreach (DictionaryEntry de in StdTipOfTheDayResource.ResourceManager.GetResourceSet(System.Globalization.CultureInfo.CurrentUICulture, true, true))
        {
          tipOfTheDayList.Add(de.Value.ToString());
        }

        if (licenseFlavor != LicenseFlavor.VizStandard)
        {
          foreach (DictionaryEntry de in ProTipOfTheDayResource.ResourceManager.GetResourceSet(System.Globalization.CultureInfo.CurrentUICulture, true, true))
          {
            tipOfTheDayList.Add(de.Value.ToString());
          }
        }
      }
    }

    /// <summary>
    /// Each entry pairs an embedded image, a localized description and an address. List order
    /// defines what the stored LastTutorialIndex points to, so reordering entries changes which
    /// tutorial a saved index shows.
    /// </summary>
    private void LoadTutorialList()
    {
      tutorialList = new List<TutorialViewModel>
      {
        new TutorialViewModel(
          new BitmapImage(new Uri("pack://application:,,,/Daldarix.UI;component/Images/VIS-0001.png")),
          GettingStartedWelcomeResources.GettingStartedWelcomeResource.WV_TutorialDescription1,
          string.Format("{0}332", _tutorialPrefix)),

        new TutorialViewModel(
          new BitmapImage(new Uri("pack://application:,,,/Daldarix.UI;component/Images/VIS-0003.png")),
          GettingStartedWelcomeResources.GettingStartedWelcomeResource.WV_TutorialDescription2,
          string.Format("{0}333", _tutorialPrefix)),

        new TutorialViewModel(
          new BitmapImage(new Uri("pack://application:,,,/Daldarix.UI;component/Images/VIS-0004.png")),
          GettingStartedWelcomeResources.GettingStartedWelcomeResource.WV_TutorialDescription3,
          string.Format("{0}514", _tutorialPrefix)),

        new TutorialViewModel(
          new BitmapImage(new Uri("pack://application:,,,/Daldarix.UI;component/Images/VIS-0005.png")),
          GettingStartedWelcomeResources.GettingStartedWelcomeResource.WV_TutorialDescription4,
          string.Format("{0}515", _tutorialPrefix)),

        new TutorialViewModel(
          new BitmapImage(new Uri("pack://application:,,,/Daldarix.UI;component/Images/VIS-0007.png")),
          GettingStartedWelcomeResources.GettingStartedWelcomeResource.WV_TutorialDescription5,
          string.Format("{0}334", _tutorialPrefix)),

        new TutorialViewModel(
          new BitmapImage(new Uri("pack://application:,,,/Daldarix.UI;component/Images/VIS-0008.png")),
          GettingStartedWelcomeResources.GettingStartedWelcomeResource.WV_TutorialDescription6,
          string.Format("{0}517", _tutorialPrefix)),

        new TutorialViewModel(
          new BitmapImage(new Uri("pack://application:,,,/Daldarix.UI;component/Images/VIS-0009.png")),
          GettingStartedWelcomeResources.GettingStartedWelcomeResource.WV_TutorialDescription7,
          string.Format("{0}518", _tutorialPrefix)),

        new TutorialViewModel(
          new BitmapImage(new Uri("pack://application:,,,/Daldarix.UI;component/Images/VIS-0010.png")),
          GettingStartedWelcomeResources.GettingStartedWelcomeResource.WV_TutorialDescription8,
          string.Format("{0}335", _tutorialPrefix)),

        new TutorialViewModel(
          new BitmapImage(new Uri("pack://application:,,,/Daldarix.UI;component/Images/VIS-0012.png")),
          GettingStartedWelcomeResources.GettingStartedWelcomeResource.WV_TutorialDescription9,
          string.Format("{0}336", _tutorialPrefix)),

        new TutorialViewModel(
          new BitmapImage(new Uri("pack://application:,,,/Daldarix.UI;component/Images/VIS-0016.png")),
          GettingStartedWelcomeResources.GettingStartedWelcomeResource.WV_TutorialDescription10,
          string.Format("{0}337", _tutorialPrefix)),

        new TutorialViewModel(
          new BitmapImage(new Uri("pack://application:,,,/Daldarix.UI;component/Images/VIS-0006.png")),
          GettingStartedWelcomeResources.GettingStartedWelcomeResource.WV_TutorialDescription11,
          string.Format("{0}516", _tutorialPrefix)),

        new TutorialViewModel(
          new BitmapImage(new Uri("pack://application:,,,/Daldarix.UI;component/Images/VIS-0017.png")),
          GettingStartedWelcomeResources.GettingStartedWelcomeResource.WV_TutorialDescription12_New,
          string.Format("{0}522", _tutorialPrefix)),

        new TutorialViewModel(
          new BitmapImage(new Uri("pack://application:,,,/Daldarix.UI;component/Images/VIS-0013.png")),
          GettingStartedWelcomeResources.GettingStartedWelcomeResource.WV_TutorialDescription13,
          string.Format("{0}519", _tutorialPrefix)),

        new TutorialViewModel(
          new BitmapImage(new Uri("pack://application:,,,/Daldarix.UI;component/Images/VIS-0014.png")),
          GettingStartedWelcomeResources.GettingStartedWelcomeResource.WV_TutorialDescription14,
          string.Format("{0}520", _tutorialPrefix)),

        new TutorialViewModel(
          new BitmapImage(new Uri("pack://application:,,,/Daldarix.UI;component/Images/VIS-0015.png")),
          GettingStartedWelcomeResources.GettingStartedWelcomeResource.WV_TutorialDescription15,
          string.Format("{0}521", _tutorialPrefix)),

        new TutorialViewModel(
          new BitmapImage(new Uri("pack://application:,,,/Daldarix.UI;component/Images/VIS-0018.png")),
          GettingStartedWelcomeResources.GettingStartedWelcomeResource.WV_TutorialDescription16,
          string.Format("{0}523", _tutorialPrefix)),
      };

    }

    /// <summary>
    /// Editing is enabled only when a document is current and the selected dock content describes
    /// itself as "Viewport", compared without regard to case.
    /// </summary>
    private void RaiseDocumentEditingEnabledChanged()
    {
      DocumentEditingEnabled = (CurrentDocument != null && SelectedDocumentContent != null && string.Compare(SelectedDocumentContent.ContentTypeDescription, "Viewport", StringComparison.InvariantCultureIgnoreCase) == 0);
    }

    /// <summary>
    /// Relays easy mode changes made directly on the settings object. Other setting names are
    /// ignored.
    /// </summary>
    void OnUserSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName == "IsEasyModeActive")
      {
        RaisePropertyChanged("IsEasyModeActive");
      }
    }

    /// <summary>
    /// Re-raises CurrentDocument when the project name or loaded state changes, so bindings that go
    /// through the document re-evaluate.
    /// </summary>
    void OnCurrentDocumentPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName == "ProjectName" || e.PropertyName == "IsLoaded")
      {
        RaisePropertyChanged("CurrentDocument");
      }
    }
  }
}
