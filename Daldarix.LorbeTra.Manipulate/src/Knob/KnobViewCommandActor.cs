/*
 * Maps view commands from a Connexion input device to camera actions. Fit focuses and zooms on the
 * models of the current model set, four commands select orthographic views, and two select
 * isometric views. If a manager is null, the commands routed to it do nothing.
 */
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.Manipulate;
using Daldarix.Common.Interaction.Connexion;
using Daldarix.LorbeTra.Manipulate.Camera;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using Daldarix.Common.Base.Types;

namespace Daldarix.LorbeTra.Manipulate.Knob
{
    public class KnobViewCommandActor : IKnobViewCommandActor
    {
        private readonly IAnimationCurrents _animationCurrents;
        private readonly ICameraManipulationManager _cameraManipulationManager;
        private readonly ICameraFocusManager _cameraFocusManager;

        public KnobViewCommandActor(IAnimationCurrents animationCurrents,
            ICameraManipulationManager cameraManipulationManager,
            ICameraFocusManager cameraFocusManager)
        {
            _animationCurrents = animationCurrents;
            _cameraManipulationManager = cameraManipulationManager;
            _cameraFocusManager = cameraFocusManager;
        }

        /// <summary>
        /// Always returns true, so every command counts as handled. This includes values that match
        /// no case and commands skipped because a manager is null.
        /// </summary>
        public bool ExecuteViewCommand(ConnexionViewCommandEventArgs.ViewCommand command)
        {
            switch (command)
            {
                case ConnexionViewCommandEventArgs.ViewCommand.Fit:
                    // Uses the model set that is current at the moment the command arrives.
                    _cameraFocusManager?.DoFocusAndZoomOn(_animationCurrents.CurrentModelSet.Models);
                    break;
                case ConnexionViewCommandEventArgs.ViewCommand.Front:
                    _cameraManipulationManager?.SetCameraOrthographicView(OrthographicViewAngle.Front);
                    break;
                case ConnexionViewCommandEventArgs.ViewCommand.Right:
                    _cameraManipulationManager?.SetCameraOrthographicView(OrthographicViewAngle.Right);
                    break;
                case ConnexionViewCommandEventArgs.ViewCommand.Top:
                    _cameraManipulationManager?.SetCameraOrthographicView(OrthographicViewAngle.Top);
                    break;
                case ConnexionViewCommandEventArgs.ViewCommand.Left:
                    _cameraManipulationManager?.SetCameraOrthographicView(OrthographicViewAngle.Left);
                    break;
                case ConnexionViewCommandEventArgs.ViewCommand.Iso1:
                    // Iso1 maps to the north-east isometric angle and Iso2 to the south-east one.
                    _cameraManipulationManager?.SetIsometricView(IsometricViewAngle.NorthEast);
                    break;
                case ConnexionViewCommandEventArgs.ViewCommand.Iso2:
                    _cameraManipulationManager?.SetIsometricView(IsometricViewAngle.SouthEast);
                    break;
            }
            return true; // handled
        }
    }
}
