/*
 * Animates the "Material" property of a part instance by looking up the material for the given
 * time in the sequence data and passing it to the changer. It supplies no position data, so
 * GetPositionAtTime returns false with identity matrices.
 */
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Manage;

namespace Daldarix.Common.Animation.AnimationCore.Posers
{
    public class MaterialSequenceAnimationPoser : IPoser
    {
        private readonly IMaterialSequenceAnimationDataModel materialSequenceAnimationDataModel;
        public void Pose(IBaseDataModel animationTierAnimatedDataModel, IBaseDataModel documentTierAnimatedDataModel, IChanger changer, IPositionChanger posChanger,
                         float time)
        {
            var part = animationTierAnimatedDataModel as IPartInstanceDataModel;

            // Models that are not part instances, and sequences that are missing or have no time
            // points, leave the model unchanged.
            if (part == null) return;
            if (materialSequenceAnimationDataModel.SequenceAnimationData == null
                || materialSequenceAnimationDataModel.SequenceAnimationData.TimePointCount == 0) return;
            changer.ChangeProperty(part, "Material", materialSequenceAnimationDataModel.SequenceAnimationData.GetDataModelAtTime(time));
        }

        public bool GetPositionAtTime(IBaseDataModel documentTierAnimatedDataModel, float time, out Matrix34 position, out Matrix34 target)
        {
            position = Matrix34.Identity;
            target = Matrix34.Identity;
            return false;
        }

        public MaterialSequenceAnimationPoser(IMaterialSequenceAnimationDataModel materialSequenceAnimationDataModel)
        {
            this.materialSequenceAnimationDataModel = materialSequenceAnimationDataModel;
        }
    }
}
