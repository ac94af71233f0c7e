namespace Daldarix.Common.Animation.AnimationCore.Manage
{
    using System.Linq;
    using Daldarix.Common.Animation.AnimationCore.Posers;
    using Daldarix.Common.DataModel.DataModels;
    using Daldarix.Common.DataModel.DataProvider;
    using Daldarix.Common.DataModel.Interfaces;
    using Daldarix.Common.DataModel.Manage;
    using Daldarix.Common.Interfaces.Animation;

    /// <summary>
    /// Records the state of an animatable item as a keyframe. The values are read from the item that
    /// is handed in (on the animation side, the posed item); the keyframe is written to the document
    /// through the undoable changer, so it is one undo step with the caller's composite command.
    /// </summary>
    public class KeyframeCreator : IKeyframeCreator
    {
        #region Member Variables

        /// <summary>
        /// A keyframe this close to the time is the keyframe at the time, and is overwritten.
        /// </summary>
        private const float TimeThreshold = 0.001f;

        private readonly IUndoRedoChanger changer;
        private readonly IAnimationDataProvider animationDataProvider;
        private readonly IAnimationPlaybackManager animationPlaybackManager;
        private readonly IAnimationSettings animationSettings;

        #endregion

        #region Construction

        public KeyframeCreator(IUndoRedoChanger changer, IAnimationDataProvider animationDataProvider, IAnimationPlaybackManager animationPlaybackManager, IAnimationSettings animationSettings)
        {
            this.changer = changer;
            this.animationDataProvider = animationDataProvider;
            this.animationPlaybackManager = animationPlaybackManager;
            this.animationSettings = animationSettings;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Keys the item in its last keyframed animation. An item without one gets a new keyframed
        /// animation, linked to the item and to the active animation set.
        /// </summary>
        public void UpdateAnimatedDataModelAtTime(IAnimatableDataModel animationDataModel, float animationTime, out IKeyframedAnimationDataModel newAnimationDataModel)
        {
            var documentDataModel = this.ToDocument(animationDataModel);
            newAnimationDataModel = documentDataModel.Animations.OfType<IKeyframedAnimationDataModel>().LastOrDefault();
            if (newAnimationDataModel == null)
            {
                var keyframedAnimation = new KeyframedAnimationDataModel
                {
                    Name = documentDataModel.Name + " Keyframe Animation",
                    KeyframeTangentRuleIn = this.animationSettings.DefaultAnimationTangentRuleIn,
                    KeyframeTangentRuleOut = this.animationSettings.DefaultAnimationTangentRuleOut
                };
                using (this.changer.BeginCompositeCommand())
                {
                    var animationSet = this.ToDocument(this.animationPlaybackManager.ActiveAnimationSet);
                    if (animationSet != null)
                    {
                        this.changer.AddReference(animationSet, "Animations", keyframedAnimation);
                    }
                    this.changer.AddReference(documentDataModel, "Animations", keyframedAnimation);
                }
                newAnimationDataModel = keyframedAnimation;
            }
            this.UpdateAnimatedDataModelAtTimeInAnimation(animationDataModel, animationTime, newAnimationDataModel);
        }

        /// <summary>
        /// Replaces the channel data of the keyframe at the time, or adds a keyframe there.
        /// </summary>
        public void UpdateAnimatedDataModelAtTimeInAnimation(IAnimatableDataModel dataSource, float animationTime, IKeyframedAnimationDataModel animationDataModel)
        {
            var channelSet = new AnimationKeyframeChannelSet();
            ChannelSetApplicator.ApplyDataModelToChannelSet(dataSource, channelSet);

            var documentAnimation = this.ToDocument(animationDataModel);
            var keyframe = documentAnimation.GetKeyframeAtTime(animationTime, TimeThreshold);
            if (keyframe != null)
            {
                this.changer.ChangeProperty(keyframe, "ChannelData", (IAnimationKeyframeChannelSet)channelSet);
                return;
            }
            this.changer.AddReference(documentAnimation, "AnimationKeyframes", new AnimationKeyframeDataModel { Time = animationTime, ChannelData = channelSet });
        }

        /// <summary>
        /// True when the item has a keyframed animation and the property is one its keyframes hold.
        /// </summary>
        public bool IsParameterAnimated(IAnimatableDataModel animationDataModel, string parameter)
        {
            return animationDataModel != null
                && animationDataModel.Animations.OfType<IKeyframedAnimationDataModel>().Any()
                && ChannelSetApplicator.IsParameterAnimated(animationDataModel, parameter);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The document item of an animation-side item; a document item is returned as it is.
        /// </summary>
        private T ToDocument<T>(T dataModel) where T : class, IBaseDataModel
        {
            return this.animationDataProvider.GetMappedDataModelAnimationToDocument(dataModel) ?? dataModel;
        }

        #endregion
    }
}
