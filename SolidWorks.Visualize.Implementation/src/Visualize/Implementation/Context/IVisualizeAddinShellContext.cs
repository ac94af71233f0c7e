/*
 * Describes the add-in's shell-level context as an interface whose parent is the bootstrap context
 * named in the Parent attribute, and which combines many framework context interfaces with add-in
 * members. It exposes user warnings, an asset importer, a progress manager and a method that
 * creates a document context.
 */
using System.Reflection;
using Daldarix.Common.AppFramework.Contexts;
using Daldarix.Common.Asset.Asset;
using Daldarix.Common.Import.Contexts;
using Daldarix.Common.Import.Manage;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.Common.Interfaces.Forms;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Image;
using Daldarix.Common.Import.Asset;
using Daldarix.Presentation.BasicControls.UserWarnings;
using Daldarix.Raytrace.RendererApi.Mapper.Contexts;
using Daldarix.Rendering.ApplicationLayer.Contexts;
using Daldarix.Rendering.ApplicationLayer.LongJobs;
using Daldarix.LorbeTra.Drawing.Shell;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.ObjectPanarchy.Panarchy.Attributes;
using Coordinate = Daldarix.ObjectPanarchy.Panarchy.Attributes.CreationRules;

namespace SolidWorks.Visualize.Implementation.Context
{
    [Obfuscation(Exclude = true)]
    [Parent(typeof(IVisualizeAddinBootstrapContext))]
    public interface IVisualizeAddinShellContext : IAppFrameworkContext, IDrawingBaseContext, IImageShellContext, IImportContext, IAssetContext, IHyperImportContext, IShellBaseContext, IRendererMapperContext, IMiscPluginContext
    {
        #region Properties
        [Implementation(typeof(UserWarningsManager))]
        IUserWarnings UserWarnings { get; }
        #endregion

        #region Methods
        /// <summary>
        /// The Implementation attribute here names the IMainDocumentContext interface, while the
        /// method returns the base type IDocumentBaseContext.
        /// </summary>
        [Implementation(typeof(IMainDocumentContext))]
        IDocumentBaseContext CreateDocumentContext();
        [Implementation(typeof(AssetImporter))]
        IAssetImporter AssetImporter { get; }
        /// <summary>
        /// Unlike the other members, ProgressManager is built with the AngularChildren creation
        /// rule, named through the Coordinate alias.
        /// </summary>
        [Build(Coordinate.AngularChildren)]
        [Implementation(typeof(ProgressManager))]
        IProgressManager ProgressManager { get; } 
        #endregion
    }
}
