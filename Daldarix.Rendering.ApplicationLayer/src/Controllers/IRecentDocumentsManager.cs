/*
 * Declares a single call that records a file name as a recent document.
 */
using System.Reflection;

namespace Daldarix.Rendering.ApplicationLayer.Controllers
{
    [Obfuscation(Exclude = true)]
    public interface IRecentDocumentsManager
    {
        void NoteRecentDocument(string filename);
    }
}
