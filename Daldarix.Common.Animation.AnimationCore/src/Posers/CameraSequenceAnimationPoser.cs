/*
 * Switches the active view camera according to a sequence of timed camera keyframes. Pose clamps
 * the time to the sequence's range and picks the camera of the latest visible keyframe at or
 * before that time. It maps that camera from the document tier to the animation tier and assigns
 * it to the first view context's animation currents if it differs. Nothing is written through the
 * changer, and no position is reported.
 */
using System.Linq;
using Daldarix.Common.Base.Maths;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.Interfaces.Animation;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.Common.DataModel.Currents;
using Daldarix.ObjectPanarchy.Panarchy;

namespace Daldarix.Common.Animation.AnimationCore.Posers
{
    public class CameraSequenceAnimationPoser : IPoser
    {
        private readonly ICameraSequenceAnimationDataModel _cameraSequenceAnimationDataModel;
        private readonly IAnimationDataProvider _animationDataProvider;
        private readonly IDocumentBaseContext _documentContext;

        public CameraSequenceAnimationPoser(ICameraSequenceAnimationDataModel cameraSequenceAnimationDataModel, IAnimationDataProvider animationDataProvider, IDocumentBaseContext documentContext)
        {
            _cameraSequenceAnimationDataModel = cameraSequenceAnimationDataModel;
            _animationDataProvider = animationDataProvider;
            _documentContext = documentContext;
        }

        public void Pose(IBaseDataModel animationTierAnimatedDataModel, IBaseDataModel documentTierAnimatedDataModel,
            IChanger changer, IPositionChanger posChanger, float time)
        {
            ICameraDataModel cameraToPose = null;

            // Clamping makes times before the sequence start behave as the start and times after
            // it behave as the end.
            time = MathHelpers.Clamp(time, _cameraSequenceAnimationDataModel.GetAnimationStartTime(), _cameraSequenceAnimationDataModel.GetAnimationEndTime());

            // Keyframes are sorted ascending and the loop keeps the last one with Time at or below
            // time; for example, visible keys at 0 (A) and 5 (B) give B at time 7. OrderBy is
            // stable, so among equal times the later-listed keyframe wins.
            foreach (ICameraSwitchKeyframeDm keyframe in _cameraSequenceAnimationDataModel.Keyframes.Where(frame => !frame.Hidden).OrderBy(frame => frame.Time))
            {
                if (keyframe.Time <= time)
                {
                    cameraToPose = keyframe.Camera;
                }
            }

            // No visible keyframe at or before the clamped time leaves the current camera
            // unchanged.
            if (cameraToPose == null)
            {
                return;
            }

            // Not having a view context ought not to break the editor when manipulating a drivethrough.
            IViewBaseContext viewContext = _documentContext.FindAllDescendentsInclusive<IViewBaseContext>().FirstOrDefault();

            if (viewContext == null)
                return;

            IAnimationCurrents animationMovieCurrents = viewContext.Get<IAnimationCurrents>();

            // The keyframe refers to the document-tier camera, while the currents hold the
            // animation-tier one, so the camera is mapped before the comparison below.
            ICameraDataModel cameraDataModelToPose = _animationDataProvider.GetMappedDataModelDocumentToAnimation<ICameraDataModel>(cameraToPose);

            // Assigning only on change avoids reassigning the same camera on every pose.
            if (animationMovieCurrents.CurrentCamera != cameraDataModelToPose)
            {
                // The flag is lowered only for the assignment, so anything reacting to the
                // CurrentCamera change sees it false. Afterwards it is set to true regardless of
                // its earlier value.
                _documentContext.Get<IAnimationSettings>().CanCreateAutoKeyframeForCameraSequence = false;

                animationMovieCurrents.CurrentCamera = cameraDataModelToPose;

                _documentContext.Get<IAnimationSettings>().CanCreateAutoKeyframeForCameraSequence = true;
            }
        }

        /// <summary>
        /// A camera sequence supplies no position, so callers get identity matrices and false.
        /// </summary>
        public bool GetPositionAtTime(IBaseDataModel documentTierAnimatedDataModel, float time, out Matrix34 position, out Matrix34 target)
        {
            position = Matrix34.Identity;
            target = Matrix34.Identity;
            return false;
        }

    }
}
