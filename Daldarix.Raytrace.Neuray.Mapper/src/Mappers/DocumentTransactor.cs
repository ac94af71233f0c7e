/*
 * Gives the document its own transactor type and interface, with all transaction counting and
 * commit behaviour inherited unchanged from Transactor.
 */
using System.Reflection;

using Daldarix.Raytrace.Neuray.Mapper.Interfaces;

namespace Daldarix.Raytrace.Neuray.Mapper.Mappers
{
    public interface IDocumentTransactor : ITransactor
    {
    }

    [Obfuscation(Exclude = true)]
    public class DocumentTransactor : Transactor, IDocumentTransactor
    {
        public DocumentTransactor(INeurayProvider neurayProvider)
            : base(neurayProvider)
        {

        }
    }
}
