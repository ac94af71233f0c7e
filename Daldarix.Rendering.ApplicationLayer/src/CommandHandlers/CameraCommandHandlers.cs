/*
 * Routes the camera commands of the rendering UI to handlers that act on the open document, its
 * selection and its current camera. The constructor stores the injected services and adds one
 * CommandBinding per command to the commandBindings list inherited from CommandHandlersBase;
 * AttachCommandBindings copies that list onto a FrameworkElement so WPF routes Execute and
 * CanExecute calls here. Each CanExecute method decides from document state whether its command is
 * enabled, and the matching Execute method then relies on that state, such as a non-null current
 * camera. Camera creation and splitting go through changer inside a composite command, while
 * orbit, pan, zoom, twist and lock edits set view-model properties directly.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.Manipulate;
using Daldarix.LocalizationResources;
using Daldarix.Rendering.ApplicationLayer.ViewModels;
using Daldarix.Rendering.ApplicationLayer.ViewModels.Multi;
using Daldarix.Rendering.ApplicationLayer.ViewModels.Nodes;
using Daldarix.Common.Interfaces.System;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.LorbeTra.Manipulate.Camera;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using Daldarix.UI.Commands;

namespace Daldarix.Rendering.ApplicationLayer.CommandHandlers
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public class CameraCommandHandlers : CommandHandlersBase
    {
        private readonly IMainDocumentController documentController;
        private readonly ViewportViewModel viewportViewModel;

        private readonly IObjectCreationManager objectCreationManager;
        private readonly IProjectCurrents projectCurrents;
        private readonly IMouseActorManager mouseActorManager;
        private readonly DocumentViewModel documentViewModel;
        private readonly IFileDialogManager fileDialogManager;
        private readonly CameraActors cameraActors;
        private readonly IContext context;
        private readonly ICameraFileOperator cameraFileOperator;
        private readonly IChanger changer;

        /// <summary>
        /// Step sizes for the keyboard-style camera commands: added to or subtracted from azimuth,
        /// incline and twist, passed as pan offsets, or, for dolly zoom, used as a multiplier. A
        /// press moves by exactly this amount, so changing a value changes every binding that uses
        /// it.
        /// </summary>
        private readonly float AzimuthSensitivity = 5.0f;
        private readonly float InclineSensitivity = 5.0f;
        private readonly float PanSensitivity = 10.0f;
        private readonly float DollyZoomSensitivity = 0.9f;
        private readonly float TwistSensitivity = 3.0f;

        // Contructors
        // -------------------------------------------------------
        public CameraCommandHandlers(IMainDocumentController documentController, 
            IObjectCreationManager objectCreationManager, 
            IProjectCurrents projectCurrents,
            IFileDialogManager fileDialogManager, 
            ICameraFileOperator cameraFileOperator,
            IContext context,
            DocumentViewModel documentViewModel, 
            IMouseActorManager mouseActorManager,
            ViewportViewModel viewportViewModel, 
            CameraActors cameraActors,
            IChanger changer)
        {
            this.projectCurrents = projectCurrents;
            this.changer = changer;
            this.cameraFileOperator = cameraFileOperator;
            this.cameraActors = cameraActors;
            this.viewportViewModel = viewportViewModel;
            this.documentViewModel = documentViewModel;
            this.documentController = documentController;
            this.objectCreationManager = objectCreationManager;
            this.mouseActorManager = mouseActorManager;
            this.fileDialogManager = fileDialogManager;
            this.context = context;


            // Bind commands, e.g. New Camera, with the relaying function to execute, and predicate on whether it may start or not.
            commandBindings.Add(new CommandBinding(CameraCommands.NewCamera, ExecuteNewCamera, CanExecuteNewCamera));
            // Each binding pairs a routed command with its Execute handler and usually a
            // CanExecute predicate; the list is shared by every element these handlers are
            // attached to.
            commandBindings.Add(new CommandBinding(CameraCommands.Reset, ExecuteReset, CanExecuteReset));
            commandBindings.Add(new CommandBinding(CameraCommands.ToggleLocked, ExecuteToggleLocked, CanExecuteToggleLocked));
            commandBindings.Add(new CommandBinding(CameraCommands.SaveCurrent, ExecuteSaveCurrentCamera, CanExecuteSaveCurrentCamera));
            commandBindings.Add(new CommandBinding(CameraCommands.SaveSelected, ExecuteSaveSelectedCamera, CanExecuteSaveSelectedCamera));
            // Load and PickDepthOfFieldFocalPoint have no CanExecute handler, so WPF treats them
            // as executable whenever the binding is reached, without the document or editing
            // checks of the other commands.
            commandBindings.Add(new CommandBinding(CameraCommands.Load, ExecuteLoadCameraFile));
            commandBindings.Add(new CommandBinding(CameraCommands.PickDepthOfFieldFocalPoint, ExecutePickDepthOfFieldFocalPoint));
            commandBindings.Add(new CommandBinding(CameraCommands.Next, ExecuteNext, CanExecuteNext));
            commandBindings.Add(new CommandBinding(CameraCommands.Previous, ExecutePrevious, CanExecutePrevious));
            commandBindings.Add(new CommandBinding(CameraCommands.SplitOrthoCamera, ExecuteSplitOrthoCamera, CanExecuteSplitOrthoCamera));
            // These four movement commands share CanExecuteCameraCommand, which checks only that a
            // current camera exists and is unlocked; it does not check EditingEnabled.
            commandBindings.Add(new CommandBinding(CameraCommands.RotateCurrentCamera, ExecuteRotateCurrentCamera, CanExecuteCameraCommand));
            commandBindings.Add(new CommandBinding(CameraCommands.PanCurrentCamera, ExecutePanCurrentCamera, CanExecuteCameraCommand));
            commandBindings.Add(new CommandBinding(CameraCommands.DollyZoomCurrentCamera, ExecuteDollyZoomCurrentCamera, CanExecuteCameraCommand));
            commandBindings.Add(new CommandBinding(CameraCommands.TwistCurrentCamera, ExecuteTwistCurrentCamera, CanExecuteCameraCommand));
            commandBindings.Add(new CommandBinding(CameraCommands.ZoomToFit, ExecuteZoomToFit, CanExecuteZoomToFit));
            commandBindings.Add(new CommandBinding(CameraCommands.LockUnlock, ExecuteLockUnlock, CanExecuteLockUnlock));
            commandBindings.Add(new CommandBinding(CameraCommands.MatchCamera, ExecuteMatchCamera, CanExecuteMatchCamera));
        }


        private void CanExecuteNewCamera(object sender, CanExecuteRoutedEventArgs e)
        {
            // In the designer there is no live document, so the command is shown as enabled.
            if (BaseViewModel.IsInDesignMode)
            {
                e.CanExecute = true;
                return;
            }

            // Requires an open document and editing enabled; the document is checked on the
            // controller, while the editing flag comes from the injected document view model.
            e.CanExecute = (documentController.DocumentViewModel != null) && documentViewModel.EditingEnabled;
        }


        private void ExecuteNewCamera(object sender, ExecutedRoutedEventArgs e)
        {
            // A null parameter falls back to the localized default name so the emptiness check
            // below has something to test.
            var name = e.Parameter ?? LocalizationResources.MainResources.MainResource.M_New_Camera;

            // A parameter that is empty or only whitespace cancels the command before any camera
            // is created.
            if (string.IsNullOrEmpty(name.ToString().Trim()))
                return;

            // Creating the camera, naming it and making it current are grouped in one composite
            // command so they form a single change.
            using (changer.BeginCompositeCommand())
            {
                ICameraDataModel newCamera = objectCreationManager.CreateCamera();
                // Without a parameter the camera keeps the name CreateCamera gave it; otherwise
                // the parameter becomes the name, set through changer so the edit is recorded with
                // the rest of the composite command.
                changer.ChangeProperty(newCamera, "Name", e.Parameter == null ? newCamera.Name : name);
                projectCurrents.CurrentCamera = newCamera;
            }
        }


        private void ExecuteLoadCameraFile(object sender, ExecutedRoutedEventArgs e)
        {
            string[] filenames;

            // If a parameter (which must be a filename) is included, use that as the filename.
            // Otherwise request filenames from user.
            if (e.Parameter != null && e.Parameter is string)
            {
                filenames = new[] {e.Parameter as string};
            }
            else
            {
                filenames = AskUserForCameraFile();
            }

            // A cancelled dialog, or a confirmation that leaves no names, ends the command with
            // nothing applied.
            if (filenames == null || filenames.Length == 0)
                return;

            // When applying the package fails, the current camera is left unchanged.
            if (!cameraFileOperator.ApplyCameraPackage(filenames, projectCurrents.CurrentWorld, projectCurrents.CurrentAnimationSet))
                return;

            // The last camera in the current world's list becomes the current camera after a
            // successful load.
            context.Get<IProjectCurrents>().CurrentCamera = projectCurrents.CurrentWorld.Cameras.Last();
        }


        /// <summary>
        /// Opens a file dialog to allow the user to select a camera file string or list of filenames, and returns them.
        /// </summary>
        private string[] AskUserForCameraFile()
        {
            // Only an OK result reads the selected names; any other result returns null, which the
            // caller treats as cancel.
            if (fileDialogManager.OpenCameraFileDialog.ShowDialog(fileDialogManager.Win32Window) ==
                System.Windows.Forms.DialogResult.OK)
            {
                // The dialog's names pass through the confirmation call, and its result is
                // returned as is for the caller to check for null or empty.
                return
                    fileDialogManager.ConfirmCameraFilenamesAndWarnUser(
                        fileDialogManager.OpenCameraFileDialog.FileNames);
            }

            return null;
        }


        private void CanExecuteToggleLocked(object sender, CanExecuteRoutedEventArgs e)
        {
            // Same rule as creating a camera: an open document with editing enabled.
            e.CanExecute = (documentController.DocumentViewModel != null) && documentViewModel.EditingEnabled;
        }


        private void ExecuteToggleLocked(object sender, ExecutedRoutedEventArgs e)
        {
            // A single selected camera flips its own lock state.
            if (documentViewModel.SelectionViewModel is CameraViewModel)
            {
                CameraViewModel cam = (CameraViewModel)documentViewModel.SelectionViewModel;
                cam.IsLocked = !cam.IsLocked;
            }

            if (documentViewModel.SelectionViewModel is MultiCameraViewModel)
            {
                // With several cameras selected each one flips independently, so a mix of locked
                // and unlocked cameras stays mixed, just inverted.
                foreach (CameraViewModel cam in (documentViewModel.SelectionViewModel as MultiCameraViewModel).ViewModels)
                {
                    cam.IsLocked = !cam.IsLocked;
                }
            }
        }


        private void ExecuteRotateCurrentCamera(object sender, ExecutedRoutedEventArgs e)
        {
            // Retrieve direction parameter
            string param = "";

            // The current camera is used without a null check; the command runs only when
            // CanExecuteCameraCommand found a current, unlocked camera.
            DocumentViewModel document = documentController.DocumentViewModel;

            // A missing or non-string parameter leaves param empty, which matches no direction, so
            // the command does nothing.
            if (e.Parameter is string)
                param = e.Parameter as string;

            // Right adds AzimuthSensitivity and Left subtracts it: an azimuth of 30 becomes 35 or
            // 25.
            if (param.Equals("Right"))
            {
                document.CurrentCamera.Azimuth += AzimuthSensitivity;
            }
            else if (param.Equals("Left"))
            {
                document.CurrentCamera.Azimuth -= AzimuthSensitivity;
            }

            // The vertical pair is checked separately from the horizontal pair; Up lowers Incline
            // and Down raises it, e.g. 10 becomes 5 or 15.
            if (param.Equals("Up"))
            {
                document.CurrentCamera.Incline -= InclineSensitivity;
            }
            else if (param.Equals("Down"))
            {
                document.CurrentCamera.Incline += InclineSensitivity;
            }
        }


        private void ExecutePanCurrentCamera(object sender, ExecutedRoutedEventArgs e)
        {
            // Retrieve direction parameter
            string dir = "";

            DocumentViewModel document = documentController.DocumentViewModel;

            if (e.Parameter is string)
                dir = e.Parameter as string;

            // Horizontal pans pass the step as the first PanCamera argument with zero vertical
            // movement; Right is +10, Left -10.
            if (dir.Equals("Right"))
            {
                document.CurrentCamera.PanCamera(PanSensitivity, 0.0f);
            }
            else if (dir.Equals("Left"))
            {
                document.CurrentCamera.PanCamera(-PanSensitivity, 0.0f);
            }

            // Vertical pans use the second argument, Up negative and Down positive, matching the
            // sign pattern of Incline above.
            if (dir.Equals("Up"))
            {
                document.CurrentCamera.PanCamera(0.0f, -PanSensitivity);
            }
            else if (dir.Equals("Down"))
            {
                document.CurrentCamera.PanCamera(0.0f, PanSensitivity);
            }
        }


        private void ExecuteDollyZoomCurrentCamera(object sender, ExecutedRoutedEventArgs e)
        {
            // Retrieve direction parameter
            string param = "";

            DocumentViewModel document = documentController.DocumentViewModel;

            if (e.Parameter is string)
                param = e.Parameter as string;

            // Forward multiplies the focal distance by 0.9 and Backward divides by it, so the two
            // are exact inverses: 10 becomes 9, and 9 returns to 10. A distance of zero stays zero
            // either way.
            if (param.Equals("Forward"))
            {
                document.CurrentCamera.DistanceToFocalPlane *= DollyZoomSensitivity;
            }
            else if (param.Equals("Backward"))
            {
                document.CurrentCamera.DistanceToFocalPlane /= DollyZoomSensitivity;
            }
        }


        private void ExecuteTwistCurrentCamera(object sender, ExecutedRoutedEventArgs e)
        {
            // Retrieve direction parameter
            string param = "";

            DocumentViewModel document = documentController.DocumentViewModel;

            if (e.Parameter is string)
                param = e.Parameter as string;

            // Left subtracts and Right adds TwistSensitivity, so a twist of 0 becomes -3 or 3.
            if (param.Equals("Left"))
            {
                document.CurrentCamera.Twist -= TwistSensitivity;
            }
            else if (param.Equals("Right"))
            {
                document.CurrentCamera.Twist += TwistSensitivity;
            }
        }


        private void CanExecuteZoomToFit(object sender, CanExecuteRoutedEventArgs e)
        {
            // The null-conditional makes a missing document count the same as a missing camera:
            // disabled.
            e.CanExecute = documentController.DocumentViewModel?.CurrentCamera != null;
        }


        private void ExecuteZoomToFit(object sender, ExecutedRoutedEventArgs e)
        {
            // Delegates to the camera view model's own ZoomToFit command, which
            // CanExecuteZoomToFit has shown to exist.
            documentController.DocumentViewModel.CurrentCamera.ZoomToFit.Execute(null);
        }


        private void CanExecuteLockUnlock(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = documentController.DocumentViewModel?.CurrentCamera != null;
        }


        private void ExecuteLockUnlock(object sender, ExecutedRoutedEventArgs e)
        {
            // Delegates to the camera view model's lock command rather than setting IsLocked here.
            documentController.DocumentViewModel.CurrentCamera.LockCommand.Execute(null);
        }


        private void CanExecuteReset(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (documentController.DocumentViewModel != null) &&
                            documentViewModel.EditingEnabled;
        }


        private void ExecuteReset(object sender, ExecutedRoutedEventArgs e)
        {
            // Only a single selected camera is reset; a multi-camera selection or any other
            // selection is ignored.
            if (documentViewModel.SelectionViewModel is CameraViewModel)
                ((CameraViewModel)documentViewModel.SelectionViewModel).Reset();
        }


        private void CanExecuteSaveCurrentCamera(object sender, CanExecuteRoutedEventArgs e)
        {
            // Needs an open document, a current camera and editing enabled before saving.
            e.CanExecute = documentController.DocumentViewModel != null && documentController.DocumentViewModel.CurrentCamera != null && documentViewModel.EditingEnabled;
        }


        private void ExecuteSaveCurrentCamera(object sender, ExecutedRoutedEventArgs e)
        {
            // Saves the current camera, not the selection, through its own save method with no
            // parameter.
            documentController.DocumentViewModel.CurrentCamera.ExecuteSaveToFile(null);
        }


        private void ExecuteSaveSelectedCamera(object sender, ExecutedRoutedEventArgs e)
        {
            // A single selected camera takes precedence and passes itself as the command
            // parameter.
            var singleViewModel = documentViewModel.SelectionViewModel as CameraViewModel;
            if (singleViewModel != null)
            {
                singleViewModel.SaveToFileCommand.Execute(singleViewModel);
                return;
            }

            var multiViewModel = documentViewModel.SelectionViewModel as MultiCameraViewModel;
            // Otherwise a multi-camera selection saves all its cameras; any other selection does
            // nothing.
            multiViewModel?.SaveToFileCommand.Execute(multiViewModel);
        }


        private void CanExecuteSaveSelectedCamera(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled when at least one selected item is a camera view model.
            e.CanExecute = (documentViewModel.SelectedItems != null) && documentViewModel.SelectedItems.OfType<CameraViewModel>().Any();
        }


        private void ExecutePickDepthOfFieldFocalPoint(object sender, ExecutedRoutedEventArgs e)
        {
            // Picking the focal point is done by the actor on the next viewport click, not here;
            // this method only arms it.
            DepthOfFieldCenterCameraActor actor = cameraActors.DepthOfFieldCenterCameraActor;

            // Bind the actor to a single left click and show a cross cursor
            mouseActorManager.SetMouseActor(MouseButton.Left, 1, actor);
            // The cross cursor shows the user that the next left click picks a point.
            viewportViewModel.CursorOverride = Cursors.Cross;

            // Remove the actor and the cursor override once the point has been picked
            actor.ActorInvoked += delegate
            {
                // When the actor reports it was invoked, the single-click binding and the cursor
                // override are removed so normal mouse handling returns.
                mouseActorManager.RemoveMouseActor(MouseButton.Left, 1);
                viewportViewModel.CursorOverride = null;
            };
        }


        private void CanExecuteNext(object sender, CanExecuteRoutedEventArgs e)
        {
            // Cycling needs at least two cameras; with one, Next would select the same camera
            // again.
            e.CanExecute = (documentController.DocumentViewModel != null) && documentController.DocumentViewModel.Cameras.Count > 1 && documentViewModel.EditingEnabled;
        }


        private void ExecuteNext(object sender, ExecutedRoutedEventArgs e)
        {
            var doc = documentController.DocumentViewModel;

            // If the current camera is not in the list IndexOf returns -1, and the increment makes
            // it 0, so the first camera is chosen.
            int index = doc.Cameras.IndexOf(doc.CurrentCamera);

            // Wraps past the end: with 3 cameras and current index 2, the index becomes 3 and is
            // reset to 0.
            if (++index >= doc.Cameras.Count)
                index = 0;

            doc.CurrentCamera = doc.Cameras[index];
        }


        private void CanExecutePrevious(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (documentController.DocumentViewModel != null) && documentController.DocumentViewModel.Cameras.Count > 1 && documentViewModel.EditingEnabled;
        }


        private void ExecutePrevious(object sender, ExecutedRoutedEventArgs e)
        {
            var doc = documentController.DocumentViewModel;

            // Moving back from index 0, or from -1 when the current camera is not found, goes
            // below zero and wraps to the last camera; with 3 cameras that is index 2.
            int index = doc.Cameras.IndexOf(doc.CurrentCamera);

            if (--index < 0)
                index = doc.Cameras.Count - 1;

            doc.CurrentCamera = doc.Cameras[index];
        }


        /// <summary>
        /// Replaces one orthographic view by four clones that each cover a quarter of it, all
        /// inside one composite command. Each clone's position and target move by half the ortho
        /// height along b (up for +) and by half the view width along a (right for +), where half
        /// width is OrthoHeight * 0.5 * AspectRatio.x / AspectRatio.y. Example: OrthoHeight 10 and
        /// aspect 16:9 give offsets of 5 along b and about 8.89 along a, and each clone gets
        /// OrthoHeight 5.
        /// </summary>
        private void ExecuteSplitOrthoCamera(object sender, ExecutedRoutedEventArgs e)
        {
            using (changer.BeginCompositeCommand())
            {
                ICameraDataModel cam = documentViewModel.CurrentCameraDataModel;
                CameraDataModel topLeftCamera;

                // Create top-left cam
                {
                    // Clone(true) is cast to the concrete CameraDataModel so its Name, Position
                    // and Target can be set directly.
                    CameraDataModel newCamera = (CameraDataModel)cam.Clone(true);
                    newCamera.Name = cam.Name + "_1";
                    Matrix34 newCamWS = cam.Position;
                    newCamWS.d += (newCamWS.b * cam.OrthoHeight * 0.5f) - (newCamWS.a * cam.OrthoHeight * 0.5f * cam.AspectRatio.x / cam.AspectRatio.y);
                    newCamera.Position = newCamWS;

                    // Set the target
                    Matrix34 target = cam.Target;
                    // The target moves by the same offset as the position, so the clone looks in
                    // the same direction; only d is changed, so a and b here are still the
                    // original camera's axes.
                    target.d += (newCamWS.b * cam.OrthoHeight * 0.5f) - (newCamWS.a * cam.OrthoHeight * 0.5f * cam.AspectRatio.x / cam.AspectRatio.y);
                    newCamera.Target = target;

                    // Halving OrthoHeight makes each clone show a quarter of the original view;
                    // the perspective field of view is halved too, in step with it.
                    newCamera.OrthoHeight *= 0.5f;
                    newCamera.PerspectiveVFieldOfView *= 0.5f;

                    // Adding through changer puts each clone into the current world's Cameras as
                    // part of the composite command.
                    changer.AddReference(projectCurrents.CurrentWorld, "Cameras", newCamera);
                    topLeftCamera = newCamera;
                }

                // Create top-right cam
                {
                    CameraDataModel newCamera = (CameraDataModel)cam.Clone(true);
                    newCamera.Name = cam.Name + "_2";
                    Matrix34 newCamWS = cam.Position;
                    // Top-right: up along b as before, but plus along a instead of minus.
                    newCamWS.d += (newCamWS.b * cam.OrthoHeight * 0.5f) + (newCamWS.a * cam.OrthoHeight * 0.5f * cam.AspectRatio.x / cam.AspectRatio.y);
                    newCamera.Position = newCamWS;

                    // Set the target
                    Matrix34 target = cam.Target;
                    target.d += (newCamWS.b * cam.OrthoHeight * 0.5f) + (newCamWS.a * cam.OrthoHeight * 0.5f * cam.AspectRatio.x / cam.AspectRatio.y);
                    newCamera.Target = target;

                    newCamera.OrthoHeight *= 0.5f;
                    newCamera.PerspectiveVFieldOfView *= 0.5f;

                    changer.AddReference(projectCurrents.CurrentWorld, "Cameras", newCamera);
                }

                // Create bottom-left cam
                {
                    CameraDataModel newCamera = (CameraDataModel)cam.Clone(true);
                    newCamera.Name = cam.Name + "_3";
                    Matrix34 newCamWS = cam.Position;
                    // Bottom-left: both offsets negative, down along b and left along a.
                    newCamWS.d += -(newCamWS.b * cam.OrthoHeight * 0.5f) - (newCamWS.a * cam.OrthoHeight * 0.5f * cam.AspectRatio.x / cam.AspectRatio.y);
                    newCamera.Position = newCamWS;

                    // Set the target
                    Matrix34 target = cam.Target;
                    target.d += -(newCamWS.b * cam.OrthoHeight * 0.5f) - (newCamWS.a * cam.OrthoHeight * 0.5f * cam.AspectRatio.x / cam.AspectRatio.y);
                    newCamera.Target = target;

                    newCamera.OrthoHeight *= 0.5f;
                    newCamera.PerspectiveVFieldOfView *= 0.5f;

                    changer.AddReference(projectCurrents.CurrentWorld, "Cameras", newCamera);
                }

                // Create bottom-right cam
                {
                    CameraDataModel newCamera = (CameraDataModel)cam.Clone(true);
                    newCamera.Name = cam.Name + "_4";
                    Matrix34 newCamWS = cam.Position;
                    // Bottom-right: down along b, right along a.
                    newCamWS.d += -(newCamWS.b * cam.OrthoHeight * 0.5f) + (newCamWS.a * cam.OrthoHeight * 0.5f * cam.AspectRatio.x / cam.AspectRatio.y);
                    newCamera.Position = newCamWS;

                    // Set the target
                    Matrix34 target = cam.Target;
                    target.d += -(newCamWS.b * cam.OrthoHeight * 0.5f) + (newCamWS.a * cam.OrthoHeight * 0.5f * cam.AspectRatio.x / cam.AspectRatio.y);
                    newCamera.Target = target;

                    newCamera.OrthoHeight *= 0.5f;
                    newCamera.PerspectiveVFieldOfView *= 0.5f;

                    changer.AddReference(projectCurrents.CurrentWorld, "Cameras", newCamera);
                }

                // Only the top-left clone becomes current; the original camera and the other three
                // clones remain in the world.
                projectCurrents.CurrentCamera = topLeftCamera;
            }
        }


        private void CanExecuteSplitOrthoCamera(object sender, CanExecuteRoutedEventArgs e)
        {
            // Splitting is offered only for an orthographic current camera, since the offsets are
            // based on OrthoHeight, and only with editing enabled.
            e.CanExecute = documentViewModel.CurrentCameraDataModel != null && documentViewModel.CurrentCameraDataModel.CameraType == CameraTypes.Ortho 
                && documentViewModel.EditingEnabled;
        }


        private void CanExecuteCameraCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            // A missing camera falls back to true through the null-coalescing operator, so after
            // the negation both no camera and a locked camera give false.
            e.CanExecute = !(documentViewModel.CurrentCameraDataModel?.IsLocked ?? true);
        }


        private void CanExecuteMatchCamera(object sender, CanExecuteRoutedEventArgs e)
        {
            // Matching needs a mono perspective current camera and an active backplate; any of
            // these failing disables the command.
            e.CanExecute = documentViewModel.CurrentCameraDataModel != null
                && documentViewModel.CurrentCameraDataModel.CameraType == CameraTypes.Perspective
                && documentViewModel.CurrentCameraDataModel.StereoMode == CameraStereoTypes.Mono
                && documentViewModel.CurrentBackplateDataModel != null
                && documentViewModel.CurrentBackplateDataModel.Active;
        }


        private void ExecuteMatchCamera(object sender, ExecutedRoutedEventArgs e)
        {
            // Without a viewport there is no match-camera panel to show, so the command does
            // nothing.
            if (viewportViewModel == null)
                return;

            // Each call flips the panel's visibility, so the same command both opens and closes
            // it.
            viewportViewModel.MatchCameraViewModel.Visible = !viewportViewModel.MatchCameraViewModel.Visible;
        }
    }
}
