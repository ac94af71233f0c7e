/*
 * Declares posing a data model at a time from its animation-tier and document-tier forms, applying
 * edits through the given changers, and reading position and target matrices.
 */
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Manage;

namespace Daldarix.Common.DataModel.Interfaces
{
    public interface IPoser
    {
        void Pose(IBaseDataModel animationTierAnimatedDataModel, IBaseDataModel documentTierAnimatedDataModel,
            IChanger changer, IPositionChanger posChanger, float time);

        /// <summary>
        /// Both matrices come back through out parameters, and the bool return carries the outcome.
        /// </summary>
        bool GetPositionAtTime(IBaseDataModel documentTierAnimatedDataModel, float time, out Matrix34 position,
            out Matrix34 target);
    }
}
