/*
 * Read-only view of the current item of each data model kind, with eleven getters from world
 * through animation to configuration. IWriteableCurrents re-declares every one of them with a
 * setter and adds a change event, so code that only reads currents can depend on this narrower
 * interface.
 */
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using System.Reflection;

namespace Daldarix.Common.DataModel.Currents
{
    [Obfuscation(Exclude = true)]
    public interface ISimpleCurrents
    {
        IWorldDataModel CurrentWorld { get; }
        IModelSetDataModel CurrentModelSet { get; }
        ICameraDataModel CurrentCamera { get; }
        ISceneDataModel CurrentScene { get; }
        ILightSetDataModel CurrentLightSet { get; }
        IBackgroundDataModel CurrentBackground { get; }
        IForegroundPlateDataModel CurrentForegroundPlate { get; }
        IBackgroundPlateDataModel CurrentBackgroundPlate { get; }
        IAnimationSetDataModel CurrentAnimationSet { get; }
        IAnimationDataModel CurrentAnimation { get; }
        IConfigurationDataModel CurrentConfiguration { get; }
    }
}
