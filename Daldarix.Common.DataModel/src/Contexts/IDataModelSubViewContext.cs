/*
 * Declares two context interfaces whose properties hand out selection and current-item objects,
 * each property tagged with attributes from the Panarchy attribute namespace.
 * IDataModelViewContext extends IDataModelSubViewContext, so a view context carries every sub-view
 * property plus a deletion watcher and a currents initializer.
 */
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.Selections;
using Daldarix.Common.DataModel.Project;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.ObjectPanarchy.Panarchy.Attributes;
using Daldarix.Common.Interfaces.Selection;
using Daldarix.Common.DataModel.DataModels;
using System.Reflection;

namespace Daldarix.Common.DataModel.Contexts
{
    [Obfuscation(Exclude = true)]
    public interface IDataModelSubViewContext : IHierarchicalContext
    {
        /// <summary>
        /// One ProjectSelection instance carries three Provides tags, so it stands for ISelection,
        /// the generic ISelection over IBaseDataModel, and IProjectSelection at once.
        /// </summary>
        [Provides(typeof(ISelection))]
        [Provides(typeof(ISelection<IBaseDataModel>))]
        [Provides(typeof(IProjectSelection))]
        ProjectSelection ProjectSelection { get; }

        [Provides(typeof(IAnimationSelections))]
        AnimationSelection AnimationSelection { get; }

        [Provides(typeof(ISimpleCurrents))]
        [Provides(typeof(IProjectCurrents))]
        ProjectCurrents ProjectCurrents { get; }

        [Provides(typeof(IAnimationCurrents))]
        AnimationCurrents AnimationCurrents { get; }
    }

    [Obfuscation(Exclude = true)]
    public interface IDataModelViewContext : IDataModelSubViewContext
    {
        /// <summary>
        /// Only the two members of the view context carry Build(CreationRules.TopMost); the
        /// sub-view members have Provides tags alone.
        /// </summary>
        [Build(CreationRules.TopMost)]
        [Provides(typeof(IDeletionWatcher))]
        DeletionWatcher DeletionWatcher { get; }

        [Build(CreationRules.TopMost)]
        CurrentsInitializer CurrentsInitializer { get; }
    }
}
