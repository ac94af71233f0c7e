/*
 * Declares the shell-level context contract for the offline renderer, combining eleven base
 * context interfaces. It adds a document factory and progress and temp-directory services.
 * CreateDocumentContext starts the chain of contexts: shells create document contexts, and
 * document contexts create view contexts.
 */
using System.Reflection;
using Daldarix.Common.AppFramework.Contexts;
using Daldarix.Common.Asset.Asset;
using Daldarix.Common.DataModel.Contexts;
using Daldarix.Common.Image;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Project.Contexts;
using Daldarix.Common.Base.General;
using Daldarix.Common.Import.Manage;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.ObjectPanarchy.Panarchy.Attributes;
using Daldarix.Raytrace.RendererApi.Mapper.Contexts;
using Daldarix.Common.Interfaces.Threading;
using Daldarix.Rendering.ApplicationLayer.Contexts;
using Daldarix.LorbeTra.Drawing;
using Daldarix.Rendering.OfflineRendererApplication.Mocks;
using Daldarix.LorbeTra.Drawing.Shell;
using System.Drawing;
using Daldarix.Common.Import.Contexts;

namespace Daldarix.Rendering.OfflineRendererApplication.Manage
{
    [Obfuscation(Exclude = true)]
    public interface IOfflineRendererShellContext :
        IAppFrameworkContext,
        IDataModelContext,
        IProjectContext,
        IAssetContext,
        Daldarix.Common.Image.IImageShellContext,
        IRendererMapperContext,
        IImportContext,
        IHyperImportContext,
        IDrawingBaseContext,
        IMiscPluginContext,
        IShellBaseContext
    {
        /// <summary>
        /// Returns the base document interface, while Implementation carries
        /// IOfflineRendererDocumentContext, so document contexts built here follow that contract.
        /// </summary>
        [Implementation(typeof(IOfflineRendererDocumentContext))]
        IDocumentBaseContext CreateDocumentContext();

        /// <summary>
        /// Marked Build(CreationRules.Never), the opposite of the Always rule used on the animation
        /// playback members of the document context.
        /// </summary>
        [Build(CreationRules.Never)]
        [Implementation(typeof(Daldarix.Rendering.OfflineRendererApplication.Mocks.MockProgressManager))]
        IProgressManager ProgressManager { get; }
        
        [Implementation(typeof(TempDirectoryManager))]
        ITempDirectoryManager TempDirectoryManager { get; }
    }
}
