/*
 * Scene data model holding props, backgrounds, light sets, foreground plates and background
 * plates. Each has an add-only method and an observable read view. DataReferences reports all five
 * lists' contents as child data models in a fixed order, and Clone gives the copy its own cloned
 * list for each.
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
    public class SceneDataModel : BaseDataModel, ISceneDataModel
    {
        #region Private fields

        /// <summary>
        /// The fields are not readonly because Clone reassigns all five on the copy.
        /// </summary>
        private ObservableList<IPropInstanceDataModel> props = new ObservableList<IPropInstanceDataModel>();
        private ObservableList<IBackgroundDataModel> backgrounds = new ObservableList<IBackgroundDataModel>();
        private ObservableList<ILightSetDataModel> lightSets = new ObservableList<ILightSetDataModel>();
        private ObservableList<IForegroundPlateDataModel> foregroundPlates = new ObservableList<IForegroundPlateDataModel>();
        private ObservableList<IBackgroundPlateDataModel> backgroundPlates = new ObservableList<IBackgroundPlateDataModel>();
                
        #endregion

        #region Public properties

        public IObservableEnumerable<IPropInstanceDataModel> Props { get { return props; } }

        /// <summary>
        /// This overload takes a prop and adds it to Props, not Backgrounds. The compiler picks
        /// between the two AddBackground overloads by the argument's static type.
        /// </summary>
        public void AddBackground(IPropInstanceDataModel prop)
        {
            props.Add(prop);
        }

        public IObservableEnumerable<IBackgroundDataModel> Backgrounds { get { return backgrounds; } }

        public void AddBackground(IBackgroundDataModel background)
        {
            backgrounds.Add(background);
        }

        public IObservableEnumerable<ILightSetDataModel> LightSets { get { return lightSets; } }

        public void AddLightSet(ILightSetDataModel lightSet)
        {
            lightSets.Add(lightSet);
        }

        public IObservableEnumerable<IForegroundPlateDataModel> ForegroundPlates { get { return foregroundPlates; } }

        public void AddForegroundPlate(IForegroundPlateDataModel foregroundPlate)
        {
            foregroundPlates.Add(foregroundPlate);
        }

        public IObservableEnumerable<IBackgroundPlateDataModel> BackgroundPlates { get { return backgroundPlates; } }

        public void AddBackgroundPlate(IBackgroundPlateDataModel backgroundPlate)
        {
            backgroundPlates.Add(backgroundPlate);
        }
        #endregion

        #region IBaseDataModel excess
        /// <summary>
        /// Yields lazily in this order: props, backgrounds, background plates, foreground plates,
        /// light sets. This order differs from the field declaration order, and code that walks
        /// these references sees this order.
        /// </summary>
        public override IEnumerable<IBaseDataModel> DataReferences
        {
            get
            {
                foreach (var x in Props)
                    yield return x;
                foreach (var x in Backgrounds)
                    yield return x;
                foreach (var x in BackgroundPlates)
                    yield return x;
                foreach (var x in ForegroundPlates)
                    yield return x;
                foreach (var x in LightSets)
                    yield return x;
            }
        }

        /// <summary>
        /// Every list field on the copy is replaced by the Clone() of this instance's list. Leaving
        /// any one out would leave that field as base.Clone set it.
        /// </summary>
        public override object Clone(bool replaceGuid)
        {
            var result = (SceneDataModel)base.Clone(replaceGuid);
            result.props = (ObservableList<IPropInstanceDataModel>)props.Clone();
            result.backgrounds = (ObservableList<IBackgroundDataModel>)backgrounds.Clone();
            result.backgroundPlates = (ObservableList<IBackgroundPlateDataModel>)backgroundPlates.Clone();
            result.foregroundPlates = (ObservableList<IForegroundPlateDataModel>)foregroundPlates.Clone();
            result.lightSets = (ObservableList<ILightSetDataModel>)lightSets.Clone();

            return result;
        }

        #endregion
    }
}
