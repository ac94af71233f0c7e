/*
 * Describes a configuration. For each of model set, scene, background, background plate,
 * foreground plate and camera, it pairs a Configure flag with a data model of that kind. It adds a
 * Locked flag and record lists for parts, models and cut planes.
 */
namespace Daldarix.Common.DataModel.DataModels.Interfaces
{
    #region using

    using System.Collections.Generic;
    using System.Reflection;
    using Daldarix.Common.Interfaces;
    using Daldarix.Common.DataModel.Base;

    #endregion

    [Obfuscation(Exclude = true)]
    public interface IConfigurationDataModel : IBaseDataModel, ICloneableWithGuids
    {
        bool Locked { get; }

        bool ConfigureModelSet { get; }

        IModelSetDataModel ModelSetDataModel { get; }

        bool ConfigureScene { get; }

        ISceneDataModel SceneDataModel { get; }

        bool ConfigureBackground { get; }

        IBackgroundDataModel BackgroundDataModel { get; }

        bool ConfigureBackgroundPlate { get; }

        IBackgroundPlateDataModel BackgroundPlateDataModel { get; }

        bool ConfigureForegroundPlate { get; }

        IForegroundPlateDataModel ForegroundPlateDataModel { get; }

        bool ConfigureCamera { get; }

        ICameraDataModel CameraDataModel { get; }

        List<ConfigurationDataModelPartRecord> PartRecords { get; }

        List<ConfigurationDataModelModelRecord> ModelRecords { get; }

        List<ConfigurationDataModelCutPlaneRecord> CutPlaneRecords { get; }
    }
}
