namespace Daldarix.Common.DataModel.Currents
{
    using Daldarix.Common.DataModel.DataModels;
    using Daldarix.Common.DataModel.DataModels.Interfaces;

    /// <summary>
    /// Current project selections stored using datamodels.
    /// </summary>
    public class SimpleCurrents : ISimpleCurrents
    {
        #region Constructors and Destructors

        /// <summary>
        /// Creates a new instance of <see cref="SimpleCurrents"/>
        /// </summary>
        public SimpleCurrents()
        {
            // Intentionaly empty
        }

        /// <summary>
        /// Creates a new instance of <see cref="SimpleCurrents"/>
        /// copying values from the <see cref="ISimpleCurrents"/>
        /// </summary>
        /// <param name="projectCurrents">
        /// </param>
        public SimpleCurrents(ISimpleCurrents projectCurrents)
        {
            // Copies references only; the new instance shares the same data model objects with the
            // source and does not check that they belong together.
            this.CurrentWorld = projectCurrents.CurrentWorld;
            this.CurrentModelSet = projectCurrents.CurrentModelSet;
            this.CurrentCamera = projectCurrents.CurrentCamera;
            this.CurrentScene = projectCurrents.CurrentScene;
            this.CurrentLightSet = projectCurrents.CurrentLightSet;
            this.CurrentBackground = projectCurrents.CurrentBackground;
            // Foreground is assigned before background here and in CopyTo; each assignment is
            // independent, so the order has no effect on this class.
            this.CurrentForegroundPlate = projectCurrents.CurrentForegroundPlate;
            this.CurrentBackgroundPlate = projectCurrents.CurrentBackgroundPlate;
            this.CurrentAnimationSet = projectCurrents.CurrentAnimationSet;
            this.CurrentAnimation = projectCurrents.CurrentAnimation;
            this.CurrentConfiguration = projectCurrents.CurrentConfiguration;
        }

        #endregion

        #region Implementation of IProjectCurrents

        /// <summary>
        /// Gets or sets the current World.
        /// </summary>
        public IWorldDataModel CurrentWorld { get; set; }

        /// <summary>
        /// Gets or sets the current ModelSet.
        /// </summary>
        public IModelSetDataModel CurrentModelSet { get; set; }

        /// <summary>
        /// Gets or sets the current Camera.
        /// </summary>
        public ICameraDataModel CurrentCamera { get; set; }

        /// <summary>
        /// Gets or sets the current Scene.
        /// </summary>
        public ISceneDataModel CurrentScene { get; set; }

        /// <summary>
        /// Gets or sets the current LightSet.
        /// </summary>
        public ILightSetDataModel CurrentLightSet { get; set; }

        /// <summary>
        /// Gets or sets the current Background.
        /// </summary>
        public IBackgroundDataModel CurrentBackground { get; set; }

        /// <summary>
        /// Gets or sets the current foreground plate.
        /// </summary>
        public IForegroundPlateDataModel CurrentForegroundPlate { get; set; }

        /// <summary>
        /// Gets or sets the current background plate.
        /// </summary>
        public IBackgroundPlateDataModel CurrentBackgroundPlate { get; set; }

        /// <summary>
        /// Gets or sets the current AnimationSet.
        /// </summary>
        public IAnimationSetDataModel CurrentAnimationSet { get; set; }

        /// <summary>
        /// Gets or sets the current Animation.
        /// </summary>
        public IAnimationDataModel CurrentAnimation { get; set; }

        /// <summary>
        /// Gets or sets the current configuration.
        /// </summary>
        public IConfigurationDataModel CurrentConfiguration { get; set; }

        #endregion
        #region Implementation of ISimpleCurrents

        /// <summary>
        /// Will copy the current values from this instance to
        /// the <see cref="IWriteableCurrents"/>
        /// </summary>
        /// <param name="copyTo">
        /// The <see cref="IWriteableCurrents"/>
        /// </param>
        public void CopyTo(IWriteableCurrents copyTo)
        {
            // Every target value is overwritten, including with null, so a partial source clears
            // selections on the target.
            copyTo.CurrentWorld = this.CurrentWorld;
            copyTo.CurrentModelSet = this.CurrentModelSet;
            copyTo.CurrentCamera = this.CurrentCamera;
            copyTo.CurrentScene = this.CurrentScene;
            copyTo.CurrentLightSet = this.CurrentLightSet;
            copyTo.CurrentBackground = this.CurrentBackground;
            copyTo.CurrentForegroundPlate = this.CurrentForegroundPlate;
            copyTo.CurrentBackgroundPlate = this.CurrentBackgroundPlate;
            copyTo.CurrentAnimationSet = this.CurrentAnimationSet;
            copyTo.CurrentAnimation = this.CurrentAnimation;
            copyTo.CurrentConfiguration = this.CurrentConfiguration;
        }

        #endregion
    }
}
