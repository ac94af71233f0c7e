/*
 * Clipboard actions for pattern instances, which hold patterned copies of model instances. Paste
 * and Duplicate both clone the pattern and empty its model list. Each then attaches the pattern
 * under the current model set's Patterns and rebuilds every model from the source pattern,
 * attaching it both to the model set and to the pattern. Paste also re-links the pattern's source
 * model by GUID, renames the pattern, duplicates its animations into the animation sets that held
 * the originals, and links decals to the new parts. The static
 * CloneModelInstanceIntoPatternModelInstance turns a model instance into a
 * PatternedModelInstanceDm by copying properties through reflection and moving parts and path
 * points across.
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
    public class PatternInstanceActions : NodeActions
    {
        public override IEnumerable<Type> SupportedTypes
        {
            get { return new[] { typeof(IPatternInstanceDm) }; }
        }

        public override IBaseDataModel Paste(IBaseDataModel dataModel, IContext targetViewContext,
            IObjectNameManager objectNameManager, ref DoubleDictionary<IBaseDataModel, IBaseDataModel> mapping)
        {
            // Keyed by every animation set in the current world, each starting with an empty list.
            // The animation loop fills it and a later loop commits it through the changer, so a
            // set with no new animations gets no references.
            Dictionary<IAnimationSetDataModel, List<IAnimationDataModel>> animationSetToAnimationMapping = new Dictionary<IAnimationSetDataModel, List<IAnimationDataModel>>();


            IChanger changer = targetViewContext.Get<IChanger>();
            IDataProvider dataProvider = targetViewContext.GetService<IDataProvider>();
            IProjectCurrents currents = targetViewContext.Get<IProjectCurrents>();

            foreach (var animationSet in ((IWriteableCurrents)currents).CurrentWorld.AnimationSets)
            {
                animationSetToAnimationMapping.Add(animationSet, new List<IAnimationDataModel>());
            }


            PatternInstanceDm patternInstance = (PatternInstanceDm)((ICloneableWithGuids)dataModel).Clone(true);
            // Swaps the pattern's source model for the object with the same GUID found in the
            // target project, so the pattern points at the target document's model rather than the
            // clipboard's.
            if (patternInstance.SourceModelForPattern != null)
            {
                patternInstance.SourceModelForPattern =
                    (IModelInstanceDataModel)((IBaseDataModel)dataProvider.Project).FindByGuid(((IBaseDataModel)patternInstance.SourceModelForPattern).Guid);
            }


            string newName =
                targetViewContext.Get<IObjectNameManager>().CreateName(patternInstance.GetType(),
                    ((BaseDataModel)patternInstance).Name);
            ((BaseDataModel)patternInstance).Name = newName;


            // The clone's models are removed, looping over a ToList copy because the collection
            // changes during the loop; each model is rebuilt below from the clipboard pattern.
            foreach (IPatternedModelInstanceDm modelInstance in patternInstance.Models.ToList())
            {
                ((ICollection<IPatternedModelInstanceDm>)patternInstance.Models).Remove(modelInstance);
            }

            AnimationActions animationActions = new AnimationActions();
            foreach (IAnimationDataModel animation in patternInstance.Animations.ToList())
            {
                // The owning set is the first world animation set that contains an object with
                // this animation's GUID; First throws InvalidOperationException if no set does.
                var animationSet = animationSetToAnimationMapping.Keys.First(set => ((IBaseDataModel)set).FindByGuid(((IBaseDataModel)animation).Guid) != null);
                // Each animation is replaced in the pattern by a duplicate made through
                // AnimationActions, and the duplicate is queued under the same set.
                var newAnimation = (IAnimationDataModel)animationActions.Duplicate(animation, targetViewContext);
                ((ICollection<IAnimationDataModel>)patternInstance.Animations).Remove(animation);
                ((ICollection<IAnimationDataModel>)patternInstance.Animations).Add(newAnimation);

                animationSetToAnimationMapping[animationSet].Add(newAnimation);
            }

            foreach (var animationSet in animationSetToAnimationMapping.Keys)
            {
                foreach (var animation in animationSetToAnimationMapping[animationSet])
                {
                    // Animations are attached to their sets through the changer only after every
                    // duplicate exists.
                    changer.AddReference((IBaseDataModel)animationSet, "Animations", (IBaseDataModel)animation);
                }
            }

            // The pattern is attached before its models, and each model is then referenced from
            // it.
            changer.AddReference((IBaseDataModel)((IWriteableCurrents)currents).CurrentModelSet, "Patterns", (IBaseDataModel)patternInstance);

            // Iterates the original clipboard pattern's models, not the clone's, which were
            // removed above.
            foreach (IPatternedModelInstanceDm modelInstance in ((IPatternInstanceDm)dataModel).Models.ToList())
            {
                // A fresh mapping per model lets the part loop find which original part each
                // cloned part came from.
                DoubleDictionary<IBaseDataModel, IBaseDataModel> modelMapping = new DoubleDictionary<IBaseDataModel, IBaseDataModel>();
                // ignoreVisibility is false here, so Active and ShowInEnvironmentPassesOnly are
                // copied onto the new instance.
                PatternedModelInstanceDm newModelInstance = (PatternedModelInstanceDm)CloneModelInstanceIntoPatternModelInstance(modelInstance,
                    targetViewContext, changer, dataProvider, ref modelMapping, false);

                newModelInstance.Parent = (IPositionableDataModel)patternInstance;

                // Each instance is referenced from both the current model set's Models and the
                // pattern's Models.
                changer.AddReference((IBaseDataModel)((IWriteableCurrents)currents).CurrentModelSet, "Models", (IBaseDataModel)newModelInstance);
                changer.AddReference((IBaseDataModel)patternInstance, "Models", (IBaseDataModel)newModelInstance);

                foreach (IPartInstanceDataModel partInstance in (IEnumerable<IPartInstanceDataModel>)newModelInstance.Parts)
                {
                    // ReverseDictionary is indexed by the cloned part and yields the part it was
                    // cloned from.
                    var originalPart = (IPartInstanceDataModel)modelMapping.ReverseDictionary[(IBaseDataModel)partInstance];

                    // Decals in the current model set that sit on the original part are linked to
                    // the cloned part through their PatternedParts reference.
                    var decals = ((IWriteableCurrents)currents).CurrentModelSet.Decals.Where(d => d.Part == originalPart).ToList();
                    foreach (IDecalDataModel decal in decals)
                        changer.AddReference((IBaseDataModel)decal, "PatternedParts", (IBaseDataModel)partInstance);
                }
            }

            return (IBaseDataModel)patternInstance;
        }

        /// <summary>
        /// Follows the same structure as Paste, but does no renaming, no source-model re-link and
        /// no animation or decal handling. Each model is cloned directly with Clone(true) rather
        /// than through CloneModelInstanceIntoPatternModelInstance.
        /// </summary>
        public override IBaseDataModel Duplicate(IBaseDataModel dataModel, IContext viewContext)
        {
            IChanger changer = viewContext.Get<IChanger>();
            IProjectCurrents currents = viewContext.Get<IProjectCurrents>();

            IPatternInstanceDm patternInstance = (IPatternInstanceDm)((ICloneableWithGuids)dataModel).Clone(true);
            foreach (IPatternedModelInstanceDm modelInstance in patternInstance.Models.ToList())
            {
                ((ICollection<IPatternedModelInstanceDm>)patternInstance.Models).Remove(modelInstance);
            }
            changer.AddReference((IBaseDataModel)((IWriteableCurrents)currents).CurrentModelSet, "Patterns", (IBaseDataModel)patternInstance);

            foreach (IPatternedModelInstanceDm modelInstance in ((IPatternInstanceDm)dataModel).Models.ToList())
            {
               
                PatternedModelInstanceDm newModelInstance = (PatternedModelInstanceDm)((ICloneableWithGuids)modelInstance).Clone(true);
                

                // Each clone is reparented to the new pattern before it is attached, as in Paste.
                newModelInstance.Parent = (IPositionableDataModel)patternInstance;

                changer.AddReference((IBaseDataModel)((IWriteableCurrents)currents).CurrentModelSet, "Models", (IBaseDataModel)newModelInstance);
                changer.AddReference((IBaseDataModel)patternInstance, "Models", (IBaseDataModel)newModelInstance);


            }

            return patternInstance;
        }

        public override bool CanDrag()
        {
            // Pattern instances cannot be dragged.
            return false;
        }


        /// <summary>
        /// The same without the caller keeping the original-to-clone mapping.
        /// </summary>
        public static IPatternedModelInstanceDm CloneModelInstanceIntoPatternModelInstance(IModelInstanceDataModel docLayerModel, IContext viewContext, IChanger changer, IDataProvider dataProvider, bool ignoreVisibility = true)
        {
            // The mapping built here is dropped once the call returns.
            var mapping = new DoubleDictionary<IBaseDataModel, IBaseDataModel>();
            return CloneModelInstanceIntoPatternModelInstance(docLayerModel, viewContext, changer, dataProvider, ref mapping, ignoreVisibility);
        }

        /// <summary>
        /// Works in two stages. SomewhatDeepClone makes an ordinary model-instance clone and
        /// records original-to-clone pairs in mapping; that clone's state is then moved onto a new
        /// PatternedModelInstanceDm, and the intermediate clone itself is not returned.
        /// </summary>
        public static IPatternedModelInstanceDm CloneModelInstanceIntoPatternModelInstance(IModelInstanceDataModel docLayerModel, IContext viewContext, IChanger changer, IDataProvider dataProvider, ref DoubleDictionary<IBaseDataModel, IBaseDataModel> mapping, bool ignoreVisibility = true)
        {
            IProjectCurrents currents = viewContext.Get<IProjectCurrents>();

            ModelInstanceActions modelInstanceActions = new ModelInstanceActions();

            Dictionary<IAnimationSetDataModel, List<IAnimationDataModel>> animationSetToAnimationMapping = new Dictionary<IAnimationSetDataModel, List<IAnimationDataModel>>();

            // Every current-world animation set starts with an empty list, because
            // SomewhatDeepClone takes this dictionary by ref.
            foreach (var animationSet in ((IWriteableCurrents)currents).CurrentWorld.AnimationSets)
            {
                animationSetToAnimationMapping.Add(animationSet, new List<IAnimationDataModel>());
            }

            var docLayerInstance = modelInstanceActions.SomewhatDeepClone(docLayerModel, dataProvider, changer,
                ref mapping, ref animationSetToAnimationMapping, viewContext, currents);

            // UnTransformedPosition takes the intermediate clone's Position, and SourceModelGuid
            // keeps the GUID of the instance the copy came from.
            var newCloneInstance = new PatternedModelInstanceDm()
            {
                UnTransformedPosition = ((IPositionableDataModel)docLayerInstance).Position,
                SourceModelGuid = ((IBaseDataModel)docLayerModel).Guid
            };

            //Copy over most properties to the new instance.
            foreach (var pi in docLayerInstance.GetType().GetProperties())
            {
                // When the clone has no ImportSettings, the import-related properties are skipped;
                // for example, ImportFilePath and AutomaticallyReimportFile keep the new
                // instance's defaults.
                if ((docLayerInstance.ImportSettings == null) && ((pi.Name.Equals("ImportFilePath"))
                                                                  || pi.Name.Equals("AutomaticallyReimportFile")
                                                                  || pi.Name.Equals("DataModelImportTimeStamp")
                                                                  || pi.Name.Equals("DataProvider")))
                {
                    continue;
                }
                // DataProvider is never copied, whether or not ImportSettings is null.
                if (!pi.Name.Equals("DataProvider"))
                {
                    // With ignoreVisibility true, which is the default, Active and
                    // ShowInEnvironmentPassesOnly keep the new instance's defaults.
                    if (ignoreVisibility && (pi.Name.Equals("Active") || pi.Name.Equals("ShowInEnvironmentPassesOnly")))
                    {
                        continue;
                    }



                    // A property with no public getter copies null, and the ?. call skips a target
                    // property with no public setter. First throws InvalidOperationException if
                    // the patterned type has no property of that name.
                    var propertyValue = pi.GetGetMethod()?.Invoke(docLayerInstance, null);
                    newCloneInstance.GetType().GetProperties().First(p => p.Name.Equals(pi.Name))
                        .GetSetMethod()?.Invoke(newCloneInstance, new object[] { propertyValue });
                }

            }

            foreach (IPartInstanceDataModel partInstance in (IEnumerable<IPartInstanceDataModel>)docLayerInstance.Parts)
            {
                // Animations are first copied into a list so the part's collection is not changed
                // while it is being enumerated.
                var animationsToRemove = new List<IAnimationDataModel>(((IAnimatableDataModel)partInstance).Animations);
                foreach (var animation in animationsToRemove)
                {
                    ((ICollection<IAnimationDataModel>)((IAnimatableDataModel)partInstance).Animations).Remove(animation);
                }


                ((PartInstanceDataModel)partInstance).Model = newCloneInstance;
                // Only parts whose parent was the intermediate clone are reparented to the new
                // instance; parts with any other parent keep it.
                if (((IPositionableDataModel)partInstance).Parent == docLayerInstance)
                {
                    ((PositionableDataModel)(PartInstanceDataModel)partInstance).Parent = newCloneInstance;
                }

                ((ICollection<IPartInstanceDataModel>)newCloneInstance.Parts).Add(partInstance);
            }

            // Path points move to the new instance as the same objects, not copies.
            foreach (IPhysicsPointDataModel pathPoint in (IEnumerable<IPhysicsPointDataModel>)docLayerInstance.PathPoints)
            {
                ((ICollection<IPhysicsPointDataModel>)newCloneInstance.PathPoints).Add(pathPoint);
            }

           

            return newCloneInstance;
        }
    }
}
