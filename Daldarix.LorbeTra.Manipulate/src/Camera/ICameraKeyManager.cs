using System.Reflection;
using Daldarix.LorbeTra.Manipulate.Background;

namespace Daldarix.LorbeTra.Manipulate.Camera
{
    /// <summary>
    /// Sets the camera actors the mouse buttons and wheel drive from the keys held.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface ICameraKeyManager
    {
        CameraActors CameraActors { get; }
        BackgroundActors BackgroundActors { get; }
    }
}
