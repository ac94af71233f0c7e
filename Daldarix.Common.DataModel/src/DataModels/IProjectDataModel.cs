/*
 * Defines the read-only view of a project: its inventory, its observable worlds, configurations
 * and render profiles, and project-wide render flags. It also raises property changes and can be
 * cloned.
 */
using System.ComponentModel;
using System.Reflection;
using Daldarix.Common.DataModel.Base;
using Daldarix.Common.DataModel.DataModels.Interfaces;

namespace Daldarix.Common.DataModel.DataModels
{
	public interface ICloneableWithGuids
	{
		/// <summary>
		///     Gets a deep copy of this object.
		/// </summary>
		object Clone(bool replaceGuid);
	}

	[Obfuscation(Exclude = true)]
	public interface IProjectDataModel : IBaseDataModel, INotifyPropertyChanged, ICloneableWithGuids
	{
		IInventoryDataModel Inventory { get; }
		/// <summary>
		/// Typed as IObservableEnumerable so listeners receive adds and removals together with
		/// their ChangeType.
		/// </summary>
		IObservableEnumerable<IWorldDataModel> Worlds { get; }
		IObservableEnumerable<IConfigurationDataModel> Configurations { get; }
		IObservableEnumerable<IRenderProfile> RenderProfiles { get; }
		string LastExportedHypershotFile { get; }
		bool EnableCausticSampling { get; }
		bool EnableArchitecturalSampling { get; }
		bool EnableRefractBackplate { get; }
	}
}
