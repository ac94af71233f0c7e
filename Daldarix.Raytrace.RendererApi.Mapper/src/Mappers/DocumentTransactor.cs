/*
 * Supplies a document transactor that adds nothing to the Transactor base, passing the renderer
 * API provider straight to its constructor.
 */
namespace Daldarix.Raytrace.RendererApi.Mapper.Mappers
{
    using System.Reflection;
    using Interfaces;

    [Obfuscation(Exclude = true)]
    public class DocumentTransactor : Transactor, IDocumentTransactor
    {
        public DocumentTransactor(IRendererApiProvider rendererApiProvider)
            : base(rendererApiProvider)
        {

        }


    }
}
