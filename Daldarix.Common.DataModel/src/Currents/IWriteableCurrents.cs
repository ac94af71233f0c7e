/*
 * Writable form of ISimpleCurrents: each of its eleven properties is re-declared with new and a
 * setter, hiding the getter-only base member. CurrentsChanged carries CurrentsChangedEventArgs,
 * and MakeCurrent accepts any IBaseDataModel rather than one specific kind.
 */
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using System;
using System.Reflection;

namespace Daldarix.Common.DataModel.Currents
{
    [Obfuscation(Exclude = true)]
    public interface IWriteableCurrents : ISimpleCurrents
    {
        event EventHandler<CurrentsChangedEventArgs> CurrentsChanged;

        /// <summary>
        /// Because these use new, a caller holding ISimpleCurrents binds to the base getter while
        /// one holding IWriteableCurrents binds here; one public property with getter and setter in
        /// a class satisfies both.
        /// </summary>
        new IWorldDataModel CurrentWorld { get; set; }
        new IModelSetDataModel CurrentModelSet { get; set; }
        new ICameraDataModel CurrentCamera { get; set; }
        new ISceneDataModel CurrentScene { get; set; }
        new ILightSetDataModel CurrentLightSet { get; set; }
        new IBackgroundDataModel CurrentBackground { get; set; }
        new IForegroundPlateDataModel CurrentForegroundPlate { get; set; }
        new IBackgroundPlateDataModel CurrentBackgroundPlate { get; set; }
        new IAnimationSetDataModel CurrentAnimationSet { get; set; }
        new IAnimationDataModel CurrentAnimation { get; set; }
        new IConfigurationDataModel CurrentConfiguration { get; set; }

        void MakeCurrent(IBaseDataModel baseDataModel);
    }
}
