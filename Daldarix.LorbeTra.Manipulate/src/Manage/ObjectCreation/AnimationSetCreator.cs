/*
 * Creates an animation set under the current world and returns nothing when there is no current
 * world. The new set gets an automatic label built from a localized default name. The supplied
 * changer then adds it to the current world and to the current model set. Finally the set is made
 * the selection.
 */
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.Selections;
using Daldarix.Common.Interfaces.Manipulate;
using Daldarix.LocalizationResources.ApplicationLayerResources;

namespace Daldarix.LorbeTra.Manipulate.Manage.ObjectCreation
{
    internal class AnimationSetCreator : NodeCreator<IAnimationSetDataModel>, ICreateNode<IAnimationSetDataModel>
    {
        private readonly IProjectSelection projectSelection;
        private readonly IProjectCurrents projectCurrents;

        public AnimationSetCreator(IObjectNameManager objectNameManager, IProjectSelection projectSelection, IProjectCurrents projectCurrents)
            : base(objectNameManager)
        {
            this.projectSelection = projectSelection;
            this.projectCurrents = projectCurrents;
        }

        public IAnimationSetDataModel CreateAndAdd(IChanger changer)
        {
            if (projectCurrents.CurrentWorld == null)
            {
                return null;
            }

            AnimationSetDataModel animationSet = new AnimationSetDataModel();
            animationSet.Name = AutoLabel(typeof(AnimationSetDataModel), ApplicationLayerResource.Motion_Study_Name);
            changer.AddReference(projectCurrents.CurrentWorld, "AnimationSets", animationSet);
            // The same instance is added to two collections, so it is reachable from both the
            // world and the model set.
            changer.AddReference(projectCurrents.CurrentModelSet, "AnimationSets", animationSet);
            // The selection changes only after both references exist, so it points at an object
            // that is already in the document.
            SetSelection(animationSet, projectSelection, projectCurrents);
            return animationSet;
        }
    }
}
