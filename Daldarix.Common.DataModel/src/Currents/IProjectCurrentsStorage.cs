/*
 * Pairs a stream loader and saver with a storage contract that holds one Guid per kind of current
 * item. CopyFromProjectCurrents fills those Guids from an ISimpleCurrents, and FetchCurrents takes
 * a project data model and returns an ISimpleCurrents, so storage sits between live currents and a
 * stream.
 */
using Daldarix.ObjectPanarchy.Panarchy.Attributes;
using System;
using System.Reflection;
using IO = System.IO;

namespace Daldarix.Common.DataModel.Currents
{
    [Obfuscation(Exclude = true)]
    public interface IProjectCurrentsLoadSave
    {
        IProjectCurrentsStorage LoadProjectCurrentsStorage(IO.Stream stream);
        void SaveProjectCurrentsStorage(IProjectCurrentsStorage projectCurrentsStorage, IO.Stream stream);
    }

    [Obfuscation(Exclude = true)]
    public interface IProjectCurrentsStorage
    {
        /// <summary>
        /// Each Guid here matches one current in ISimpleCurrents, but CurrentConfiguration has no
        /// Guid, so it is not carried by this storage.
        /// </summary>
        Guid World { get; set; }
        Guid ModelSet { get; set; }
        Guid Camera { get; set; }
        Guid Scene { get; set; }
        Guid LightSet { get; set; }
        Guid Background { get; set; }
        Guid BackgroundPlate { get; set; }
        Guid ForegroundPlate { get; set; }
        Guid AnimationSet { get; set; }
        Guid Animation { get; set; }

        void CopyFromProjectCurrents(ISimpleCurrents projectCurrents);
        ISimpleCurrents FetchCurrents(DataModels.Interfaces.IProjectDataModel projectDataModel);
    }
}
