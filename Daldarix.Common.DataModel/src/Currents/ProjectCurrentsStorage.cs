namespace Daldarix.Common.DataModel.Currents
{
    using System;
    using System.Linq;
    using System.Reflection;

    using Daldarix.Common.DataModel.DataModels;
    using Daldarix.Common.DataModel.DataModels.Interfaces;

    /// <summary>
    /// Current project selections stored as guids.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class ProjectCurrentsStorage : IProjectCurrentsStorage
    {
        #region Implementation of IProjectCurrentsStorage

        /// <summary>
        /// Gets or sets the current World.
        /// </summary>
        public Guid World { get; set; }

        /// <summary>
        /// Gets or sets the current ModelSet.
        /// </summary>
        public Guid ModelSet { get; set; }

        /// <summary>
        /// Gets or sets the current Camera.
        /// </summary>
        public Guid Camera { get; set; }

        /// <summary>
        /// Gets or sets the current Scene.
        /// </summary>
        public Guid Scene { get; set; }

        /// <summary>
        /// Gets or sets the current LightSet.
        /// </summary>
        public Guid LightSet { get; set; }

        /// <summary>
        /// Gets or sets the current Background.
        /// </summary>
        public Guid Background { get; set; }

        /// <summary>
        /// Gets or sets the current Background Plate.
        /// </summary>
        public Guid BackgroundPlate { get; set; }

        /// <summary>
        /// Gets or sets the current Foreground Plate.
        /// </summary>
        public Guid ForegroundPlate { get; set; }

        /// <summary>
        /// Gets or sets the current AnimationSet.
        /// </summary>
        public Guid AnimationSet { get; set; }

        /// <summary>
        /// Gets or sets the current Animation.
        /// </summary>
        public Guid Animation { get; set; }

        /// <summary>
        /// Gets or sets the current Physics Path.
        /// </summary>
        public Guid PhysicsPath { get; set; }

        /// <summary>
        /// Gets or sets the current Configuration.
        /// </summary>
        public Guid Configuration { get; set; }

        #endregion
        #region Implementation of IProjectCurrents

        /// <summary>
        /// Will store the guids of the current values held
        /// by the <see cref="ISimpleCurrents"/> in this instance.
        /// </summary>
        /// <param name="projectCurrents">
        /// The currents to copy from.
        /// </param>
        public void CopyFromProjectCurrents(ISimpleCurrents projectCurrents)
        {
            // A missing selection is stored as Guid.Empty, so FetchCurrents finds no match for it
            // unless some item really carries the empty guid.
            this.World = projectCurrents.CurrentWorld == null ? Guid.Empty : projectCurrents.CurrentWorld.Guid;
            this.ModelSet = projectCurrents.CurrentModelSet == null ? Guid.Empty : projectCurrents.CurrentModelSet.Guid;
            this.Camera = projectCurrents.CurrentCamera == null ? Guid.Empty : projectCurrents.CurrentCamera.Guid;
            this.Scene = projectCurrents.CurrentScene == null ? Guid.Empty : projectCurrents.CurrentScene.Guid;
            this.LightSet = projectCurrents.CurrentLightSet == null ? Guid.Empty : projectCurrents.CurrentLightSet.Guid;
            this.Background = projectCurrents.CurrentBackground == null ? Guid.Empty : projectCurrents.CurrentBackground.Guid;
            this.BackgroundPlate = projectCurrents.CurrentBackgroundPlate == null ? Guid.Empty : projectCurrents.CurrentBackgroundPlate.Guid;
            this.ForegroundPlate = projectCurrents.CurrentForegroundPlate == null ? Guid.Empty : projectCurrents.CurrentForegroundPlate.Guid;
            this.AnimationSet = projectCurrents.CurrentAnimationSet == null ? Guid.Empty : projectCurrents.CurrentAnimationSet.Guid;
            this.Animation = projectCurrents.CurrentAnimation == null ? Guid.Empty : projectCurrents.CurrentAnimation.Guid;
            // PhysicsPath is not written here, so it keeps whatever value it had before this call.
            this.Configuration = projectCurrents.CurrentConfiguration == null ? Guid.Empty : projectCurrents.CurrentConfiguration.Guid;
        }

        /// <summary>
        /// Will return a <see cref="ISimpleCurrents"/> instance
        /// based off the current values stored in this instance.
        /// </summary>
        /// <param name="projectDataModel">
        /// <see cref="IProjectDataModel"/>
        /// </param>
        /// <returns>
        /// <see cref="ISimpleCurrents"/>
        /// </returns>
        public ISimpleCurrents FetchCurrents(IProjectDataModel projectDataModel)
        {
            // Selections are resolved top-down: world, then its children, then scene and animation
            // set children; any parent that fails to resolve leaves its children null.
            var currents = new SimpleCurrents();

            // SingleOrDefault returns null when no world matches and throws if two worlds share
            // the stored guid.
            currents.CurrentWorld =
                    projectDataModel.Worlds.Where(world => world.Guid.Equals(this.World))
                    .SingleOrDefault();

            // Model set, camera, scene and animation set are searched only inside the resolved
            // world, so a stale world guid clears all of them.
            if (currents.CurrentWorld != null)
            {
                currents.CurrentModelSet =
                    currents.CurrentWorld.ModelSets.Where(modelSet => modelSet.Guid.Equals(this.ModelSet))
                    .SingleOrDefault();

                currents.CurrentCamera =
                    currents.CurrentWorld.Cameras.Where(camera => camera.Guid.Equals(this.Camera)).SingleOrDefault();

                currents.CurrentScene =
                    currents.CurrentWorld.Scenes.Where(scene => scene.Guid.Equals(this.Scene)).SingleOrDefault();

                // Light set, backgrounds and plates belong to the scene; without a scene they stay
                // null even if their guids are stored.
                if (currents.CurrentScene != null)
                {
                    currents.CurrentLightSet =
                        currents.CurrentScene.LightSets.Where(lightSet => lightSet.Guid.Equals(this.LightSet))
                        .SingleOrDefault();

                    currents.CurrentBackground =
                        currents.CurrentScene.Backgrounds.Where(background => background.Guid.Equals(this.Background))
                        .SingleOrDefault();

                    currents.CurrentBackgroundPlate =
                        currents.CurrentScene.BackgroundPlates.Where(plate => plate.Guid.Equals(this.BackgroundPlate))
                        .SingleOrDefault();

                    currents.CurrentForegroundPlate =
                        currents.CurrentScene.ForegroundPlates.Where(plate => plate.Guid.Equals(this.ForegroundPlate))
                        .SingleOrDefault();
                }

                currents.CurrentAnimationSet =
                    currents.CurrentWorld.AnimationSets.Where(
                        animationSet => animationSet.Guid.Equals(this.AnimationSet)).SingleOrDefault();

                if (currents.CurrentAnimationSet != null)
                {
                    // The animation may sit at any depth under the set, so the recursive list is
                    // searched rather than the top level only.
                    currents.CurrentAnimation =
                        currents.CurrentAnimationSet.GetAllAnimationsRecursive().Where(
                            animation => animation.Guid.Equals(this.Animation)).SingleOrDefault();
                }
            }

            // Configuration is looked up on the project itself, so it resolves even when no world
            // matches.
            currents.CurrentConfiguration =
                projectDataModel.Configurations.Where(conf => conf.Guid.Equals(this.Configuration)).SingleOrDefault();

            return currents;
        }

        #endregion
    }
}
