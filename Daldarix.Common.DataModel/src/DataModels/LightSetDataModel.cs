/*
 * Keeps an observable list of light data models that AddLight and ClearLights change, exposes it
 * read-only through Lights and reports the same list as the model's data references.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using Daldarix.Common.DataModel.Base;

namespace Daldarix.Common.DataModel.DataModels
{
    [Serializable]
#pragma warning disable 618
    [Obfuscation(Exclude = true)]
#pragma warning restore 618
    public class LightSetDataModel : BaseDataModel, ILightSetDataModel
    {
        private ObservableList<ILightDataModel> lights = new ObservableList<ILightDataModel>();
        public IObservableEnumerable<ILightDataModel> Lights
        {
            get
            {
                return lights;
            }
        }

        public void AddLight(ILightDataModel light)
        {
            lights.Add(light);
        }

        public void ClearLights()
        {
            lights.Clear();
        }

        public override IEnumerable<IBaseDataModel> DataReferences
        {
            get
            {
                return Lights;
            }
        }

        public override object Clone(bool replaceGuid)
        {
            var result = (LightSetDataModel) base.Clone(replaceGuid);
            // Replaces the list the copy received from base.Clone with a clone of this one, so the
            // two models do not share one list object.
            result.lights = (ObservableList<ILightDataModel>) lights.Clone();
            return result;
        }
    }
}
