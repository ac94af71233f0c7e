/*
 * Declares the per-view context contract, the one tied to
 * IOfflineRendererDocumentContext.CreateViewContext. IRenderExecutorExecutorContext is listed
 * directly and also arrives through IOfflineRenderingExecutorContext, which C# allows.
 */
using System.Reflection;
using Daldarix.Common.DataModel.Contexts;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.ObjectPanarchy.Panarchy.Attributes;
using Daldarix.Rendering.RenderExecutors.Context;

namespace Daldarix.Rendering.OfflineRendererApplication.Manage
{
    [Obfuscation(Exclude = true)]
    public interface IOfflineRendererViewContext :
        IViewBaseContext,
        IDataModelViewContext,
        IDataModelSubViewContext,
        IOfflineRenderingExecutorContext,
        IRenderExecutorExecutorContext
    {
        /// <summary>
        /// The only member added at view level, marked Build(CreationRules.Always), with the
        /// ConfigurationDataSynchronizer class carried by Implementation.
        /// </summary>
        [Build(CreationRules.Always)]
        [Implementation(typeof(ConfigurationDataSynchronizer))]
        IConfigurationDataSynchronizer ConfigurationDataSynchronizer { get; }
    }
}
