/*
 * Root of a project document, reached through IDataProvider.Project. It holds the inventory,
 * worlds, configurations, render profiles and render jobs, a string naming the last exported file,
 * and three sampling and backplate toggles.
 */
using System.Reflection;
using Daldarix.Common.Interfaces;
using Daldarix.Common.DataModel.Base;
using Daldarix.Common.DataModel.RenderJob;

namespace Daldarix.Common.DataModel.DataModels.Interfaces
{
    [Obfuscation(Exclude = true)]
    public interface IProjectDataModel : IBaseDataModel, ICloneableWithGuids
    {
        IInventoryDataModel Inventory { get; }

        IObservableEnumerable<IWorldDataModel> Worlds { get; }

        IObservableEnumerable<IConfigurationDataModel> Configurations { get; }

        IObservableEnumerable<IRenderProfile> RenderProfiles { get; }

        IObservableEnumerable<IRenderJobDm> RenderJobs { get; }

        string LastExportedHypershotFile { get; }

        bool EnableCausticSampling { get; }

        bool EnableArchitecturalSampling { get; }

        bool EnableRefractBackplate { get; }
    }
}
