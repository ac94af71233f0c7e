/*
 * Names the three background modes: image, physical sky and sunlight.
 */
namespace Daldarix.Common.Project.Base
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public enum BackgroundMode
    {
        ImageMode,
        PhysicalSkyMode,
        Sunlight
    }
}
