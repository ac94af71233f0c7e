/*
 * Declares the sub-view context on top of the data-model sub-view and raster view contexts, adding
 * a viewport text view model and a sub-viewport view model. Only ViewportTextViewModel carries a
 * creation rule.
 */
using System.Reflection;
using Daldarix.Common.DataModel.Contexts;
using Daldarix.ObjectPanarchy.Panarchy.Attributes;
using Daldarix.Raytrace.Neuray.Viewer.Contexts;
using Daldarix.Rendering.ApplicationLayer.Controllers;
using Daldarix.Rendering.ApplicationLayer.ViewModels;

namespace Daldarix.Rendering.ApplicationLayer.Contexts;

[Obfuscation(Exclude = true)]
public interface IMainSubViewContext : IDataModelSubViewContext, IRasterViewContext
{
    [Build(CreationRules.SingleInstancePerParent)]
    ViewportTextViewModel ViewportTextViewModel { get; }

    SubViewportViewModel SubViewportViewModel { get; }
}
