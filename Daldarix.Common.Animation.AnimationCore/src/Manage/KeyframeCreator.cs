namespace Daldarix.Common.Animation.AnimationCore.Manage
{
    using System.Linq;

    using Daldarix.Common.Animation.AnimationCore.Posers;
    using Daldarix.Common.DataModel.Currents;
    using Daldarix.Common.DataModel.DataModels;
    using Daldarix.Common.DataModel.DataProvider;
    using Daldarix.Common.DataModel.Interfaces;
    using Daldarix.Common.DataModel.Manage;
    using Daldarix.Common.Interfaces.Contexts;
    using Daldarix.ObjectPanarchy.Panarchy;

    /// <summary>
    /// Records the state of an animatable object as a keyframe of a keyframed animation, through
    /// undoable changes of the document. Models of the animation copy are changed through their
    /// document models.
    /// </summary>
    public class KeyframeCreator : IKeyframeCreator
    {
        #region Member Variables

        private readonly IDocumentBaseContext documentContext;
        private readonly IUndoRedoChanger changer;
        private readonly IAnimationDataProvider animationDataProvider;

        #endregion

        #region Construction

        public KeyframeCreator(IDocumentBaseContext documentContext, IUndoRedoChanger changer, IAnimationDataProvider animationDataProvider)
        {
            this.documentContext = documentContext;
            this.changer = changer;
            this.animationDataProvider = animationDataProvider;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Keys the object at that time in its last keyframed animation of the current animation
        /// set; an object without one gets a new keyframed animation, added to the object and to
        /// the current animation set. The animation is handed back as the document holds it.
        /// </summary>
        public void UpdateAnimatedDataModelAtTime(IAnimatableDataModel animationDataModel, float animationTime, out IKeyframedAnimationDataModel newAnimationDataModel)
        {
            var currents = this.documentContext.FindAllDescendentsInclusive<IViewBaseContext>().FirstOrDefault()?.Get<IAnimationCurrents>();
            var animation = animationDataModel.GetCurrentAnimations(currents).OfType<IKeyframedAnimationDataModel>().LastOrDefault();
            if (animation != null)
            {
                this.UpdateAnimatedDataModelAtTimeInAnimation(animationDataModel, animationTime, animation);
                newAnimationDataModel = this.ToDocument(animation);
                return;
            }

            var documentAnimatable = this.ToDocument(animationDataModel);
            var newAnimation = new KeyframedAnimationDataModel { Name = documentAnimatable.Name + " Animation" };
            newAnimation.AddAnimationKeyframe(CreateKeyframe(animationDataModel, animationTime));
            if (currents?.CurrentAnimationSet != null)
            {
                this.changer.AddReference(this.ToDocument(currents.CurrentAnimationSet), "Animations", newAnimation);
            }

            this.changer.AddReference(documentAnimatable, "Animations", newAnimation);
            newAnimationDataModel = newAnimation;
        }

        /// <summary>
        /// A keyframe of the animation within a millisecond of that time takes the object's state;
        /// otherwise a new keyframe is added at that time.
        /// </summary>
        public void UpdateAnimatedDataModelAtTimeInAnimation(IAnimatableDataModel dataSource, float animationTime, IKeyframedAnimationDataModel animationDataModel)
        {
            var keyframe = CreateKeyframe(dataSource, animationTime);
            var animation = this.ToDocument(animationDataModel);
            var existingKeyframe = animation.GetKeyframeAtTime(animationTime);
            if (existingKeyframe != null)
            {
                this.changer.ChangeProperty(existingKeyframe, "ChannelData", keyframe.ChannelData);
            }
            else
            {
                this.changer.AddReference(animation, "AnimationKeyframes", keyframe);
            }
        }

        public bool IsParameterAnimated(IAnimatableDataModel animationDataModel, string parameter)
        {
            return ChannelSetApplicator.IsParameterAnimated(animationDataModel, parameter);
        }

        #endregion

        #region Private Methods

        private static AnimationKeyframeDataModel CreateKeyframe(IAnimatableDataModel dataSource, float animationTime)
        {
            var channels = new AnimationKeyframeChannelSet();
            ChannelSetApplicator.ApplyDataModelToChannelSet(dataSource, channels);
            return new AnimationKeyframeDataModel { Time = animationTime, ChannelData = channels };
        }

        /// <summary>
        /// The document model of a model of the animation copy; a document model is itself.
        /// </summary>
        private T ToDocument<T>(T dataModel) where T : class, IBaseDataModel
        {
            return this.animationDataProvider.GetMappedDataModelAnimationToDocument(dataModel) ?? dataModel;
        }

        #endregion
    }
}
