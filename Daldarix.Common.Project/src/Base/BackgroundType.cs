/*
 * Names the background kinds: sphere, gumdrop, image or plain color.
 */
namespace Daldarix.Common.Project.Base
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public enum BackgroundType
    {
        Sphere,
        Gumdrop,
        Image,
        Color
    }
}
