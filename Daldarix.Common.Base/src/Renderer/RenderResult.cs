/*
 * Outcome of a render step; Continue is 0 and the rest follow in order.
 */
using System.Reflection;

namespace Daldarix.Common.Base.Renderer
{
    [Obfuscation(Exclude = true)]
    public enum RenderResult
    {
        Continue = 0,
        Complete,
        Cancelled,
        Error
    }
}
