namespace Daldarix.Common.Animation.AnimationCore.Manage
{
    using System;

    using Daldarix.Common.DataModel.Currents;
    using Daldarix.Common.DataModel.DataModels;
    using Daldarix.Common.DataModel.Manage;
    using Daldarix.Common.Project.Base;

    /// <summary>
    /// Poses the document for one frame of a sky (sun) study: the current background's physical
    /// sky is set to the frame's hour of the day it holds, which moves the sun. Shutdown puts the
    /// sky back as Initialize found it.
    /// </summary>
    public class SkyStudyAnimator
    {
        #region Member Variables

        private readonly IProjectCurrents projectCurrents;
        private readonly IUndoRedoManager changer;

        private IBackgroundDataModel background;
        private EnvironmentPhysicalSkyData originalSky;

        #endregion

        #region Construction

        public SkyStudyAnimator(IProjectCurrents projectCurrents, IUndoRedoManager changer)
        {
            this.projectCurrents = projectCurrents;
            this.changer = changer;
        }

        #endregion

        #region Public Methods

        public void Initialize()
        {
            background = projectCurrents.CurrentBackground;
            originalSky = background == null ? null : (EnvironmentPhysicalSkyData)background.PhysicalSkyData.Clone();
        }

        /// <summary>
        /// Hour of the day, fractions are minutes: 13.5 is half past one in the afternoon.
        /// </summary>
        public void SetupFrame(float hour)
        {
            if (background == null)
            {
                return;
            }

            var sky = (EnvironmentPhysicalSkyData)originalSky.Clone();
            sky.Time = originalSky.Time.Date + TimeSpan.FromHours(hour);
            changer.ChangeProperty(background, "PhysicalSkyData", sky);
        }

        public void Shutdown()
        {
            if (background == null)
            {
                return;
            }

            changer.ChangeProperty(background, "PhysicalSkyData", originalSky);
            background = null;
        }

        #endregion
    }
}
