/*
 * Manages the sub-viewports of a main viewport. AssignViewport supplies the view, and
 * InitializeMultiViewports then creates one child context per draw control and wires up each
 * sub-viewport's view model, camera, shared currents and context menu. Selecting a sub-viewport
 * copies its camera, model set and backgrounds into the main viewport's currents. In raster mode
 * the selected index is applied at once; otherwise it is applied after a few frames, using three
 * counter and index fields. When the document's camera collection loses cameras, any sub-viewport
 * whose camera is gone is given the first remaining camera.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using Daldarix.Common.Base.Renderer;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.Base;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.ViewModels;
using Daldarix.LocalizationResources.ApplicationLayerResources;
using Daldarix.Presentation.BasicControls;
using Daldarix.Rendering.ApplicationLayer.Contexts;
using Daldarix.Rendering.ApplicationLayer.ViewModels;
using Daldarix.Rendering.ApplicationLayer.ViewModels.Nodes;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Manipulate.Camera;
using Daldarix.UI;
using Daldarix.UI.ContextMenus;
using Daldarix.UI.Main;

namespace Daldarix.Rendering.ApplicationLayer.Controllers
{
    /// <summary>
    /// Call AssignViewport before InitializeMultiViewports, because initialisation does nothing
    /// while the view is null.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class MainSubViewportController
    {
        /// <summary>
        /// Parent context that child contexts are created from and that GetSubViewportCamera asks
        /// for project currents.
        /// </summary>
        private readonly IViewBaseContext viewContext;

        private readonly IAnimationDataProvider animationDataProvider;

        private readonly IAnimationCurrents animationCurrents;

        private readonly ViewportViewModel viewportViewModel;

        private readonly IChanger changer;

        private readonly IPositionChanger positionChanger;

        /// <summary>
        /// Child contexts are only ever added, never removed, so the draw control at index i reuses
        /// the same context each time the view is initialised again.
        /// </summary>
        private readonly IList<IMainSubViewContext> subViewportContexts;

        /// <summary>
        /// Rebuilt on each initialisation, in draw-control index order; ViewportIndex on each entry
        /// matches its position.
        /// </summary>
        private readonly IList<SubViewportViewModel> subViewportViewModels;

        /// <summary>
        /// NeurayPasses value recorded when a selection starts. A lower, non-zero count seen later
        /// means rendering has restarted.
        /// </summary>
        private int _passesAtChange;

        /// <summary>
        /// Frames seen since a deferred switch began; OnFrameReady forces the switch once this goes
        /// past 2.
        /// </summary>
        private int _passesSinceSwitch;

        /// <summary>
        /// Selected index waiting to be applied to the main viewport when the deferred switch
        /// finishes.
        /// </summary>
        private int _viewportSelIndex;

        private MainViewportControl view;

        /// <summary>
        /// The handler on the document's camera collection is attached here, so it is active even
        /// before any sub-viewport exists.
        /// </summary>
        public MainSubViewportController(IChanger changer,
            IViewBaseContext viewContext,
            IPositionChanger positionChanger,
            IAnimationDataProvider animationDataProvider,
            IAnimationCurrents animationCurrents,
            ViewportViewModel viewportViewModel)
        {
            this.changer = changer;
            this.viewContext = viewContext;
            this.positionChanger = positionChanger;
            this.animationDataProvider = animationDataProvider;
            this.animationCurrents = animationCurrents;
            this.viewportViewModel = viewportViewModel;

            // Add event listeners
            this.viewportViewModel.Document.CamerasCollectionChanged += OnCameraCollectionChanged;

            subViewportContexts = new List<IMainSubViewContext>();
            subViewportViewModels = new List<SubViewportViewModel>();
        }

        public void AssignViewport(MainViewportControl mainViewportView)
        {
            view = mainViewportView;
        }

        /// <summary>
        /// Can be called again after the layout changes; each call rebuilds the view-model list
        /// from the view's current draw controls.
        /// </summary>
        public void InitializeMultiViewports()
        {
            if (view == null)
            {
                return;
            }

            HandleOnMultiViewportsReady(view.SubViewportDrawControls);
        }

        /// <summary>
        /// The same currents object and flag go to every sub-viewport. With no initialised
        /// sub-viewports the list is empty and nothing happens.
        /// </summary>
        public void UpdateAllSubViewportCurrents(SimpleCurrents copiedSubViewportCurrents, bool applyCamera)
        {
            if (subViewportViewModels == null)
            {
                return;
            }

            foreach (SubViewportViewModel subViewport in subViewportViewModels)
            {
                subViewport.UpdateSubViewportCurrents(copiedSubViewportCurrents, applyCamera);
            }
        }

        #region Private

        /// <summary>
        /// For example, 4 draw controls and 2 stored contexts means two more contexts are created.
        /// If there are fewer controls than contexts, the extra contexts stay but get no view
        /// model.
        /// </summary>
        private void HandleOnMultiViewportsReady(IList<DrawControlContainer> drawControls)
        {
            while (subViewportContexts.Count < drawControls.Count)
            {
                // Create SubViewportContext
                IMainSubViewContext mainViewContext = viewContext.CreateChildContext<IMainSubViewContext>();

                // Add context to subViewportContexts
                subViewportContexts.Add(mainViewContext);
            }

            // Remove Event Listener
            foreach (SubViewportViewModel viewportViewModel in subViewportViewModels)
            {
                // Handlers are removed before the list is cleared, so a view model that gets wired
                // again below does not receive the handler twice, and dropped ones no longer
                // report selections here.
                viewportViewModel.SelectedSubViewportChanged -= OnSelectedSubViewportChanged;
            }

            // Clear view models
            subViewportViewModels.Clear();

            // Assign drawControl to SubViewportContext
            for (int i = 0; i < drawControls.Count; i++)
            {
                DrawControlContainer viewport = drawControls[i];
                IMainSubViewContext viewportContext = subViewportContexts[i];

                InitializeSubViewportDrawControl(i, viewport, viewportContext);
            }
        }

        /// <summary>
        /// Runs when a sub-viewport reports a new selection. The sender's MainViewportCurrents is
        /// this controller's animationCurrents, set during initialisation.
        /// </summary>
        private void OnSelectedSubViewportChanged(SubViewportViewModel sender, SelectedSubViewportChangedEventArgs e)
        {
            // Set all IsCurrent's to false except the selected
            foreach (SubViewportViewModel viewportViewModel in subViewportViewModels)
            {
                // Only the view model whose index equals SelectedIndex becomes current; if no
                // index matches, all of them are cleared.
                viewportViewModel.IsCurrent = (viewportViewModel.ViewportIndex == e.SelectedIndex);
            }

            // Renders are cancelled and the pass count recorded first, so OnFrameReady can tell
            // that the restarted render has produced a frame.
            viewportViewModel.CancelAllRenders(true);
            _passesAtChange = viewportViewModel.NeurayPasses;

            // Copy camera from newly selected subviewport to the main viewport
            ICameraDataModel subViewCamera = e.NewCurrents.CurrentCamera;

            sender.MainViewportCurrents.CurrentCamera = subViewCamera;
            sender.MainViewportCurrents.CurrentModelSet = e.NewCurrents.CurrentModelSet;
            sender.MainViewportCurrents.CurrentBackground = e.NewCurrents.CurrentBackground;
            sender.MainViewportCurrents.CurrentBackgroundPlate = e.NewCurrents.CurrentBackgroundPlate;

            // Non Interactive only
            DisplayMethodEnum lightTracingDisplayMethod = viewportViewModel.DisplayMethod;
            // Outside raster mode, BlockSwitching is set on every sub-viewport and stays set until
            // OnFrameReady applies the pending index.
            if (lightTracingDisplayMethod != DisplayMethodEnum.Raster)
            {
                foreach (SubViewportViewModel subViewportViewModel in subViewportViewModels)
                {
                    subViewportViewModel.BlockSwitching = true;
                }

                _passesSinceSwitch = 0;
                // The index is stored for OnFrameReady. Attaching the handler here means it runs
                // only for frames rendered after this selection.
                _viewportSelIndex = e.SelectedIndex;

                // Switch when finished
                viewportViewModel.FrameReady += OnFrameReady;
            }
            else
            {
                // Copy selected subviewport index to the main viewport
                viewportViewModel.SelectedViewportIndex = e.SelectedIndex;
            }
        }

        /// <summary>
        /// Applies the deferred selection once and then detaches itself.
        /// </summary>
        private void OnFrameReady(object sender, FrameReadyEventArgs e)
        {
            _passesSinceSwitch++;
            int passes = viewportViewModel.NeurayPasses;

            // Example: with _passesAtChange at 40, a frame reporting 1 pass switches on the first
            // frame. If the count stays at 40 or reads 0, the switch happens on the third frame,
            // when _passesSinceSwitch reaches 3.
            if ((passes >= 1 && passes < _passesAtChange) || _passesSinceSwitch > 2)
            {
                viewportViewModel.SelectedViewportIndex = _viewportSelIndex;
                viewportViewModel.FrameReady -= OnFrameReady;

                foreach (SubViewportViewModel subViewportViewModel in subViewportViewModels)
                {
                    subViewportViewModel.BlockSwitching = false;
                }
            }
        }

        /// <summary>
        /// Uses the same camera choice as InitializeSubViewportDrawControl, but reads project
        /// currents from the parent context. The result is mapped from the document camera to its
        /// animation counterpart.
        /// </summary>
        private ICameraDataModel GetSubViewportCamera(int viewportIndex, SubViewportViewModel subViewport)
        {
            IProjectCurrents projectCurrents = viewContext.GetService<IProjectCurrents>();

            IObservableEnumerable<ICameraDataModel> cameras = projectCurrents.CurrentWorld.Cameras;
            ICameraDataModel currentCamera = null;

            if (viewportIndex != 0)
            {
                // Find a camera that has the correct name
                string cameraViewPortName = GetMultiViewportCameraName(true, viewportIndex);

                // The name comparison ignores case, so an existing camera named for this view is
                // reused. Otherwise a new one is created and added to the world, and the next
                // lookup by that name finds it.
                currentCamera = cameras.FirstOrDefault(x => StringUtil.CompareInvariantIgnoreCase(x.Name, cameraViewPortName) == 0) ??
                                CreateNewSubViewportCamera(viewportIndex, cameraViewPortName, projectCurrents.CurrentWorld);
            }
            else
            {
                // Get first camera as main camera
                currentCamera = cameras.FirstOrDefault();

                // If the world has no cameras, the project's current camera is used instead.
                if (currentCamera == null)
                {
                    currentCamera = projectCurrents.CurrentCamera;
                }
            }

            // Return viewport camera from animation map
            return animationDataProvider.GetMappedDataModelDocumentToAnimation(currentCamera);
        }

        /// <summary>
        /// Added or moved cameras leave every assigned camera valid, so only removals, replacements
        /// and resets are checked.
        /// </summary>
        private void OnCameraCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action != NotifyCollectionChangedAction.Remove
                && e.Action != NotifyCollectionChangedAction.Replace
                && e.Action != NotifyCollectionChangedAction.Reset)
            {
                return;
            }

            ObservableCollection<CameraViewModel> cameras = viewportViewModel.Document.Cameras;

            foreach (SubViewportViewModel subViewport in subViewportViewModels)
            {
                bool isCameraAvailable = false;

                // Loop through and compare cameras
                foreach (CameraViewModel camera in cameras)
                {
                    // Cameras are matched by Guid. A sub-viewport whose camera is null never
                    // matches and is given the first camera when one exists.
                    if (subViewport.SubViewportCurrents.CurrentCamera != null && subViewport.SubViewportCurrents.CurrentCamera.Guid == camera.DataModel.Guid)
                    {
                        isCameraAvailable = true;

                        break;
                    }
                }

                if (!isCameraAvailable && cameras.Count > 0)
                {
                    // When the document has no cameras left, for example after a Reset that
                    // empties the collection, the sub-view keeps its camera.
                    subViewport.SubViewportCurrents.CurrentCamera = cameras.First().DataModel;
                }
            }
        }

        /// <summary>
        /// Services are taken from the child context, so each sub-viewport gets its own currents
        /// and view model. The local viewportViewModel hides the field, and "this." refers to the
        /// main viewport.
        /// </summary>
        private void InitializeSubViewportDrawControl(int viewportIndex, DrawControlContainer drawControlContainer, IMainSubViewContext drawControlContext)
        {
            // Get all need services for initialization
            IAnimationCurrents animationCurrents = drawControlContext.GetService<IAnimationCurrents>();
            IProjectCurrents projectCurrents = drawControlContext.GetService<IProjectCurrents>();
            SubViewportViewModel viewportViewModel = drawControlContext.Get<SubViewportViewModel>();
            IDrawController drawController = drawControlContext.Get<IDrawController>();

            // Setup context
            viewportViewModel.ViewportIndex = viewportIndex;
            // Selections made in this sub-viewport write into the main viewport's currents.
            viewportViewModel.MainViewportCurrents = this.animationCurrents;
            viewportViewModel.SelectedSubViewportChanged += OnSelectedSubViewportChanged;

            // Assign viewmodel to context controller and drawcontrol
            subViewportViewModels.Add(viewportViewModel);

            // Assign context to draw control
            drawControlContainer.DataContext = viewportViewModel;

            IObservableEnumerable<ICameraDataModel> cameras = projectCurrents.CurrentWorld.Cameras;
            ICameraDataModel currentCamera = null;

            // Index 0 takes the main camera; every other index takes the orthographic camera named
            // for it.
            if (viewportIndex != 0)
            {
                // Find a camera that has the correct name
                string cameraViewPortName = GetMultiViewportCameraName(true, viewportIndex);

                currentCamera = cameras.FirstOrDefault(x => StringUtil.CompareInvariantIgnoreCase(x.Name, cameraViewPortName) == 0) ??
                                CreateNewSubViewportCamera(viewportIndex, cameraViewPortName, projectCurrents.CurrentWorld);
            }
            else
            {
                // Get first camera as main camera
                currentCamera = cameras.FirstOrDefault();

                if (currentCamera == null)
                {
                    currentCamera = projectCurrents.CurrentCamera;
                }

                // Init viewport to isCurrent unless the main viewport is split
                if (this.viewportViewModel.ViewportViewType != ViewportViewType.DualHorizontal)
                {
                    viewportViewModel.IsCurrent = true;
                }
            }

            // Add all services to the context
            ICameraDataModel viewportCamera = animationDataProvider.GetMappedDataModelDocumentToAnimation(currentCamera);

            // Everything except the camera is copied from the main currents; the camera is chosen
            // per viewport.
            animationCurrents.CurrentModelSet = this.animationCurrents.CurrentModelSet;
            animationCurrents.CurrentCamera = viewportCamera;
            animationCurrents.CurrentBackground = this.animationCurrents.CurrentBackground;
            animationCurrents.CurrentBackgroundPlate = this.animationCurrents.CurrentBackgroundPlate;
            animationCurrents.CurrentLightSet = this.animationCurrents.CurrentLightSet;
            animationCurrents.CurrentConfiguration = this.animationCurrents.CurrentConfiguration;

            // The draw controller renders into this control. The brush shows the control's
            // D3DImage scaled uniformly, so its aspect ratio is kept.
            drawController.SetControlTarget(drawControlContainer.DrawControl);

            drawControlContainer.DrawControl.Direct3DImageBrush = new System.Windows.Media.ImageBrush()
            {
                TileMode = System.Windows.Media.TileMode.None,
                Stretch = System.Windows.Media.Stretch.Uniform,
                ImageSource = drawControlContainer.DrawControl.D3DImage
            };

            // Only Quad and QuadOrtho layouts get the sub-viewport context menu. Other layouts set
            // it to null, clearing a menu left over from an earlier layout.
            if (this.viewportViewModel.ViewportViewType == ViewportViewType.Quad
                || this.viewportViewModel.ViewportViewType == ViewportViewType.QuadOrtho)
            {
                drawControlContainer.DrawControl.ContextMenu = new SubViewportQuadOrthoContextMenu
                {
                    DataContext = viewportViewModel
                };

                return;
            }

            drawControlContainer.DrawControl.ContextMenu = null;
        }

        /// <summary>
        /// The camera is added to the world through the changer before it is positioned. The
        /// manipulation data starts from the new camera's own values, then gets the orthographic
        /// angles and a distance of 15.
        /// </summary>
        private ICameraDataModel CreateNewSubViewportCamera(int viewportIndex, string cameraViewPortName, IWorldDataModel currentWorld)
        {
            // Create new camera and add to world
            ICameraDataModel cameraDef = new CameraDataModel { Name = cameraViewPortName };

            changer.AddReference(currentWorld, "Cameras", cameraDef);

            // Setup the new camera
            CameraManipulationData cameraData = new CameraManipulationData();
            cameraData.FromCameraData(cameraDef);

            CameraTemporaryPositionData cameraOrthographicAngleData = CameraHelpers.GetCameraOrthographicAngleData(GetOrthoFromIndex(viewportIndex));

            cameraData.Incline = cameraOrthographicAngleData.Incline;
            cameraData.Twist = cameraOrthographicAngleData.Twist;
            cameraData.Azimuth = cameraOrthographicAngleData.Azimuth;
            cameraData.Distance = 15.0f;

            // Settings limits are applied before writing, so the stored position respects the
            // camera's constraints.
            cameraData.ConstrainToCameraSettings(cameraDef);
            cameraData.WriteToCamera(cameraDef, positionChanger, changer);

            return cameraDef;
        }

        /// <summary>
        /// When isOrtho is false, the name uses a 1-based number (index 2 gives 3). When true, it
        /// uses the orthographic angle, so index 1 is formatted with Right.
        /// </summary>
        private static string GetMultiViewportCameraName(bool isOrtho, int index)
        {
            if (!isOrtho)
            {
                return string.Format(ApplicationLayerResource.MSVC_Viewport_Camera, index + 1);
            }

            OrthographicViewAngle viewAngle = GetOrthoFromIndex(index);

            return string.Format(ApplicationLayerResource.MSVC_Camera_String, viewAngle);
        }

        /// <summary>
        /// Gets the orthographic view angle used by a sub viewport
        /// </summary>
        /// <param name="index">The viewport index in question</param>
        /// <returns>The orthographic view angle to use, defaulting to front</returns>
        private static OrthographicViewAngle GetOrthoFromIndex(int index)
        {
            // Indexes 2 and 4 both map to Top and so produce the same camera name and camera.
            // Index 0, index 3 and every other value map to Front.
            switch (index)
            {
                case 1:
                    return OrthographicViewAngle.Right;

                case 2:
                case 4:
                    return OrthographicViewAngle.Top;
            }

            return OrthographicViewAngle.Front;
        }

        #endregion
    }
}
