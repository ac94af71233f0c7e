using System.Reflection;

namespace Daldarix.Rendering.ApplicationLayer.Contexts;

/// <summary>
/// The manipulation part of the shell context; its services live per document
/// (INeurayManipulateDocumentContext) and per view (INeurayManipulateViewContext).
/// </summary>
[Obfuscation(Exclude = true)]
public interface INeurayManipulateContext
{
}
