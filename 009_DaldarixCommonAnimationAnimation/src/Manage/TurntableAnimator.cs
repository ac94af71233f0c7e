namespace Daldarix.Common.Animation.AnimationCore.Manage
{
    using Daldarix.Common.Base.Types;
    using Daldarix.Common.DataModel.Currents;
    using Daldarix.Common.DataModel.DataModels;
    using Daldarix.Common.DataModel.Manage;
    using Daldarix.Common.DataModel.TransformHierarchy;

    /// <summary>
    /// Poses the document for one frame of a turntable output: the current camera orbits its aim
    /// target about the vertical axis by the frame's angle (radians), so the scene turns in front
    /// of it. Shutdown puts the camera back where Initialize found it.
    /// </summary>
    public class TurntableAnimator
    {
        #region Member Variables

        private readonly IProjectCurrents projectCurrents;
        private readonly IPositionChanger posChanger;

        private ICameraDataModel camera;
        private Matrix34 originalWorld;
        private Matrix34 originalTarget;

        #endregion

        #region Construction

        public TurntableAnimator(IProjectCurrents projectCurrents, IPositionChanger posChanger)
        {
            this.projectCurrents = projectCurrents;
            this.posChanger = posChanger;
        }

        #endregion

        #region Public Methods

        public void Initialize()
        {
            camera = projectCurrents.CurrentCamera;
            if (camera != null)
            {
                originalWorld = camera.GetWorldMatrix();
                originalTarget = camera.GetAimTargetMatrix();
            }
        }

        /// <summary>
        /// The angle is absolute: each frame turns the pose Initialize found, not the last frame's.
        /// </summary>
        public void SetupFrame(float angle)
        {
            if (camera == null)
            {
                return;
            }

            Matrix34 rotation = Matrix34.RotationAroundPoint(angle, Float3.YAxis, originalTarget.d);
            posChanger.ChangeWorldPosition(camera, originalWorld * rotation);
        }

        public void Shutdown()
        {
            if (camera == null)
            {
                return;
            }

            posChanger.ChangeWorldPosition(camera, originalWorld);
            camera = null;
        }

        #endregion
    }
}
