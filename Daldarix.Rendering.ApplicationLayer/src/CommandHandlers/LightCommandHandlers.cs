/*
 * Connects WPF routed light commands to handlers that create a light or reposition the selected
 * light, either to match the current camera or from a point picked in a viewport, and that load an
 * IES profile from a file the user picks or from an embedded default. The constructor registers
 * every command binding and builds a helper that does the document, selection and positioning
 * work. Pick commands install a left-click mouse actor and a cross cursor. The later click does
 * the work and removes both. The isNewLight field is set by each light-creating or positioning
 * handler and read when positioning happens, including at a later pick click.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Input;
using LANLETRA.ProRender.Visualize;
using Daldarix.Common.Base.General;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.DataModel;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.Manipulate;
using Daldarix.Common.DataModel.Selections;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.Common.Interfaces.System;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.Rendering.ApplicationLayer.ViewModels;
using Daldarix.Rendering.ApplicationLayer.ViewModels.Nodes;
using Daldarix.LorbeTra.Manipulate.Camera;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using Daldarix.LorbeTra.Manipulate.Lights;
using Daldarix.LorbeTra.Manipulate.Mouse;
using Daldarix.LorbeTra.ProjectDrawing.Interfaces;
using Daldarix.UI.Commands;

namespace Daldarix.Rendering.ApplicationLayer.CommandHandlers
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public class LightCommandHandlers : CommandHandlersBase
    {
        private readonly IMainDocumentController documentController;
        private readonly IObjectCreationManager objectCreationManager;
        private readonly IContext context;
        private readonly DocumentViewModel documentViewModel;
        private readonly ViewportViewModel viewportViewModel;
        private readonly IComposerProductSettings productSettings;
	    private readonly IMouseActorManager mouseActorManager;
	    private readonly ICameraManipulationManager cameraManipulationManager;
        /// <summary>
        /// Built in the constructor from the same context, document view model, drawing manager,
        /// camera manager and asset accessor this class holds, so both work on the same document
        /// and camera state.
        /// </summary>
        private readonly LightCommandHelper lightCommandHelper;
        private readonly IUndoRedoManager undoRedoManager;
        private readonly IProjectSelection projectSelection;
        private readonly IProjectDrawingManager projectDrawingManager;
        private readonly IAnimationCurrents animationCurrents;
	    private readonly IAnimationAssetAccessor animationAssetAccessor;
        private readonly IFileDialogManager fileDialogManager;
        private readonly IUiChanger uiChanger;
        private readonly IProjectAssetAcquisitionManager projectAssetAcquisitionManager;
        private readonly IProjectPackageDataStoreProvider projectPackageDataStoreProvider;
        /// <summary>
        /// True after a new-light command and false after a position command. A pick click reads it
        /// only when it arrives, so it reflects whichever of these commands ran last.
        /// </summary>
        private bool isNewLight;
        private static readonly ILog Log = LogManager.GetLogger();

        public LightCommandHandlers(IMainDocumentController documentController, IObjectCreationManager objectCreationManager, IContext context,
            DocumentViewModel documentViewModel, ViewportViewModel viewportViewModel, IComposerProductSettings productSettings, 
            IMouseActorManager mouseActorManager, ICameraManipulationManager cameraManipulationManager, IUndoRedoManager undoRedoManager, 
            IProjectSelection projectSelection, IProjectDrawingManager projectDrawingManager, IAnimationCurrents animationCurrents, 
            IFileDialogManager fileDialogManager, 
            IUiChanger uiChanger, IAnimationAssetAccessor animationAssetAccessor, IProjectAssetAcquisitionManager projectAssetAcquisitionManager,
           IProjectPackageDataStoreProvider projectPackageDataStoreProvider)
        {
            this.documentController = documentController;
            this.objectCreationManager = objectCreationManager;
            this.context = context;
            this.documentViewModel = documentViewModel;
            this.viewportViewModel = viewportViewModel;
            this.productSettings = productSettings;
            this.mouseActorManager = mouseActorManager;
            this.cameraManipulationManager = cameraManipulationManager;
            this.undoRedoManager = undoRedoManager;
            this.projectSelection = projectSelection;
            this.projectDrawingManager = projectDrawingManager;
            this.animationCurrents = animationCurrents;
	        this.animationAssetAccessor = animationAssetAccessor;
            this.fileDialogManager = fileDialogManager;
            this.uiChanger = uiChanger;
            this.projectAssetAcquisitionManager = projectAssetAcquisitionManager;
            this.projectPackageDataStoreProvider = projectPackageDataStoreProvider;
            // Created before the bindings are added, so no handler can run without the helper.
            lightCommandHelper = new LightCommandHelper(context, documentViewModel, projectDrawingManager, cameraManipulationManager, animationAssetAccessor);

            // All four creation commands and the three position commands share CanExecuteNewLight,
            // so they are enabled and disabled together.
            commandBindings.Add(new CommandBinding(LightCommands.NewLight, ExecuteNewLight, CanExecuteNewLight));
            commandBindings.Add(new CommandBinding(LightCommands.NewLightMatchCamera, ExecuteNewLightMatchCamera, CanExecuteNewLight));
            commandBindings.Add(new CommandBinding(LightCommands.NewLightFromPick, ExecuteNewLightFromPick, CanExecuteNewLight));
            commandBindings.Add(new CommandBinding(LightCommands.NewLightPositionFromPick, ExecuteNewLightPositionFromPick, CanExecuteNewLight));

            commandBindings.Add(new CommandBinding(LightCommands.PositionLightMatchCamera, ExecutePositionLightMatchCamera, CanExecuteNewLight));
            commandBindings.Add(new CommandBinding(LightCommands.PositionLightFromPick, ExecutePositionLightFromPick, CanExecuteNewLight));
            commandBindings.Add(new CommandBinding(LightCommands.PositionLightPositionFromPick, ExecutePositionLightPositionFromPick, CanExecuteNewLight));
            // Both IES commands share CanExecuteLoadIesProfile, which tests the same conditions as
            // CanExecuteNewLight.
            commandBindings.Add(new CommandBinding(LightCommands.LoadIesProfile, ExecuteLoadIesProfile, CanExecuteLoadIesProfile));
            commandBindings.Add(new CommandBinding(LightCommands.LoadDefaultIesProfile, ExecuteLoadDefaultIesProfile, CanExecuteLoadIesProfile));
        }
        #region New light

        /// <summary>
        /// In the designer the command is always enabled. At run time it needs three things: the
        /// product supports lights, the controller has a document view model, and editing is
        /// enabled on the injected view model. For example, with lights supported and a document
        /// open but editing off, CanExecute is false.
        /// </summary>
        private void CanExecuteNewLight(object sender, CanExecuteRoutedEventArgs e)
            {
                if (BaseViewModel.IsInDesignMode)
                {
                    e.CanExecute = true;
                    return;
                }
                e.CanExecute = productSettings.FeatureSettings.SupportsLights && documentController.DocumentViewModel != null && documentViewModel.EditingEnabled;
            }

        private void ExecuteNewLight(object sender, ExecutedRoutedEventArgs e)
        {
            objectCreationManager.CreateLight();
            isNewLight = true;
        }

        private void ExecuteNewLightMatchCamera(object sender, ExecutedRoutedEventArgs e)
        {
            // Set before positioning so that DoPositionLightMatchCamera also adjusts the size and
            // relative intensity of the new light.
            isNewLight = true;
            // Groups creation, adding, selecting and positioning into one composite undo command,
            // so a single undo can take back the whole new light.
            using (undoRedoManager.BeginCompositeCommand())
            {
                // The light is made internally only and then added to the document through the
                // undo manager, which keeps the addition inside the composite command.
                var light=objectCreationManager.CreateLightInternalOnly();
                lightCommandHelper.AddToDocument(light, undoRedoManager);
                lightCommandHelper.SelectLight(light, projectSelection);
                DoPositionLightMatchCamera(light);
            }
        }

        /// <summary>
        /// Does nothing for a null light. It fills the camera manager's light data from the light
        /// and then from the current camera. For a new light it also sets size and relative
        /// intensity from that data. Finally the camera manager applies the data to the light with
        /// DoModifyLight.
        /// </summary>
        private void DoPositionLightMatchCamera(ILightDataModel light)
        {
            if (light != null)
            {
				LightManipulationData clipboard = cameraManipulationManager.LightData;

				clipboard.FromLightData(light);

				IProjectCurrents currents = context.Get<IProjectCurrents>();
				// The camera's aimable data is applied after the light's own data, so where both
				// set the same values, the camera's values are the ones kept.
				clipboard.FromAimableData(currents.CurrentCamera);

				// Skipped when repositioning an existing light, so only newly created lights get
				// their size and intensity set here.
				if (isNewLight)
				{
					lightCommandHelper.SetLightSizeForCameraLocation(clipboard);
				}
				if (isNewLight)
				{
					lightCommandHelper.SetLightRelativeIntensityForPosition(clipboard);
				}

                // Nothing is written to the light until this call. The steps above only prepare
                // the data object.
                cameraManipulationManager.DoModifyLight(light);
            }

			
        }

        private void ExecuteNewLightFromPick(object sender, ExecutedRoutedEventArgs e)
        {
            isNewLight = true;
            // The click delegate routes to MouseClickTarget with repositionCurrentLight false, so
            // a new light is created when the click hits something. The second delegate always
            // returns true.
            mouseActorManager.SetMouseActor(MouseButton.Left, 1, new DelegatedMouseClickActor((viewport, location) => MouseClickTarget(viewport, location, false), (viewport, location) => true));
            // Cleared again in MouseClick, whether or not the pick hit anything.
            viewportViewModel.CursorOverride = Cursors.Cross;
        }

        private void ExecuteNewLightPositionFromPick(object sender, ExecutedRoutedEventArgs e)
        {
            isNewLight = true;
            mouseActorManager.SetMouseActor(MouseButton.Left, 1, new DelegatedMouseClickActor((viewport, location) => MouseClickPosition(viewport, location, false), (viewport, location) => true));
            viewportViewModel.CursorOverride = Cursors.Cross;
        }
        #endregion
        #region Modify light

        private void ExecutePositionLightMatchCamera(object sender, ExecutedRoutedEventArgs e)
        {
            // Marks this as a reposition, so the size and intensity of the existing light are left
            // alone.
            isNewLight = false;
            // Any exception while fetching or positioning the selected light is logged at info
            // level and not rethrown.
            try
            {
                var light = lightCommandHelper.GetCurrentSelectedLight();
                DoPositionLightMatchCamera(light);
            }
            catch (Exception ex)
            {
                Log.Info("Exception caught: ",ex);
            }
        }

        private void ExecutePositionLightFromPick(object sender, ExecutedRoutedEventArgs e)
        {
            isNewLight = false;
            // Same pick setup as the new-light variant, except that the selected light is moved
            // instead of a light being created.
            mouseActorManager.SetMouseActor(MouseButton.Left, 1, new DelegatedMouseClickActor((viewport, location) => MouseClickTarget(viewport, location, true), (viewport, location) => true));
            viewportViewModel.CursorOverride = Cursors.Cross;
        }

        private void ExecutePositionLightPositionFromPick(object sender, ExecutedRoutedEventArgs e)
        {
            isNewLight = false;
            mouseActorManager.SetMouseActor(MouseButton.Left, 1, new DelegatedMouseClickActor((viewport, location) => MouseClickPosition(viewport, location, true), (viewport, location) => true));
            viewportViewModel.CursorOverride = Cursors.Cross;
        }
        #endregion
        #region Ies Profile stuff
        
          private void ExecuteLoadDefaultIesProfile(object sender, ExecutedRoutedEventArgs e)
          {
              // Reads the IES data embedded in this assembly as a manifest resource. It is written
              // to a file in the temp folder, named by LightViewModel.DefaultIESProfileName, so it
              // can be loaded through the same path-based call as a file the user chose.
              Stream actualIESFileName = Assembly.GetExecutingAssembly().GetManifestResourceStream("Daldarix.Rendering.ApplicationLayer.Star.ies");
              var tempFileName = Path.Combine(Path.GetTempPath(), LightViewModel.DefaultIESProfileName);
              StreamOperations.WriteStreamToFile(actualIESFileName, tempFileName);
              lightCommandHelper.LoadTheProfile(tempFileName, projectPackageDataStoreProvider, projectAssetAcquisitionManager, uiChanger);
              
          }
          private void ExecuteLoadIesProfile(object sender, ExecutedRoutedEventArgs e)
          {
              // A null result means the dialog was not confirmed, and then nothing is loaded.
              var foundFile=AskUserForIesFile();
              if (foundFile == null) return;
              lightCommandHelper.LoadTheProfile(foundFile, projectPackageDataStoreProvider, projectAssetAcquisitionManager, uiChanger);
          }

        private void CanExecuteLoadIesProfile(object sender, CanExecuteRoutedEventArgs e)
        {
            if (BaseViewModel.IsInDesignMode)
            {
                e.CanExecute = true;
                return;
            }
            e.CanExecute = productSettings.FeatureSettings.SupportsLights && documentController.DocumentViewModel != null && documentViewModel.EditingEnabled;
        }

        #endregion
        #region Mouse pick functions

        /// <summary>
        /// Target mode: the picked point is used to position the light's target.
        /// </summary>
        private bool MouseClickTarget(IViewport viewport, System.Windows.Point location, bool repositionCurrentLight)
        {
            return MouseClick(viewport, location, repositionCurrentLight, true);
        }
          /// <summary>
          /// Position mode: the picked point and its surface normal are used to place the light
          /// itself.
          /// </summary>
          private bool MouseClickPosition(IViewport viewport, System.Windows.Point location, bool repositionCurrentLight)
          {
              return MouseClick(viewport, location, repositionCurrentLight, false); 
          }

        /// <summary>
        /// Picks at the click location. On a hit it either creates, adds and selects a new light
        /// inside one composite undo command, or it uses the selected light. Target mode then calls
        /// DoPositionLightTargetFromPick, and position mode calls DoPositionLightPositionFromPick
        /// with the hit normal. For example, after NewLightPositionFromPick the values are
        /// isNewLight true, reposition false and target false, so a new light is placed at the hit
        /// with the normal.
        /// </summary>
        bool MouseClick(IViewport viewport, System.Windows.Point location, bool repositionCurrentLight, bool pickingLightTarget)
        {
            // Find the target
            var pickData = lightCommandHelper.DoPickForLight(viewport, location);
            // A missing pick result or a miss skips all changes, but it still ends pick mode
            // below.
            if ((pickData != null) && pickData.HitSomething)
            {
                if (!repositionCurrentLight)
                {
                    using (undoRedoManager.BeginCompositeCommand())
                    {
                        var light = objectCreationManager.CreateLightInternalOnly();
                        lightCommandHelper.AddToDocument(light, undoRedoManager);
                        lightCommandHelper.SelectLight(light, projectSelection);
                        if (pickingLightTarget)
                        {
                            lightCommandHelper.DoPositionLightTargetFromPick(light, pickData, isNewLight);
                        }
                        else
                        {
                            lightCommandHelper.DoPositionLightPositionFromPick(light, pickData, pickData.Normal, isNewLight);
                        }
                    }
                }
                else
                {
                    // As in ExecutePositionLightMatchCamera, a failure with the selected light is
                    // logged and swallowed, so the pick mode still ends.
                    try
                    {
                        var light = lightCommandHelper.GetCurrentSelectedLight();
                        if (pickingLightTarget)
                        {
                            lightCommandHelper.DoPositionLightTargetFromPick(light, pickData, isNewLight);
                        }
                        else
                        {
                            lightCommandHelper.DoPositionLightPositionFromPick(light, pickData, pickData.Normal, isNewLight);
                        }

                    }
                    catch (Exception ex)
                    {
                        Log.Info("Exception caught: ",ex);
                    }
                }
            }

            // Removing the actor with the same button and count used to install it makes each pick
            // a single-use action.
            mouseActorManager.RemoveMouseActor(MouseButton.Left, 1);
            viewportViewModel.CursorOverride = null;
            // Always reports the click as handled, whether or not a light changed.
            return true;
        }

        #endregion

          #region  Private Functions
          
        /// <summary>
        /// Shows the IES profile dialog owned by the manager's Win32 window. On OK it returns the
        /// chosen path, and on any other result it returns null.
        /// </summary>
        private string AskUserForIesFile()
        {
            var fileDialog = fileDialogManager.OpenIESProfileDialog;

            var showDialogResult = fileDialog.ShowDialog(fileDialogManager.Win32Window);
            if (showDialogResult == System.Windows.Forms.DialogResult.OK)
            {

                // Stores the chosen file's folder on the dialog, so the next time it opens it
                // starts in that folder.
                fileDialog.InitialDirectory = System.IO.Path.GetDirectoryName(fileDialog.FileName);
                return fileDialog.FileName;
            }
            return null;
        }
        
        /// <summary>
        /// Returns null when the source is not a ContentControl or when its Content is not a T.
        /// </summary>
        private T GetContentOfContentControl<T>(object source) where T : class
        {
            return (source as ContentControl)?.Content as T;
        }
          #endregion

    }
}
