/*
 * Declares the shell-level context of the rendering application. It gathers many feature contexts
 * by inheritance and adds the shell's own members, and the container resolves each member from its
 * attributes. The Parent attribute places this context under IMainBootstrapContext. Document
 * contexts come from the two Create methods. Shell services such as progress, file dialogs and
 * plugin paths are read-only properties.
 */
using System.Reflection;
using Daldarix.Cloud.Common;
using Daldarix.Common;
using Daldarix.Common.AppFramework.Contexts;
using Daldarix.Common.AppFramework.Environment;
using Daldarix.Common.Asset.Asset;
using Daldarix.Common.Base.TypeConverters;
using Daldarix.Common.DataModel.Contexts;
using Daldarix.Common.Graphics;
using Daldarix.Common.Import.Contexts;
using Daldarix.Common.Import.Manage;
using Daldarix.Common.Image;
using Daldarix.Common.Interaction.Contexts;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.Common.Interfaces.Plugins;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.UI;
using Daldarix.Common.Interfaces.ViewModels;
using Daldarix.Common.Licensing.LicensingSolidworks;
using Daldarix.Common.PlugIns;
using Daldarix.Common.Project.Contexts;
using Daldarix.ObjectPanarchy.Panarchy.Attributes;
using Daldarix.Presentation.BasicControls;
using Daldarix.Raytrace.Neuray.Viewer.Contexts;
using Daldarix.Raytrace.RendererApi.Mapper.Contexts;
using Daldarix.Rendering.ApplicationLayer.Contexts;
using Daldarix.Rendering.ApplicationLayer.Controllers;
using Daldarix.Rendering.ApplicationLayer.LongJobs;
using Daldarix.Rendering.ApplicationLayer.RasterRender;
using Daldarix.Rendering.ApplicationLayer.RenderOutput;
using Daldarix.Rendering.ApplicationLayer.ViewModels;
using Daldarix.LorbeTra.Clipboard.Contexts;
using Daldarix.LorbeTra.Drawing.Shell;
using Daldarix.LorbeTra.ProjectDrawing.Interfaces;

namespace Daldarix.Rendering.ApplicationLayer.Contexts;

/// <summary>
/// The base list joins data model, project, asset, image, engine, mapper, import, drawing,
/// clipboard, interaction and export contexts, so their members are all reachable through one shell
/// context. IExportContext is written with its full namespace.
/// </summary>
[Obfuscation(Exclude = true)]
[Parent(typeof(IMainBootstrapContext))]
public interface IMainShellContext : IShellBaseContext,
    IAppFrameworkContext,
    IDataModelContext,
    IProjectContext,
    IAssetContext,
    IImageShellContext,
    INeurayContext,
    IRendererMapperContext,
    IImportContext,
    IHyperImportContext,
    IDrawingBaseContext,
    IProjectDrawingContext, INeurayManipulateContext, IClipboardContext, IInteractionContext, Daldarix.LorbeTra.Export.Contexts.IExportContext
{
    /// <summary>
    /// The return type is the base document context. Implementation names IMainDocumentContext,
    /// which is itself an interface, as what the container supplies.
    /// </summary>
    [Implementation(typeof (IMainDocumentContext))]
    IDocumentBaseContext CreateDocumentContext ();

    /// <summary>
    /// Same pattern for scratch documents, with IScratchDocumentContext named in Implementation.
    /// </summary>
    [Implementation(typeof(IScratchDocumentContext))]
    IScratchDocumentBaseContext CreateScratchDocumentContext();

    [Implementation(typeof(FileDialogManager))]
    IFileDialogManager FileDialogManager { get; }

    [Implementation(typeof(HyperPluginPathProvider))]
    IPluginPathProvider PluginPathProvider { get; }

    /// <summary>
    /// This is the only shell member that pairs a creation rule with an Implementation type. The
    /// other shell properties have no creation rule.
    /// </summary>
    [Build(CreationRules.Single), Implementation(typeof(ProgressManager))]
    IProgressManager ProgressManager { get; }

    /// <summary>
    /// Declared as the concrete type with no Implementation attribute. The two Provides attributes
    /// list the write and read editing-state interfaces for this one member.
    /// </summary>
    [Provides (typeof (IInterfaceEditingStateWrite)), Provides (typeof (IInterfaceEditingState))]
    InterfaceEditingState InterfaceEditingState { get; }

    [Implementation(typeof (LibraryFileTypesProvider))]
    ILibraryFileTypesProvider LibraryFileTypesProvider { get; }

    /// <summary>
    /// This member has no Implementation or Build attribute, so the container resolves the concrete
    /// SylerixLicenseController type directly.
    /// </summary>
    SylerixLicenseController SylerixLicenseController { get; }
}
