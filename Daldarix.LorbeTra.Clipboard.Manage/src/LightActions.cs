/*
 * Copy handling for lights. Paste deep-clones the light and rebuilds its animations against the
 * animation sets of the target view's current world. It then renames the light and, through the
 * IChanger, adds the animations to their sets and the light to the current light set. Inserting a
 * light elsewhere also targets the current light set. Lights are not draggable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldarix.Common.Base.Collections;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Manipulate;
using Daldarix.ObjectPanarchy.Panarchy;

namespace Daldarix.LorbeTra.Clipboard.Manage
{
    public class LightActions : NodeActions
    {
        public override IEnumerable<Type> SupportedTypes
        {
            get { return new[] { typeof(ILightDataModel)}; }
        }

        /// <summary>
        /// Lights can't be dragged.
        /// </summary>
        public override bool CanDrag()
        {
            return false;
        }

        public override IBaseDataModel Paste(IBaseDataModel dataModel, IContext targetViewContext, IObjectNameManager objectNameManager, ref DoubleDictionary<IBaseDataModel, IBaseDataModel> mapping)
        {
            IChanger targetChanger = targetViewContext.Get<IChanger>();

            var newLight = (LightDataModel)((ICloneableWithGuids)dataModel).Clone(true);

            // One entry per animation set in the current world, each starting with an empty list;
            // it collects the duplicated animations that are registered with their set after the
            // loop.
            var animationSetToAnimationsClonedMap = new Dictionary<IAnimationSetDataModel, List<IAnimationDataModel>>();
            foreach (IAnimationSetDataModel animationSet in targetViewContext.Get<IProjectCurrents>().CurrentWorld.AnimationSets)
            {
                animationSetToAnimationsClonedMap.Add(animationSet, new List<IAnimationDataModel>());
            }

            // The light's animations are copied to a separate list because the loop removes and
            // adds animations on the light itself while enumerating.
            var animationDescriptions = new List<IAnimationDataModel>(newLight.Animations);
            var animationActions = new AnimationActions();
            foreach (var animationDataModel in animationDescriptions)
            {
                // An animation with a Guid that no animation set in the current world holds, such
                // as one pasted from a world without it, is not carried over.
                var parentAnimationSet = animationSetToAnimationsClonedMap.Keys.FirstOrDefault(animationSet => animationSet.FindByGuid(animationDataModel.Guid) != null);

                // Every original animation is removed from the copy, and only those whose Guid
                // some animation set holds get a duplicate back. For example, a light with
                // animations A and B, where only A's Guid is found in a set, ends with one
                // duplicate of A and nothing for B.
                newLight.RemoveAnimation(animationDataModel);
                if (parentAnimationSet == null)
                    continue;
                var newAnimationDataModel = (IAnimationDataModel) animationActions.Duplicate(animationDataModel, targetViewContext);
                newLight.AddAnimation(newAnimationDataModel);

                animationSetToAnimationsClonedMap[parentAnimationSet].Add(newAnimationDataModel);
            }

            var newName = objectNameManager.CreateName(newLight.GetType(), newLight.Name);
            newLight.Name = newName;

            // The duplicates are added to their sets only after the loop, each set receiving them
            // in the order the light held them.
            foreach (var animationSetDataModel in animationSetToAnimationsClonedMap.Keys)
            {
                foreach (var animationDataModel in animationSetToAnimationsClonedMap[animationSetDataModel])
                {
                    targetChanger.AddReference(animationSetDataModel, "Animations", animationDataModel);
                }
            }

            // The light goes into whichever light set is current in the target view, not the set
            // it was copied from.
            ILightSetDataModel lightSet = targetViewContext.Get<IProjectCurrents>().CurrentLightSet;
            targetChanger.AddReference(lightSet, "Lights", newLight);

            return dataModel;
        }

        protected override void InsertDataModelIntoProperPlaceInDocument(IChanger changer, IProjectCurrents currents, IDataProvider dataProvider, IBaseDataModel newData)
        {
            changer.AddReference(currents.CurrentLightSet, "Lights", newData);
        }
    }
}
