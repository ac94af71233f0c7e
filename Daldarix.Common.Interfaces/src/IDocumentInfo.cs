/*
 * Exposes the current document name and an event raised when that name changes.
 */
using System.Reflection;

namespace Daldarix.Common.Interfaces
{
    [Obfuscation(Exclude = true)]
    public interface IDocumentInfo
    {
        string DocumentName { get; }
        event global::System.EventHandler DocumentNameChanged;
    }
}
