namespace Daldarix.Raytrace.Neuray.Mapper.Interfaces
{
    using System.Reflection;

    /// <summary>
    /// The names of the scene a view renders, and the camera and environment mappers of that scene.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface ISceneSetupNamesSource
    {
        string SceneName { get; }

        string OptionsName { get; }

        ICameraMapper CurrentCameraMapper { get; }

        IEnvironmentMapper CurrentEnvironmentMapper { get; }
    }
}
