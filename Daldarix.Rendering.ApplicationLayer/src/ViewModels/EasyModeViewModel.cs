/*
 * Holds the state behind a simplified rendering workspace: which side panels are open, whether
 * each library is browsed locally or on the web, the chosen render profile, and the actions that
 * start a render or open the rendering options dialog. Construct must run first. It stores the
 * folders, settings, job manager, notifications, profile provider and document context that the
 * other members read, and until then those fields are null. Local material and environment
 * libraries are built in Construct. The web libraries are built lazily, the first time either
 * browse toggle switches away from local. Most setters store a field and raise change notification
 * for the view bound to them.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Daldarix.Cloud.Common.Models;
using Daldarix.Common.AppFramework.Environment;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.ViewModels;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.Threading;
using Daldarix.Common.Interfaces.UI;
using Daldarix.Common.Interfaces.ViewModels;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.Presentation.BasicControls;
using Daldarix.Rendering.ApplicationLayer.Contexts;
using Daldarix.Rendering.ApplicationLayer.Controllers;
using Daldarix.Rendering.ApplicationLayer.RenderOutput;
using Daldarix.UI;
using Daldarix.UI.Rendering;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels
{
    public class EasyModeViewModel : BaseViewModel
    {
        private static readonly ILog Logger =
            LogManager.GetLogger( System.Reflection.MethodBase.GetCurrentMethod().DeclaringType );

        private string currentMaterialsFolder;

        private RenderingProfilesViewModel renderProfilesViewModel;
        private bool showHotKeys;
        private bool visible;

        /// <summary>
        /// Backing field for ShowLocalMaterials. It is public, so writing it directly bypasses the
        /// property's change notification.
        /// </summary>
        public bool showLocalMaterials;

        public string CurrentMaterialsFolder
        {
            get => currentMaterialsFolder;
            set
            {
                currentMaterialsFolder = value;
                RaiseThisPropertyChanged( "CurrentMaterialsFolder" );
            }
        }

        #region Library

        private IUserFolders userFolders;
        private IUserApplicationDataFolders userApplicationDataFolders;
        private IUserSettings userSettings;
        private ILibraryFileTypesProvider libraryFileTypesProvider;
        private ILongJobManager longJobManager;
        private INotifications notifications;

        private ObservableCollection<FileLibraryViewModel> libraries;
        /// <summary>
        /// Both browse-local flags start true, so both libraries open on local folders and no web
        /// library is built at start.
        /// </summary>
        private bool showMaterialsInternal = true;
        private bool showScenesInternal = true;
        private bool browseLocalMaterials = true;
        private bool browseLocalEnvironments = true;

        /// <summary>
        /// Stores the services, then creates the local materials library (appearances) and the
        /// environments library (environments plus plates), each only when it does not exist yet.
        /// Calling it again therefore keeps the existing libraries.
        /// </summary>
        public void Construct( IUserFolders userFolders, IUserApplicationDataFolders userApplicationDataFolders, IUserSettings userSettings, ILibraryFileTypesProvider libraryFileTypesProvider, ILongJobManager longJobManager, RenderProfilesDataProvider renderProfilesDataProvider, IDocumentBaseContext documentContext, INotifications notifications )
        {
            this.renderProfilesDataProvider = renderProfilesDataProvider;
            this.userFolders = userFolders;
            this.userApplicationDataFolders = userApplicationDataFolders;
            this.userSettings = userSettings;
            this.libraryFileTypesProvider = libraryFileTypesProvider;
            this.longJobManager = longJobManager;
            this.notifications = notifications;

            this.documentContext = documentContext;

            // Becomes true when either library is newly created. In that case
            // SetInitialPaletteFolders navigates both libraries, not just the new one.
            var createdBoth = false;

            if( Materials == null )
            {
                Materials = new FileLibraryViewModel( libraryFileTypesProvider, userFolders, userSettings, LibraryType.Appearances );
                createdBoth = true;
            }

            if( Environments == null )
            {
                Environments = new FileLibraryViewModel( libraryFileTypesProvider, userFolders, userSettings, LibraryType.Environments, LibraryType.Plates );
                createdBoth = true;
            }

            if( createdBoth )
            {
                SetInitialPaletteFolders();
            }
        }

        /// <summary>
        /// The materials library starts in the "Metallic Paint" subfolder of the user's materials
        /// folder only when that subfolder exists and GetFiles finds no files directly in it;
        /// subfolders are not counted. Otherwise it starts at the materials folder itself. The
        /// environments library always starts at the user's environments folder.
        /// </summary>
        private void SetInitialPaletteFolders()
        {
            var palettesFolder = Path.Combine( userFolders.MaterialsFolder, "Metallic Paint" );
            if( Directory.Exists( palettesFolder ) && Directory.GetFiles( palettesFolder ).Length == 0)
            {
                Materials.SetInitialFolder( palettesFolder );
            }
            else
            {
                Materials.SetInitialFolder( userFolders.MaterialsFolder );                
            }

            var environmentFolder = userFolders.EnvironmentsFolder;
            Environments.SetInitialFolder( environmentFolder );
        }

        /// <summary>
        /// Null until LoadWebLibs runs. InitializeRemoteLibraries uses that null to decide whether
        /// the web libraries still need building.
        /// </summary>
        public WebLibraryViewModel WebMaterials
        {
            get => webMaterials;
            set
            {
                webMaterials = value;
                RaiseThisPropertyChanged( "WebMaterials" );
            }
        }

        public WebLibraryViewModel WebEnvironments
        {
            get => webEnvironments;
            set
            {
                webEnvironments = value;
                RaiseThisPropertyChanged( "WebEnvironments" );
            }
        }

        public FileLibraryViewModel Materials
        {
            get => materials;
            set
            {
                materials = value;
                RaiseThisPropertyChanged( "Materials" );
            }
        }

        public FileLibraryViewModel Environments
        {
            get => environments;
            set
            {
                environments = value;
                RaiseThisPropertyChanged( "Environments" );
            }
        }

        public string LocalText => "LocalMode";

        private DelegateCommand browseLocalLibraryCommand;
        private RelayCommand onSwitchLibraryCommand;
        /// <summary>
        /// Built on first read and then cached. Executing it sets both browse-web flags, so both
        /// libraries leave local browsing and the web libraries are built if they do not exist yet.
        /// </summary>
        public ICommand BrowseLocalLibraryCommand => browseLocalLibraryCommand ??
                                                     (
                                                         browseLocalLibraryCommand =
                                                         new DelegateCommand( () =>
                                                         {
                                                             BrowseWebMaterials = true;
                                                             BrowseWebEnvironments = true;
                                                         } )
                                                     );

        /// <summary>
        /// Has no field of its own; it is the negation of BrowseLocalMaterials. For example,
        /// setting true stores false in browseLocalMaterials, which triggers web library creation
        /// and raises both property names.
        /// </summary>
        public bool BrowseWebMaterials
        {
            get => !BrowseLocalMaterials;
            set
            {
                BrowseLocalMaterials = !value;
                RaiseThisPropertyChanged( "BrowseWebMaterials" );
            }
        }

        /// <summary>
        /// Switching to web (false) calls InitializeRemoteLibraries before any notification fires,
        /// so WebMaterials is already set when the view hears of the switch. Both names are raised
        /// because they are two views of one field.
        /// </summary>
        public bool BrowseLocalMaterials
        {
            get => browseLocalMaterials;
            set
            {
                browseLocalMaterials = value;
                if( !browseLocalMaterials )
                    InitializeRemoteLibraries();
                RaiseThisPropertyChanged( "BrowseLocalMaterials" );
                RaisePropertyChanged( "BrowseWebMaterials" );
            }
        }

        public bool BrowseWebEnvironments
        {
            get => !BrowseLocalEnvironments;
            set
            {
                BrowseLocalEnvironments = !value;
                RaiseThisPropertyChanged( "BrowseWebEnvironments" );
            }
        }

        /// <summary>
        /// Same pattern as BrowseLocalMaterials. Switching either library to web builds both web
        /// libraries, because InitializeRemoteLibraries creates them together.
        /// </summary>
        public bool BrowseLocalEnvironments
        {
            get => browseLocalEnvironments;
            set
            {
                browseLocalEnvironments = value;
                if( !browseLocalEnvironments )
                    InitializeRemoteLibraries();
                RaiseThisPropertyChanged( "BrowseLocalEnvironments" );
                RaisePropertyChanged( "BrowseWebEnvironments" );
            }
        }

        /// <summary>
        /// Checks only WebMaterials. LoadWebLibs creates both web libraries in one call, so a
        /// non-null WebMaterials means the work is done, and repeat calls do nothing.
        /// </summary>
        private void InitializeRemoteLibraries()
        {
            if( WebMaterials != null )
            {
                return;
            }

            LoadWebLibs();
        }

        /// <summary>
        /// Both web libraries share one SharedApplicationSettings read from the application data
        /// folders. The materials library navigates to "Appearances". The environments library gets
        /// two hand-built root folders, "Environments" and "Plates", matching the two roots of the
        /// local Environments library.
        /// </summary>
        private void LoadWebLibs()
        {
            var appSettings = new SharedApplicationSettings( userApplicationDataFolders );
            WebMaterials = new WebLibraryViewModel( appSettings, userSettings, LibraryType.Appearances, longJobManager, notifications );
            WebMaterials.NavigateTo( "Appearances" );

            WebEnvironments = new WebLibraryViewModel( appSettings, userSettings, LibraryType.Environments, longJobManager, notifications );
            WebEnvironments.RootFolders = new List<IFileViewModel>
            {
                new WebFileViewModel( null,
                                      new PathModel
                                      {
                                          DisplayName = "Environments",
                                          IsFolder = true,
                                          Path = "Environments",
                                          RootFolder = string.Empty,
                                      }, appSettings, userSettings, notifications ),
                new WebFileViewModel( null,
                                      new PathModel
                                      {
                                          DisplayName = "Plates",
                                          IsFolder = true,
                                          Path = "Plates",
                                          RootFolder = string.Empty,
                                      }, appSettings, userSettings, notifications ),
            };

            // ElementAt(0) selects "Environments", the first entry of the list assigned just
            // above.
            WebEnvironments.SelectedFolder = WebEnvironments.RootFolders.ElementAt( 0 );
        }

        #endregion

        #region Palette

        private bool isPaletteMode;

        /// <summary>
        /// Reads true only while the stored flag is set and the main window is in easy mode, so
        /// leaving easy mode hides palette mode without clearing the flag. The getter needs
        /// ViewportViewModel and its MainWindowViewModel to be assigned. Equal values are ignored,
        /// and a change in easy mode alone raises nothing here.
        /// </summary>
        public bool IsPaletteMode
        {
            get => isPaletteMode && ViewportViewModel.MainWindowViewModel.IsEasyModeActive;
            set
            {
                if( isPaletteMode == value )
                {
                    return;
                }
                isPaletteMode = value;
                RaiseThisPropertyChanged( "IsPaletteMode" );
            }
        }
        #endregion

        private bool showMaterialsLibrary;
        private bool showScenesLibrary;

        private bool showMaterials;
        private bool showScenes;
        /// <summary>
        /// Assigned from outside this class; IsPaletteMode reads the main window state through it.
        /// </summary>
        public ViewportViewModel ViewportViewModel;

        private bool showCamera;

        private bool isLibraryMode;

        /// <summary>
        /// Logs every assignment, repeats included, because logging happens before the equality
        /// check that skips the notification.
        /// </summary>
        public bool IsLibraryMode
        {
            get => isLibraryMode;
            set
            {
                Logger.InfoFormat( "Setting LibraryMode in EM to {0}", value.ToString() ); 

                if( isLibraryMode == value )
                {
                    return;
                }
                isLibraryMode = value;
                RaiseThisPropertyChanged( "IsLibraryMode" );
            }
        }

        private WebLibraryViewModel webMaterials;
        private WebLibraryViewModel webEnvironments;
        private FileLibraryViewModel materials;
        private FileLibraryViewModel environments;
        private IDocumentBaseContext documentContext;
        private bool showRenderProfiles;
        private RenderProfilesDataProvider renderProfilesDataProvider;
        private IFeatureSettings featureSettings;

        /// <summary>
        /// Closing only stores the flag and notifies; RenderProfilesView keeps its last contents
        /// until the next opening. The notification fires before the list is refilled.
        /// </summary>
        public bool ShowRenderProfiles
        {
            get => showRenderProfiles;
            set
            {
                showRenderProfiles = value;
                RaiseThisPropertyChanged( "ShowRenderProfiles" );
                // Each opening reloads the visible list from the provider. This goes through
                // RenderProfilesViewModel, which creates the view model on first use.
                if( showRenderProfiles )
                {
                    var profiles = renderProfilesDataProvider.GetRenderProfiles();
                    RenderProfilesViewModel.RenderProfilesView.Clear();
                    foreach( var profile in profiles )
                    {
                        RenderProfilesViewModel.RenderProfilesView.Add( profile );
                    }
                }
            }
        }

        /// <summary>
        /// Looked up from the main document context on every read and not cached, so it follows
        /// whatever that context holds at the time.
        /// </summary>
        public RenderingOptionsViewModel RenderingOptionsViewModel => documentContext.Get<IMainDocumentContext>().RenderingOptionsViewModel;

        public RenderingProfilesViewModel RenderProfilesViewModel
        {
            get
            {
                // Created on first read, using the feature settings from the document context's
                // product settings. Construct must have run, since this reads
                // renderProfilesDataProvider, documentContext and notifications.
                if( renderProfilesViewModel == null )
                {
                    renderProfilesViewModel = new RenderingProfilesViewModel( renderProfilesDataProvider, documentContext.Get<IComposerProductSettings>().FeatureSettings, notifications );
                }
                return renderProfilesViewModel;
            }
        }

        /// <summary>
        /// This is the list the view shows, refilled each time ShowRenderProfiles opens.
        /// RenderProfiles_All instead exposes the profiles view model's AllRenderProfiles.
        /// </summary>
        public ObservableCollection<RenderProfile> RenderProfiles => RenderProfilesViewModel.RenderProfilesView;

        public IList<RenderProfile> RenderProfiles_All => RenderProfilesViewModel.AllRenderProfiles;

        private RenderProfile selectedRenderProfile;

        public RenderProfile SelectedRenderProfile
        {
            get => selectedRenderProfile;
            // Pushes the choice into the profiles view model and loads it into the rendering
            // options before notifying, so listeners see the options already updated. With no
            // equality check, assigning the same profile again reloads it.
            set
            {
                selectedRenderProfile = value;
                RenderProfilesViewModel.SelectedRenderProfile = selectedRenderProfile;
                RenderingOptionsViewModel.LoadRenderProfile( selectedRenderProfile );
                RaiseThisPropertyChanged( "SelectedRenderProfile" );
            }
        }

        public bool ShowCameraPanel
        {
            get => showCamera;
            set
            {
                showCamera = value;
                RaiseThisPropertyChanged( "ShowCameraPanel" );
            }
        }

        public bool ShowHotKeys
        {
            get => showHotKeys;
            set
            {
                showHotKeys = value;
                RaiseThisPropertyChanged( "ShowHotKeys" );
            }
        }
        /// <summary>
        /// Hiding closes every panel: the chained assignment sets all six Show properties to false,
        /// and each raises its own notification. Showing opens nothing. The toolbar is pinned
        /// exactly while easy mode is hidden. If no main window controller exists yet, the flag is
        /// stored but the toolbar is left alone.
        /// </summary>
        public bool Visible
        {
            get => visible;
            set
            {
                visible = value;
                if( !visible )
                {
                    ShowMaterialsLibrary = ShowEnvironmentsLibrary = ShowScenes = ShowMaterials = ShowRenderProfiles = ShowCameraPanel = false;
                }
                if( MainWindowController.Instance == null )
                {
                    return;
                }
                if( MainWindowController.Instance != null )
                    MainWindowController.Instance.ToolbarPinned = !value;
            }
        }

        public bool ShowMaterialsLibrary
        {
            get => showMaterialsLibrary;
            set
            {
                showMaterialsLibrary = value;
                RaiseThisPropertyChanged( "ShowMaterialsLibrary" );
            }
        }

        public bool ShowLocalMaterials
        {
            get => showLocalMaterials;
            set
            {
                showLocalMaterials = value;
                RaiseThisPropertyChanged( "ShowLocalMaterials" );
            }
        }

        /// <summary>
        /// Stored in showScenesLibrary, the same field that ShowScenes ORs into its value.
        /// </summary>
        public bool ShowEnvironmentsLibrary
        {
            get => showScenesLibrary;
            set
            {
                showScenesLibrary = value;
                RaiseThisPropertyChanged( "ShowEnvironmentsLibrary" );
            }
        }

        public bool ShowMaterialsInternal
        {
            get => showMaterialsInternal;
            set
            {
                showMaterialsInternal = value;
                RaiseThisPropertyChanged( "ShowMaterialsInternal" );
            }
        }

        /// <summary>
        /// True while either this flag or the materials library panel is open. For example,
        /// showMaterials false with ShowMaterialsLibrary true reads true, so setting false does not
        /// hide it while the library is open.
        /// </summary>
        public bool ShowMaterials
        {
            get => showMaterials || showMaterialsLibrary;
            set
            {
                showMaterials = value; 
                RaiseThisPropertyChanged( "ShowMaterials" );
            }
        }

        public bool ShowScenesInternal
        {
            get => showScenesInternal;
            set
            {
                showScenesInternal = value;
                RaiseThisPropertyChanged( "ShowScenesInternal" );
            }
        }

        /// <summary>
        /// Same rule as ShowMaterials, using showScenesLibrary, the field behind
        /// ShowEnvironmentsLibrary.
        /// </summary>
        public bool ShowScenes
        {
            get => showScenes || showScenesLibrary;
            set
            {
                showScenes = value;
                RaiseThisPropertyChanged( "ShowScenes" );
            }
        }

        /// <summary>
        /// Starts with the document-level ProjectCurrents. When the document context, or any of its
        /// descendants, is a view context, the first such context's IProjectCurrents is used
        /// instead. The two false flags are passed to the document manager unchanged.
        /// </summary>
        public void Render()
        {
            var documentCurrents = documentContext.Get<ProjectCurrents>() as IProjectCurrents;
            var viewContext = documentContext.FindAllDescendentsInclusive<IViewBaseContext>().FirstOrDefault();
            if( viewContext != null )
            {
                documentCurrents = viewContext.Get<IProjectCurrents>();
            }

            var documentManager = documentContext.Get<IDocumentManager>();
            documentManager.Render( false, false, documentCurrents );
        }

        /// <summary>
        /// Takes the options view model by its concrete type from the document context, unlike the
        /// RenderingOptionsViewModel property, which goes through IMainDocumentContext. It prepares
        /// the view model, then shows the dialog modally, centred over the main window. The call
        /// returns only after the dialog closes.
        /// </summary>
        public void RenderOptions()
        {
            var viewModel = documentContext.Get<RenderingOptionsViewModel>();
            viewModel.InitializeForRender();
            var window = new RenderingOptionsWindow
            {
                DataContext = viewModel,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = MainWindowController.WindowInstance,
            };
            window.ShowDialog();
        }

        public void WindowLayoutChanged( string name, string value )
        {
        }

        public IUserSettings GetUserSettings()
        {
            return userSettings;
        }
    }
}
