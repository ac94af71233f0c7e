using System.Reflection;

namespace Daldarix.LorbeTra.Manipulate.Manage
{
    /// <summary>
    /// Queues a redraw when the modes or the drawing settings change.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IFrameQueuer
    {
    }
}
