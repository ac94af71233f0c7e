using System;
using System.Collections.Generic;
using System.Linq;
using Daldarix.Common.Base.Collections;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.Interfaces.Manipulate;
using Daldarix.ObjectPanarchy.Panarchy;

namespace Daldarix.LorbeTra.Clipboard.Manage
{
    /// <summary>
    /// Operations on CutPlanes
    /// </summary>
    public class CutPlaneActions : NodeActions
    {
        /// <summary>
        /// The data model types supported by this class
        /// </summary>
        public override IEnumerable<Type> SupportedTypes
        {
            get
            {
                return new[] { typeof(ICutPlaneDataModel) };
            }
        }

        /// <summary>
        /// Pastes a data model into the current scene
        /// </summary>
        /// <param name="dataModel">The data model to paste</param>
        /// <param name="targetViewContext">The context describing the scene in which to drop</param>
        /// <param name="objectNameManager">The manager used to generate new unique names of objects</param>
        /// <param name="mapping">The mapping of old to new nodes</param>
        /// <returns>
        /// Copy of the pasted data model, or the original data model if copying is not required
        /// </returns>
        public override IBaseDataModel Paste(IBaseDataModel dataModel, IContext targetViewContext,
            IObjectNameManager objectNameManager, ref DoubleDictionary<IBaseDataModel, IBaseDataModel> mapping)
        {
            IModelSetDataModel modelSet = targetViewContext.Get<IProjectCurrents>().Writeable().CurrentModelSet;
            if (modelSet == null)
            {
                // Without a current model set there is nowhere to attach the cut plane, so nothing
                // is pasted and null is returned.
                return null;
            }

            IChanger changer = targetViewContext.Get<IChanger>();

            // The clone is registered in the mapping so later pastes in the same operation can
            // find this copy of the original.
            var cutPlane = (CutPlaneDataModel)dataModel.ShallowClone(true, ref mapping);
            // The unique name is computed from the cloned name before renaming, because the
            // animation loop below still needs the old name to find and replace it.
            string name = objectNameManager.CreateName(cutPlane.GetType(), cutPlane.Name);

            // Every animation set of the current world gets an entry up front, so each duplicated
            // animation can be filed under the set that held its source.
            var animationSetsToAnimations = new Dictionary<IAnimationSetDataModel, List<IAnimationDataModel>>();
            foreach (var animationSet in targetViewContext.Get<IProjectCurrents>().Writeable().CurrentWorld.AnimationSets)
            {
                animationSetsToAnimations.Add(animationSet, new List<IAnimationDataModel>());
            }

            // The list is copied first because the loop removes and adds animations on the cut
            // plane, which would otherwise change the collection being enumerated.
            var cutPlaneAnimations = new List<IAnimationDataModel>(cutPlane.Animations);
            var animationActions = new AnimationActions();
            foreach (var animationDataModel in cutPlaneAnimations)
            {
                // An animation whose guid no animation set in the current world contains is not
                // carried over.
                IAnimationSetDataModel animationSet = animationSetsToAnimations.Keys.FirstOrDefault(animationSet => animationSet.FindByGuid(animationDataModel.Guid) != null);
                cutPlane.RemoveAnimation(animationDataModel);
                if (animationSet == null)
                    continue;
                var duplicatedAnimation = (IAnimationDataModel)animationActions.Duplicate(animationDataModel, targetViewContext);

                // Animation names that embed the old cut plane name are rewritten to carry the new
                // unique name; other names are left as duplicated.
                if (duplicatedAnimation.Name.Contains(cutPlane.Name))
                {
                    ((BaseDataModel)duplicatedAnimation).Name = duplicatedAnimation.Name.Replace(cutPlane.Name, name);
                }

                cutPlane.AddAnimation(duplicatedAnimation);
                animationSetsToAnimations[animationSet].Add(duplicatedAnimation);
            }

            // The rename happens only after the loop, since the Contains and Replace calls above
            // compare against the old name.
            cutPlane.Name = name;

            foreach (var animationSet in animationSetsToAnimations.Keys)
            {
                foreach (var animation in animationSetsToAnimations[animationSet])
                {
                    // The new animations are attached through the changer only after all
                    // duplication is done.
                    changer.AddReference(animationSet, "Animations", animation); 
                }
            }

            changer.AddReference(modelSet, "CutPlanes", cutPlane);
            // The original, not the clone, is returned; the clone reaches the document only
            // through the CutPlanes reference.
            return dataModel;
        }

        /// <summary>
        /// Inserts the given cutplane data model into the proper place in the document
        /// </summary>
        /// <param name="changer">The changer object.</param>
        /// <param name="currents">The current object.</param>
        /// <param name="dataProvider">The data provider object.</param>
        /// <param name="newData">The new data object.</param>
        protected override void InsertDataModelIntoProperPlaceInDocument(IChanger changer, IProjectCurrents currents, IDataProvider dataProvider, IBaseDataModel newData)
        {
            changer.AddReference(currents.Writeable().CurrentModelSet, "CutPlanes", newData);
        }

        /// <summary>
        /// Drop the specified controller or node
        /// </summary>
        /// <param name="baseDataModel">The data model object we are dragging and dropping</param>
        /// <param name="sourceViewContext">The context controlling the scene the drag operation started in</param>
        /// <param name="targetViewContext">The context controlling the scene the drop operation is happening in</param>
        public override IBaseDataModel Drop(IBaseDataModel baseDataModel, IContext sourceViewContext, IContext targetViewContext)
        {
            //Never drag & drop cut planes.
            return null;
        }
    }
}
