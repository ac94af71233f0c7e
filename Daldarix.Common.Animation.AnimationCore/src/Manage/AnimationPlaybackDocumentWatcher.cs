namespace Daldarix.Common.Animation.AnimationCore.Manage
{
    using Daldarix.Common.DataModel.DataModels;
    using Daldarix.Common.DataModel.Interfaces;

    /// <summary>
    /// Puts an animation set of the document on the playback: the playback poses that set, its
    /// overall time runs from 0 to the set's duration, and the scene is posed at the current time.
    /// </summary>
    public class AnimationPlaybackDocumentWatcher
    {
        #region Member Variables

        private readonly IAnimationPlaybackManager animationPlaybackManager;

        #endregion

        #region Construction

        public AnimationPlaybackDocumentWatcher(IAnimationPlaybackManager animationPlaybackManager)
        {
            this.animationPlaybackManager = animationPlaybackManager;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// A current time beyond the new set's duration is pulled back to its end.
        /// </summary>
        public void InitializeOnAnimationSet(IAnimationSetDataModel animationSet)
        {
            this.animationPlaybackManager.SetAnimationSet(animationSet);
            this.animationPlaybackManager.OverallMinTime = 0;
            this.animationPlaybackManager.OverallMaxTime = animationSet == null ? 0 : animationSet.Duration;
            this.animationPlaybackManager.Refresh();
        }

        #endregion
    }
}
