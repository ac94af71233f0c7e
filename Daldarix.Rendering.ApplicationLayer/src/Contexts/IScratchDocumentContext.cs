using System.Reflection;
using Daldarix.Common.Interfaces.Contexts;

namespace Daldarix.Rendering.ApplicationLayer.Contexts;

/// <summary>
/// The context the shell builds for a scratch document.
/// </summary>
[Obfuscation(Exclude = true)]
public interface IScratchDocumentContext : IScratchDocumentBaseContext
{
}
