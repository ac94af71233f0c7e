/*
 * Binds a main viewport control to its view model and rendering services, and keeps the render
 * resolution, the current camera's region rectangle and the easy-mode palette interactions in step
 * with the UI. The constructor gathers services from the view context and subscribes to document
 * and camera property changes. AssignViewport must then be called with the control before the
 * resize, conversion, feedback and shutdown paths run, since they use the view. Size changes pause
 * the render driver and are debounced by a timer; the resolution is read back and rendering
 * resumed only once the changes stop. Region rendering keeps an adorner over the draw control and
 * the camera's absolute and relative rectangles synchronized in both directions, with a flag that
 * suppresses the echo of its own writes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.Common.Interfaces.Raytrace.Drawing;
using Daldarix.Common.Interfaces.System;
using Daldarix.LocalizationResources.MainResources;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.Presentation.BasicControls;
using Daldarix.Presentation.BasicControls.Adorners;
using Daldarix.Presentation.BasicControls.ContentControls;
using Daldarix.Presentation.BasicControls.Helpers;
using Daldarix.Presentation.BasicControls.ListView;
using Daldarix.Raytrace.Neuray.Viewer.Interfaces;
using Daldarix.Rendering.ApplicationLayer.Controllers;
using Daldarix.Rendering.ApplicationLayer.DragDrop;
using Daldarix.Rendering.ApplicationLayer.ViewModels;
using Daldarix.Rendering.ApplicationLayer.ViewModels.Nodes;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using Daldarix.LorbeTra.Manipulate.Manage;
using Daldarix.UI;
using Daldarix.UI.ContextMenus;
using Daldarix.UI.Main;
using Daldarix.UI.Palette.EasyMode;
using Rectangle = System.Windows.Shapes.Rectangle;

namespace Daldarix.Rendering.ApplicationLayer
{
    [Obfuscation(Exclude = true)]
    public class MainViewportController
    {
        /// <summary>
        /// The time delay before trying to update the neuray render target when sizing has changed.
        /// </summary>
        private readonly TimeSpan resizeDelayTimeSpan = new TimeSpan(0, 0, 0, 0, 150);

        private readonly IViewBaseContext viewContext;
        private readonly IResolutionSettings resolutionSettings;
        private readonly IRenderDriver neurayRenderDriver;
        private readonly DocumentViewModel documentViewModel;
        private readonly ViewportViewModel viewportViewModel;
        private readonly MainLibraryViewModel mainLibraryViewModel;
        private readonly DrawControlController drawControlController;
        private readonly IDrawControlManager drawControlManager;
        private readonly IDrawController drawController;
        private readonly MatchCameraController matchCameraController;
        private readonly IFeatureSettings featureSettings;
        private readonly IAnimationDataProvider animationDataProvider;
        private readonly IContextMenuBuilder contextMenuBuilder;
        /// <summary>
        /// Null until AssignViewport runs; HandleEnableRegioning checks it and defers through
        /// delayRegionLoad when it is still null.
        /// </summary>
        private MainViewportControl view;
        /// <summary>
        /// The camera whose PropertyChanged this controller is subscribed to; it is swapped only in
        /// OnDocumentViewModelPropertyChanged, which moves the subscription with it.
        /// </summary>
        private CameraViewModel currentCamera;
        /// <summary>
        /// The region adorner shown while region rendering is enabled for the current camera; null
        /// whenever regioning is off or could not be set up.
        /// </summary>
        private RegionAdorner currentCameraRegionAdorner;
        /// <summary>
        /// Debounce timer for size changes; it runs only between BeginResizing and the tick that
        /// ends the resize.
        /// </summary>
        private readonly DispatcherTimer resizeTimer;
        /// <summary>
        /// True from the first size change until the timer tick; while true the render driver stays
        /// paused.
        /// </summary>
        private bool isResizing;
        /// <summary>
        /// Set while OnCurrentCameraRegionAdornerRegionChanged writes the camera's rectangle
        /// properties, so the camera handler those writes trigger returns early instead of pushing
        /// the values back into the adorner.
        /// </summary>
        private bool isResizingRegion;
        /// <summary>
        /// Tolerance used both for relative coordinates (0 to 1) and for absolute rectangle
        /// comparisons; for example a relative X of 0.05 counts as 0.
        /// </summary>
        private const double REGION_EPSILON = .1;
        /// <summary>
        /// Set when regioning is requested before a view exists; AssignViewport replays the request
        /// once the view is assigned.
        /// </summary>
        private bool delayRegionLoad;
        private FloatingLibraryViewModel floatingMaterials;
        private FloatingLibraryViewModel floatingEnvironments;
        private HotKeysViewModel hotKeysViewModel;

        /// <summary>
        /// Both handlers are copied from the ViewportDragDropManager in AssignViewport and are null
        /// before that call.
        /// </summary>
        public ProjectDragDropHandler ProjectDragDropHandler;
        public ModelDragDropHandler ModelDragDropHandler;

        public MainViewportController(IViewBaseContext viewContext,
            IRenderDriver neurayRenderDriver,
            IResolutionSettings resolutionSettings,
            DocumentViewModel documentViewModel,
            ViewportViewModel viewportViewModel,
            MainLibraryViewModel mainLibraryViewModel,
            IAnimationDataProvider animationDataProvider,
            IContextMenuBuilder contextMenuBuilder)
        {
            this.viewContext = viewContext;
            this.viewportViewModel = viewportViewModel;
            this.mainLibraryViewModel = mainLibraryViewModel;
            this.animationDataProvider = animationDataProvider;
            this.documentViewModel = documentViewModel;
            this.neurayRenderDriver = neurayRenderDriver;
            this.resolutionSettings = resolutionSettings;
            this.contextMenuBuilder = contextMenuBuilder;
            // Feature settings are captured once here; the region handlers consult them on every
            // call to see whether regions are supported.
            featureSettings = documentViewModel.ProductSettings.FeatureSettings;
            drawControlController = viewContext.Get<DrawControlController>();
            drawControlManager = viewContext.Get<IDrawControlManager>();
            drawController = viewContext.Get<IDrawController>();
            // matchCameraController may be null, which is why Shutdown calls it with a null check.
            matchCameraController = viewContext.Get<MatchCameraController>();
            currentCamera = documentViewModel.CurrentCamera;
            if (currentCamera != null) 
                currentCamera.PropertyChanged += OnCurrentCameraPropertyChanged;
            documentViewModel.PropertyChanged += OnDocumentViewModelPropertyChanged;
            // This DispatcherTimer overload starts the timer immediately; the first tick stops it,
            // and EndResizing returns at once because isResizing is still false.
            resizeTimer = new DispatcherTimer(resizeDelayTimeSpan,
                DispatcherPriority.Background,
                ResizeTimerTick, Dispatcher.CurrentDispatcher);
        }
        public MainViewportControl View
        {
            get { return view; }
        }

        /// <summary>
        /// Wires a control to this controller. The order matters: the brush exists before its
        /// ImageSource is set, the draw targets are set before the control is registered, and
        /// layout runs before the first resolution read. After that, palette and button handlers
        /// are attached and any deferred region request is replayed.
        /// </summary>
        public void AssignViewport(MainViewportControl mainViewportView)
        {
            view = mainViewportView;

            var viewportDragDropManager = viewContext.Get<ViewportDragDropManager>();

            ProjectDragDropHandler = viewportDragDropManager.ProjectDragDropHandler;
            ModelDragDropHandler = viewportDragDropManager.ModelDragDropHandler;

            // An existing brush on the control is kept; one is only created when none is set, with
            // uniform stretch and no tiling.
            if (view.DrawControl.Direct3DImageBrush == null)
            {
                view.DrawControl.Direct3DImageBrush = new ImageBrush
                {
                    TileMode = TileMode.None,
                    Stretch = Stretch.Uniform
                };
            }

            view.DataContext = viewportViewModel;

            view.DrawControl.Context = viewContext;
            drawControlController.DrawControl = view.DrawControl;

            drawController.SetControlTarget(view.DrawControl);

            // The brush and the view model show the same D3DImage, so both display what the
            // renderer writes.
            view.DrawControl.Direct3DImageBrush.ImageSource = view.DrawControl.D3DImage;
            viewportViewModel.ImageSource = view.DrawControl.D3DImage;

            drawControlManager.Add(view.DrawControl);

            FrameworkElement dropContainer = view.DrawControlContainer;
            viewportDragDropManager.SetView(dropContainer);

            // Forces a layout pass so that the following UpdateResolution reads a measured
            // PixelResolution; a failure is written to the console and the resolution update still
            // runs.
            try
            {
                view.DrawControl.UpdateLayout();
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
            UpdateResolution();

            // Size changes after this point go through the debounced BeginResizing path.
            view.DrawControl.SizeChanged += DrawControlSizeChanged;

            // The two floating library view models share every service of the main library view
            // model; only the first sets ShowMaterials.
            floatingMaterials = new FloatingLibraryViewModel(
                mainLibraryViewModel.userFolders,
                mainLibraryViewModel.userApplicationDataFolders,
                mainLibraryViewModel.userSettings,
                mainLibraryViewModel.libraryFileTypesProvider,
                mainLibraryViewModel.longJobManager,
                mainLibraryViewModel.notifications)
            {
                ShowMaterials = true
            };
            floatingEnvironments = new FloatingLibraryViewModel(
                mainLibraryViewModel.userFolders,
                mainLibraryViewModel.userApplicationDataFolders,
                mainLibraryViewModel.userSettings,
                mainLibraryViewModel.libraryFileTypesProvider,
                mainLibraryViewModel.longJobManager,
                mainLibraryViewModel.notifications);


            // Registering the routed event on the container catches drags raised by any item
            // inside it.
            view.EasyModePinnableContentControl.AddHandler(PinnableContentControl.PinnableContentControlItemDragEvent,
                new PinnableContentControlItemEventHandler(PinnableContentControlItemDrag));

            // The button is found by name; if it is absent, no render or profile handlers are
            // attached.
            Button button = PaletteBase.FindChild<Button>(view.EasyModePinnableContentControl, "EasyModeRenderButton");
            if (button != null)
            {
                button.PreviewMouseRightButtonUp += ShowRenderProfile;
                button.PreviewMouseLeftButtonDown += RenderScene;
            }

            if (view.EasyModeMaterialsPalette != null)
            {
                // Materials palette: drags start a drag-drop and right clicks build a context menu
                // from the materials palette view model.
                view.EasyModeMaterialsPalette.PaletteView.AddHandler(
                ExtendedListView.ListViewItemsDragEvent,
                new ListViewItemsEventHandler(ListViewItemsDrag));
                view.EasyModeMaterialsPalette.PaletteView.AddHandler(
                ExtendedListView.ListViewItemRightClickEvent,
                new ListViewItemsEventHandler(MaterialItemRightClick));
            }


            // Scene palette: drags, double clicks that set the environment or backplate, and right
            // clicks routed to EnvironmentItemRightClick.
            if (view.EasyModeScenePalette != null)
            {
                view.EasyModeScenePalette.PaletteView.AddHandler(
                    ExtendedListView.ListViewItemsDragEvent,
                    new ListViewItemsEventHandler(ListViewItemsDrag));
                view.EasyModeScenePalette.PaletteView.AddHandler(
                    ExtendedListView.ListViewItemDoubleClickEvent,
                    new ListViewItemsEventHandler(SceneItemDoubleClick));
                view.EasyModeScenePalette.PaletteView.AddHandler(
                    ExtendedListView.ListViewItemRightClickEvent,
                    new ListViewItemsEventHandler(EnvironmentItemRightClick));
            }

			// A camera may have enabled regioning while no view existed; the flag is cleared
			// before the call so the replay happens once.
			if (delayRegionLoad)
			{
				delayRegionLoad = false;
				HandleEnableRegioning();
			}
		}

        /// <summary>
        /// Detaches only a control bound to this controller's view model; any other control, or
        /// null, is left untouched. Only the DataContext is cleared.
        /// </summary>
        public void RemoveViewport(MainViewportControl mainViewportView)
        {
            if (mainViewportView == null || mainViewportView.DataContext != viewportViewModel)
            {
                return;
            }
            mainViewportView.DataContext = null;
        }

        /// <summary>
        /// The selection count only chooses between the two menus; the non-empty menu is built from
        /// the document's SelectionViewModel, not from the clicked items.
        /// </summary>
        private void ManagePaletteContextMenu(PaletteViewModel paletteViewModel, IList selection)
        {
            // for empty selections we want to show a palette background context menu
            // otherwise we build a context menu off of what's selected
            paletteViewModel.ContextMenu = selection.Count == 0
                ? paletteViewModel.PaletteBackgroundContextMenu
                : contextMenuBuilder.BuildContextMenuForSelection(documentViewModel.SelectionViewModel);
        }

        private void MaterialItemRightClick(object sender, ListViewItemsEventArgs args)
        {
            ManagePaletteContextMenu(documentViewModel.EasyModeMaterialsPaletteViewModel, args.Items);
        }
        private void EnvironmentItemRightClick(object sender, ListViewItemsEventArgs args)
        {
            ManagePaletteContextMenu(documentViewModel.EasyModeScenesPaletteViewModel, args.Items);
        }
        /// <summary>
        /// Acts only when exactly one item is double clicked: a background becomes the current
        /// environment, a background plate becomes the current backplate, and any other item is
        /// ignored.
        /// </summary>
        private void SceneItemDoubleClick(object sender, ListViewItemsEventArgs args)
        {
            if (args.Items.Count != 1)
            {
                return;
            }
            if (args.Items[0] is BackgroundViewModel backgroundViewModel)
            {
                documentViewModel.CurrentEnvironment = backgroundViewModel;
                return;
            }
            if (args.Items[0] is BackgroundPlateViewModel backgroundPlateViewModel)
            {
                documentViewModel.CurrentBackplate = backgroundPlateViewModel;
            }
        }
       
        /// <summary>
        /// Cast from the main window controller's singleton; the explicit cast throws if that
        /// object is not an EasyModeViewModel.
        /// </summary>
        private static EasyModeViewModel EasyModeViewModel
        {
            get { return (EasyModeViewModel) MainWindowController.Instance.EasyModeViewModel; }
        }

        /// <summary>
        /// Marking the preview event handled stops the press from reaching the button's own
        /// handling, so only Render runs.
        /// </summary>
        private static void RenderScene(object sender, MouseButtonEventArgs e)
        {
            EasyModeViewModel.Render();
            e.Handled = true;
        }

        private static void ShowRenderProfile(object sender, MouseButtonEventArgs e)
        {
            EasyModeViewModel.ShowRenderProfiles = !EasyModeViewModel.ShowRenderProfiles;
            e.Handled = true;
        }

        /// <summary>
        /// Clears the draw controller's target before the control is removed from the manager. View
        /// must have been assigned, because View.DrawControl is used here.
        /// </summary>
        public void Shutdown()
        {
            viewportViewModel.Shutdown();
            drawController.SetControlTarget(null);
            drawControlManager.Remove(View.DrawControl);
            matchCameraController?.Shutdown();
        }

        /// <summary>
        /// With several items, every item that wraps a data model is collected (others are
        /// skipped), each is mapped through the animation provider, and the list is stored under
        /// "BaseNodeList" with no thumbnail. With one view model item, the key is the
        /// namespace-qualified name of the first matching interface and the node's thumbnail is
        /// used. When the single item matches none of the checks, the data stays empty but the drag
        /// still begins.
        /// </summary>
        private void ListViewItemsDrag(object sender, ListViewItemsEventArgs args)
        {
            DependencyObject dragSource = sender as DependencyObject;
            if (dragSource == null || args.Items.Count == 0)
            {
                return;
            }
            ImageSource thumbnail = null;
            IDataObject data = new DataObject();
            string objectType = "BaseNodeList";
            if (args.Items.Count > 1)
            {
                System.Collections.Generic.IList<Common.DataModel.DataModels.IBaseDataModel> nodeList = 
                args.Items.OfType<Common.DataModel.ViewModels.IBaseDataModelWrapper>().Select(baseNodeWrapper=>baseNodeWrapper.BaseDataModel).ToList();
                nodeList = new List<Common.DataModel.DataModels.IBaseDataModel>(nodeList.Select((Common.DataModel.DataModels.IBaseDataModel n, int i) => animationDataProvider.GetMappedDataModelAnimationToDocument(n)));
                data.SetData(objectType, nodeList);
            }
            else if (args.Items[0] is Common.DataModel.ViewModels.IBaseDataModelViewModel node)
            {
                if (node.BaseDataModel is IInventoryMaterialDataModel)
                {
                    objectType = typeof(IInventoryMaterialDataModel).ToString();
                    data.SetData(objectType, animationDataProvider.GetMappedDataModelAnimationToDocument(node.BaseDataModel));
                }
                else if (node.BaseDataModel is ICameraDataModel)
                {
                    objectType = typeof(ICameraDataModel).ToString();
                    data.SetData(objectType, animationDataProvider.GetMappedDataModelAnimationToDocument(node.BaseDataModel));
                }
                else if (node.BaseDataModel is IBackgroundDataModel)
                {
                    objectType = typeof(IBackgroundDataModel).ToString();
                    data.SetData(objectType, animationDataProvider.GetMappedDataModelAnimationToDocument(node.BaseDataModel));
                }
                else if (node.BaseDataModel is IBackgroundPlateDataModel)
                {
                    objectType = typeof(IBackgroundPlateDataModel).ToString();
                    data.SetData(objectType, animationDataProvider.GetMappedDataModelAnimationToDocument(node.BaseDataModel));
                }
                else if (node.BaseDataModel is IForegroundPlateDataModel)
                {
                    objectType = typeof(IForegroundPlateDataModel).ToString();
                    data.SetData(objectType, animationDataProvider.GetMappedDataModelAnimationToDocument(node.BaseDataModel));
                }
                else if (node.BaseDataModel is IDecalDataModel)
                {
                    objectType = typeof(IDecalDataModel).ToString();
                    data.SetData(objectType, animationDataProvider.GetMappedDataModelAnimationToDocument(node.BaseDataModel));
                }
                thumbnail = node.Thumbnail;
            }
            DragDropController.Instance.BeginDragDrop(dragSource, thumbnail, data, objectType, DragDropEffects.All);
        }

        private void DrawControlSizeChanged(object sender, SizeChangedEventArgs e)
        {
            BeginResizing();
        }

        /// <summary>
        /// Reacts only to CurrentCamera changes. The old camera's handler is removed and its
        /// adorner torn down if it had regioning on; then the new camera is subscribed and an
        /// adorner is built if its regioning is on.
        /// </summary>
        private void OnDocumentViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "CurrentCamera")
                return;

            // make sure we unsub to the old one
            if (currentCamera != null)
            {
                currentCamera.PropertyChanged -= OnCurrentCameraPropertyChanged;
                // Checked before currentCamera is reassigned, so HandleDisableRegioning removes
                // the adorner that belongs to the old camera.
                if (currentCamera.EnableRegionRendering)
                    HandleDisableRegioning();
            }

            currentCamera = documentViewModel.CurrentCamera;

            // sub to the new one
            if (currentCamera != null)
            {
                currentCamera.PropertyChanged += OnCurrentCameraPropertyChanged;
                if (currentCamera.EnableRegionRendering)
                    HandleEnableRegioning();
            }
        }

        /// <summary>
        /// Camera-to-adorner direction: toggling regioning builds or removes the adorner, lock
        /// changes are copied to it, and rectangle edits made outside the adorner are pushed into
        /// it.
        /// </summary>
        private void OnCurrentCameraPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "EnableRegionRendering")
            {
                if (currentCamera.EnableRegionRendering)
                    HandleEnableRegioning();
                else
                    HandleDisableRegioning();
            }
            else if (e.PropertyName == "IsRegionLocked")
            {
                if (currentCameraRegionAdorner != null)
                    currentCameraRegionAdorner.IsLocked = currentCamera.IsRegionLocked;
            }
            else if (e.PropertyName == "RegionRectangleX" ||
                     e.PropertyName == "RegionRectangleY" ||
                     e.PropertyName == "RegionRectangleWidth" ||
                     e.PropertyName == "RegionRectangleHeight")
            {
                // Returns while the adorner handler is writing these same properties, which
                // prevents the change from bouncing back into the adorner.
                if (isResizingRegion || currentCameraRegionAdorner == null)
                    return;
                // MaxRegion and the relative rectangle are refreshed from the adorner before the
                // comparison, even when the rectangle turns out unchanged.
                currentCamera.MaxRegion = currentCameraRegionAdorner.MaxRegionRectangle;
                currentCamera.RegionRectangleRelative = currentCameraRegionAdorner.RelativeRegionRectangle;
                var adornerRect = currentCameraRegionAdorner.RegionRectangle;
                var currCamRect = new Rect(currentCamera.RegionRectangleX, currentCamera.RegionRectangleY, currentCamera.RegionRectangleWidth, currentCamera.RegionRectangleHeight);
                // When the rectangles match within REGION_EPSILON, the adorner already shows this
                // region and no update is needed.
                if (AreEqualRects(adornerRect, currCamRect))
                    return;
                var region = new Rect(currentCamera.RegionRectangleX, currentCamera.RegionRectangleY, currentCamera.RegionRectangleWidth, currentCamera.RegionRectangleHeight);
                currentCameraRegionAdorner.UpdateRegion(region);
            }
        }

        /// <summary>
        /// Adorner-to-camera direction: copies the adorner's rectangle into the camera unless the
        /// two already match within REGION_EPSILON. isResizingRegion is held true across the five
        /// writes so the camera handler ignores them.
        /// </summary>
        private void OnCurrentCameraRegionAdornerRegionChanged(object sender, RoutedEventArgs e)
        {
            if (isResizingRegion || currentCameraRegionAdorner == null || currentCamera == null)
                return;

            currentCamera.MaxRegion = currentCameraRegionAdorner.MaxRegionRectangle;
            var adornerRect = currentCameraRegionAdorner.RegionRectangle;
            var currCamRect = new Rect(currentCamera.RegionRectangleX, currentCamera.RegionRectangleY, currentCamera.RegionRectangleWidth, currentCamera.RegionRectangleHeight);
            if (AreEqualRects(adornerRect, currCamRect))
                return;
            isResizingRegion = true;
            currentCamera.RegionRectangleX = adornerRect.X;
            currentCamera.RegionRectangleY = adornerRect.Y;
            currentCamera.RegionRectangleWidth = adornerRect.Width;
            currentCamera.RegionRectangleHeight = adornerRect.Height;
            currentCamera.RegionRectangleRelative = currentCameraRegionAdorner.RelativeRegionRectangle;
            isResizingRegion = false;
        }

        /// <summary>
        /// Same packaging as ListViewItemsDrag, with two differences: a drag of more than one item
        /// is dropped without starting, and cut plane models are also recognized.
        /// </summary>
        private void PinnableContentControlItemDrag(object sender, PinnableContentControlItemEventArgs e)
        {
            DependencyObject dragSource = sender as DependencyObject;
            if (dragSource == null || e.Items.Count == 0)
            {
                return;
            }
            ImageSource thumbnail = null;
            IDataObject data = new DataObject();
            string objectType = "BaseNodeList";
            if (e.Items.Count > 1)
            {
                return;
            }
            if (e.Items[0] is Common.DataModel.ViewModels.IBaseDataModelViewModel node)
            {
                if (node.BaseDataModel is IInventoryMaterialDataModel)
                {
                    objectType = typeof(IInventoryMaterialDataModel).ToString();
                    data.SetData(objectType, animationDataProvider.GetMappedDataModelAnimationToDocument(node.BaseDataModel));
                }
                else if (node.BaseDataModel is ICameraDataModel)
                {
                    objectType = typeof(ICameraDataModel).ToString();
                    data.SetData(objectType, animationDataProvider.GetMappedDataModelAnimationToDocument(node.BaseDataModel));
                }
                else if (node.BaseDataModel is IBackgroundDataModel)
                {
                    objectType = typeof(IBackgroundDataModel).ToString();
                    data.SetData(objectType, animationDataProvider.GetMappedDataModelAnimationToDocument(node.BaseDataModel));
                }
                else if (node.BaseDataModel is IBackgroundPlateDataModel)
                {
                    objectType = typeof(IBackgroundPlateDataModel).ToString();
                    data.SetData(objectType, animationDataProvider.GetMappedDataModelAnimationToDocument(node.BaseDataModel));
                }
                else if (node.BaseDataModel is IForegroundPlateDataModel)
                {
                    objectType = typeof(IForegroundPlateDataModel).ToString();
                    data.SetData(objectType, animationDataProvider.GetMappedDataModelAnimationToDocument(node.BaseDataModel));
                }
                else if (node.BaseDataModel is IDecalDataModel)
                {
                    objectType = typeof(IDecalDataModel).ToString();
                    data.SetData(objectType, animationDataProvider.GetMappedDataModelAnimationToDocument(node.BaseDataModel));
                }
                else if (node.BaseDataModel is ICutPlaneDataModel)
                {
                    objectType = typeof(ICutPlaneDataModel).ToString();
                    data.SetData(objectType, animationDataProvider.GetMappedDataModelAnimationToDocument(node.BaseDataModel));
                }
                thumbnail = node.Thumbnail;
            }
            DragDropController.Instance.BeginDragDrop(dragSource, thumbnail, data, objectType, DragDropEffects.All);
        }

        /// <summary>
        /// Maps a point in the view to render pixels: subtract the draw control's offset inside its
        /// container, then scale by render resolution over displayed image size. Example:
        /// resolution 1920 wide, image 960 wide, offset 10: view X 100 gives (100 - 10) * 1920 / 960
        /// = 180. Both conversions divide by the image width and height, or by the resolution, so a
        /// zero size yields infinity or NaN.
        /// </summary>
        public Point ConvertViewPositionToNeurayPosition(Point p)
        {
            // TranslatePoint of the origin gives the draw control's top-left corner in container
            // coordinates, which is the offset removed below.
            Point drawControlPositionInDropContainer = view.DrawControl.TranslatePoint(new Point(0,0), view.DrawControlContainer);
            return new Point()
                {
                    X = (((p.X - drawControlPositionInDropContainer.X) * resolutionSettings.Resolution.X) / viewportViewModel.ImageSource.Width),
                    Y = (((p.Y - drawControlPositionInDropContainer.Y) * resolutionSettings.Resolution.Y) / viewportViewModel.ImageSource.Height)
                };
        }
        /// <summary>
        /// Maps the other way: scale by image size over resolution and add the offset. Example:
        /// render X 960 of 1920 on a 960 wide image with offset 10 gives 10 + 0.5 * 960 = 490. The
        /// offset is added after scaling here and subtracted before scaling in
        /// ConvertViewPositionToNeurayPosition, so the two are inverses.
        /// </summary>
        public Point ConvertNeurayPositionToViewPosition(Point p)
        {
            Point drawControlPositionInDropContainer = view.DrawControl.TranslatePoint(new Point(0, 0), view.DrawControlContainer);
            return new Point()
            {
                X = drawControlPositionInDropContainer.X + (p.X / resolutionSettings.Resolution.X) * viewportViewModel.ImageSource.Width,
                Y = drawControlPositionInDropContainer.Y + (p.Y / resolutionSettings.Resolution.Y) * viewportViewModel.ImageSource.Height
            };
        }
        /// <summary>
        /// The first size change pauses the driver and starts the timer. Each later change restarts
        /// it, so the resize ends 150 ms after the last change; for example, changes at 0, 100 and
        /// 200 ms end it at 350 ms.
        /// </summary>
        private void BeginResizing()
        {
            if (isResizing)
            {
                resizeTimer.Stop();
                resizeTimer.Start();
                return;
            }
            neurayRenderDriver.Pause();
            isResizing = true;
            resizeTimer.Start();
        }

        /// <summary>
        /// Guarded so that a repeated call does nothing. The resolution is updated before the
        /// driver is unpaused, so rendering resumes at the new size.
        /// </summary>
        private void EndResizing()
        {
            if (!isResizing)
            {
                return;
            }
            resizeTimer.Stop();
            isResizing = false;
            UpdateResolution();
            neurayRenderDriver.Unpause();
        }

        private void ResizeTimerTick(object sender, EventArgs e)
        {
            // Stopped here so the timer does not tick again; EndResizing also stops it, which is
            // harmless.
            resizeTimer.Stop();
            EndResizing();
        }

        /// <summary>
        /// Copies the draw control's pixel resolution into the shared settings that both position
        /// conversions read.
        /// </summary>
        private void UpdateResolution()
        {
            resolutionSettings.Resolution = view.DrawControl.PixelResolution;
        }

        /// <summary>
        /// Shows a fixed localized message with the given image.
        /// </summary>
        public void ShowSnapshotFeedback(ImageSource image)
        {
            viewportViewModel.SnapshotInfo = MainResource.MVC_Snapshot_Saved_Info;
            viewportViewModel.SnapshotImage = image;
            BeginSnapshotFeedbackAnimation();
        }

        /// <summary>
        /// The message is formatted with the project name, and the current viewport image serves as
        /// the thumbnail.
        /// </summary>
        public void ShowProjectSaveFeedback(string projectName)
        {
            viewportViewModel.SnapshotInfo = string.Format(MainResource.MVC_Saved_SnaphotInfo, projectName);
            viewportViewModel.SnapshotImage = viewportViewModel.ImageSource;
            BeginSnapshotFeedbackAnimation();
        }

        /// <summary>
        /// The overlay is shown fully opaque, then the storyboard starts after a 1 s delay on the
        /// main dispatcher and fades it to 0 over 1 s, so the feedback lasts about 2 s. With
        /// FillBehavior.Stop the opacity falls back to its base value when the animation ends,
        /// which is why Completed hides the overlay and clears the image.
        /// </summary>
        private void BeginSnapshotFeedbackAnimation()
        {
            view.SnapshotFeedbackOverlay.Opacity = 1;
            view.SnapshotFeedbackOverlay.Visibility = Visibility.Visible;
            var animation = new System.Windows.Media.Animation.DoubleAnimation
            {
                To = 0,
                Duration = TimeSpan.FromSeconds(1),
                FillBehavior = System.Windows.Media.Animation.FillBehavior.Stop
            };
            System.Windows.Media.Animation.Storyboard.SetTarget(animation, view.SnapshotFeedbackOverlay);
            System.Windows.Media.Animation.Storyboard.SetTargetProperty(animation, new PropertyPath(Rectangle.OpacityProperty));
            var storyboard = new System.Windows.Media.Animation.Storyboard();
            storyboard.Children.Add(animation);
            storyboard.Completed += (a, b) =>
            {
                viewportViewModel.SnapshotImage = null;
                view.SnapshotFeedbackOverlay.Visibility = Visibility.Hidden;
                storyboard.Stop(view.SnapshotFeedbackOverlay);
            };
            DelayInvoke.OnMainDispatcher(new Common.Base.General.VoidDelegate(() => storyboard.Begin(view.SnapshotFeedbackOverlay)),
                                         TimeSpan.FromMilliseconds(1000));
        }

		/// <summary>
		/// Builds the region adorner for the current camera. It returns without doing anything when
		/// regions are unsupported, when the container is not a DrawControlContainer, or when no
		/// adorner layer exists; with no view it defers through delayRegionLoad. The camera's
		/// absolute rectangle is always recomputed from its relative one against the draw control's
		/// current size.
		/// </summary>
		private void HandleEnableRegioning()
		{
			if (!featureSettings.SupportsRegions)
				return;

			if (!(this.view is MainViewportControl mainViewportView))
			{
				delayRegionLoad = true;
				return;
			}

			var container = mainViewportView.DrawControlContainer as DrawControlContainer;
			if (container == null)
				return;

			var adornerLayer = AdornerLayer.GetAdornerLayer(container.DrawControl);
			if (adornerLayer == null)
				return;

			var camWidth = container.DrawControl.ActualWidth;
			var camHeight = container.DrawControl.ActualHeight;

			Rect region;
			var relativeRegion = currentCamera.RegionRectangleRelative; // this is in terms of relative
			// A relative region within 0.1 of the full frame (0, 0, 1, 1) is treated as unset and
			// replaced by a centered box covering 60% of each side. Example: on a 1000x500 control
			// this gives X 200, Y 100, width 600, height 300 and a relative region of (0.2, 0.2,
			// 0.6, 0.6). A zero-size control yields NaN relative values here.
			if (Math.Abs(relativeRegion.X - 0) < REGION_EPSILON &&
                Math.Abs(relativeRegion.Y - 0) < REGION_EPSILON &&
                Math.Abs(relativeRegion.Height - 1) < REGION_EPSILON &&
                Math.Abs(relativeRegion.Width - 1) < REGION_EPSILON
                )
			{
				currentCamera.RegionRectangleX = camWidth * .2;
				currentCamera.RegionRectangleY = camHeight * .2;
				currentCamera.RegionRectangleWidth = camWidth * .6;
				currentCamera.RegionRectangleHeight = camHeight * .6;
				region = new Rect
				{
					X = currentCamera.RegionRectangleX / camWidth,
					Y = currentCamera.RegionRectangleY / camHeight,
					Width = currentCamera.RegionRectangleWidth / camWidth,
					Height = currentCamera.RegionRectangleHeight / camHeight
				};
				currentCamera.RegionRectangleRelative = region;
			}
			else
			{
				// Otherwise the stored relative region is scaled to the control; for example
				// (0.25, 0.1, 0.5, 0.5) on 800x600 gives (200, 60, 400, 300).
				region = currentCamera.RegionRectangleRelative;
				currentCamera.RegionRectangleX = camWidth * region.X;
				currentCamera.RegionRectangleY = camHeight * region.Y;
				currentCamera.RegionRectangleWidth = camWidth * region.Width;
				currentCamera.RegionRectangleHeight = camHeight * region.Height;
			}

			// The previous adorner is unsubscribed so that its changes no longer reach the camera.
			if (currentCameraRegionAdorner != null)
				currentCameraRegionAdorner.RegionChanged -= OnCurrentCameraRegionAdornerRegionChanged;

			// The new adorner starts from the relative region, copies the camera's lock state and
			// gets a region context menu bound to the camera.
			currentCameraRegionAdorner = new RegionAdorner(container.DrawControl, region)
			{
				IsLocked = currentCamera.IsRegionLocked,
				ContextMenu = new CameraRegionContextMenu() { DataContext = currentCamera }
			};
			currentCameraRegionAdorner.RegionChanged += OnCurrentCameraRegionAdornerRegionChanged;
			adornerLayer.Add(currentCameraRegionAdorner);

			// The maximum region is known only once the adorner exists, so it is copied to the
			// camera last.
			currentCamera.MaxRegion = currentCameraRegionAdorner.MaxRegionRectangle;
		}

		/// <summary>
		/// Removes the adorner from the layer when a layer is found, then unsubscribes and clears
		/// the reference either way. With no view, it only cancels a pending deferred enable.
		/// </summary>
		private void HandleDisableRegioning()
		{
			if (!featureSettings.SupportsRegions)
				return;

			if (this.view == null)
			{
				delayRegionLoad = false;
				return;
			}

			var container = this.view.DrawControlContainer as DrawControlContainer;
			if (container == null)
				return;

			var adornerLayer = AdornerLayer.GetAdornerLayer(container.DrawControl);
			if (currentCameraRegionAdorner != null)
			{
				if (adornerLayer != null)
					adornerLayer.Remove(currentCameraRegionAdorner);

				currentCameraRegionAdorner.RegionChanged -= OnCurrentCameraRegionAdornerRegionChanged;
				currentCameraRegionAdorner = null;
			}
		}

		/// <summary>
		/// Compares component by component with REGION_EPSILON; for example X values of 100.05 and
		/// 100 count as equal, while 100.2 and 100 do not.
		/// </summary>
		private static bool AreEqualRects(Rect regionRect, Rect currentCameraRect)
        {
            return Math.Abs(currentCameraRect.X - regionRect.X) < REGION_EPSILON &&
                   Math.Abs(currentCameraRect.Y - regionRect.Y) < REGION_EPSILON &&
                   Math.Abs(currentCameraRect.Width - regionRect.Width) < REGION_EPSILON &&
                   Math.Abs(currentCameraRect.Height - regionRect.Height) < REGION_EPSILON;
        }
    }
}
