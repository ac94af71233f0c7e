using System;
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.Project.Base;

namespace Daldarix.Common.Animation.AnimationCore.Manage
{
    /// <summary>
    /// Moves the physical sky of the current background through the hours of its day for the
    /// frames of a sun study; Shutdown puts the sky back. The changes are not recorded for undo.
    /// </summary>
    public class SkyStudyAnimator
    {
        private readonly IProjectCurrents projectCurrents;
        private readonly IAnimationChanger changer;
        private IBackgroundDataModel background;
        private EnvironmentPhysicalSkyData originalSky;

        public SkyStudyAnimator(IProjectCurrents projectCurrents, IAnimationChanger changer)
        {
            this.projectCurrents = projectCurrents;
            this.changer = changer;
        }

        /// <summary>
        /// Remembers the sky of the current background, whose date, place and settings every frame
        /// keeps.
        /// </summary>
        public void Initialize()
        {
            background = projectCurrents.CurrentBackground;
            originalSky = background?.PhysicalSkyData == null ? null : (EnvironmentPhysicalSkyData)background.PhysicalSkyData.Clone();
        }

        /// <summary>
        /// Sets the sky to the hour of its day (6.5 is 6:30) and points the sun where it stands then.
        /// </summary>
        public void SetupFrame(float hours)
        {
            if (originalSky == null)
            {
                return;
            }

            var sky = (EnvironmentPhysicalSkyData)originalSky.Clone();
            sky.Time = originalSky.Time.Date + TimeSpan.FromHours(hours);
            sky.SunDirection = SunAngleCalculator.CalculateSunVector(sky.Longitude, sky.Latitude, sky.TimeZoneUtcOffset(), sky.Time);
            changer.ChangeProperty(background, "PhysicalSkyData", sky, false);
        }

        public void Shutdown()
        {
            if (originalSky != null)
            {
                changer.ChangeProperty(background, "PhysicalSkyData", originalSky, false);
            }

            originalSky = null;
            background = null;
        }
    }
}
