using System.Reflection;

namespace Daldarix.LorbeTra.Manipulate.Manage
{
    /// <summary>
    /// Keeps the current background plate and the current camera in step.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IBackgroundPlateCameraCurrentsSynchronizer
    {
    }
}
