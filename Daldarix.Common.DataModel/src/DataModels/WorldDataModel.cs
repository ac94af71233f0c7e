/*
 * World data model holding cameras, scenes, model sets and animation sets. Each has an add-only
 * method and an observable read view. DataReferences reports the contents of all four lists as
 * child data models, and Clone gives the copy its own cloned lists.
 */
using System;
 using System.Collections.Generic;
using System.Reflection;
using Daldarix.Common.DataModel.Base;
using Daldarix.Common.DataModel.DataModels.Interfaces;

namespace Daldarix.Common.DataModel.DataModels
{
    [Serializable]
    [Obfuscation(Exclude = true)]
    public class WorldDataModel : BaseDataModel, IWorldDataModel
    {
        #region Private fields

        /// <summary>
        /// The fields are not readonly because Clone reassigns them on the copy.
        /// </summary>
        private ObservableList<ICameraDataModel> cameras = new ObservableList<ICameraDataModel>();
        private ObservableList<ISceneDataModel> scenes = new ObservableList<ISceneDataModel>();
        private ObservableList<IModelSetDataModel> modelSets = new ObservableList<IModelSetDataModel>();
        private ObservableList<IAnimationSetDataModel> animationSets = new ObservableList<IAnimationSetDataModel>();
        
        #endregion

        #region Public properties

        /// <summary>
        /// Callers get the list through the IObservableEnumerable interface, so additions go
        /// through AddCamera; the other three lists work the same way.
        /// </summary>
        public IObservableEnumerable<ICameraDataModel> Cameras { get { return cameras; } }

        public void AddCamera(ICameraDataModel camera)
        {
            cameras.Add(camera);
        }

        public IObservableEnumerable<ISceneDataModel> Scenes { get { return scenes; } }

        public void AddScene(ISceneDataModel scene)
        {
            scenes.Add(scene);
        }

        public IObservableEnumerable<IModelSetDataModel> ModelSets { get { return modelSets; } }

        public void AddModelSet(IModelSetDataModel modelSet)
        {
            modelSets.Add(modelSet);
        }

        public IObservableEnumerable<IAnimationSetDataModel> AnimationSets { get { return animationSets; } }

        public void AddAnimationSet(IAnimationSetDataModel animationSet)
        {
            animationSets.Add(animationSet);
        }
        

        #endregion

        #region IBaseDataModel excess

        /// <summary>
        /// Yields lazily in this order: cameras, scenes, model sets, animation sets. A world with
        /// empty lists yields nothing.
        /// </summary>
        public override IEnumerable<IBaseDataModel> DataReferences
        {
            get
            {
                foreach (var x in Cameras)
                    yield return x;
                foreach (var x in Scenes)
                    yield return x;
                foreach (var x in ModelSets)
                    yield return x;
                foreach (var x in AnimationSets)
                    yield return x;
            }
        }

        /// <summary>
        /// Each of the four list fields on the copy is replaced by the Clone() of this instance's
        /// list, after base.Clone has produced the copy.
        /// </summary>
        public override object Clone(bool replaceGuid)
        {
            var result = (WorldDataModel)base.Clone(replaceGuid);
            result.cameras = (ObservableList<ICameraDataModel>)cameras.Clone();
            result.scenes = (ObservableList<ISceneDataModel>)scenes.Clone();
            result.modelSets = (ObservableList<IModelSetDataModel>)modelSets.Clone();
            result.animationSets = (ObservableList<IAnimationSetDataModel>)animationSets.Clone();
            return result;
        }
        

        #endregion
    }
}
