/*
 * Serializable records that pair a part, model or cut-plane data model with the settings one
 * configuration applies to it: visibility and opacity, shadow catcher values, a material, or an
 * active flag. Unless set, DoConfigureVisibility, DoConfigureMaterial, ShadowCatcherEnabled and
 * Active start as false, ShadowCatcherRoughness starts at 0, and the other values keep their type
 * defaults.
 */
using System;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;

namespace Daldarix.Common.DataModel.DataModels.Interfaces
{
    [Serializable]
    public class ConfigurationDataModelPartRecord
    {

        public IPartInstanceDataModel PartDataModel { get; set; }

        public bool DoConfigureVisibility { get; set; } = false;
        public bool Visible { get; set; }
        public float VisibleOpacity { get; set; }


        public bool ShadowCatcherEnabled { get; set; } = false;
        public float ShadowCatcherIntensity { get; set; }
        public float ShadowCatcherReflection { get; set; }
        public float ShadowCatcherRoughness { get; set; } = 0.0f;

        public bool DoConfigureMaterial { get; set; } = false;
        public IInventoryMaterialDataModel PartMaterial { get; set; }
    }

    [Serializable]
    public class ConfigurationDataModelModelRecord {

        public IModelInstanceDataModel ModelDataModel { get; set; }

        public bool Visible { get; set; }
        public float VisibleOpacity { get; set; }
    }

    [Serializable]
    public class ConfigurationDataModelCutPlaneRecord
    {
        public ICutPlaneDataModel CutPlaneDataModel { get; set; }

        public bool Active { get; set; } = false;
    }
}
