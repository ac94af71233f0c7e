/*
 * Lists seven light kinds, with implicit integer values running from Point at 0 to Cylinder at 6.
 */
namespace Daldarix.LorbeTra.Drawing.Shader.Base {
    using System.Reflection;

    [Obfuscation(Exclude = true)]
    public enum LightType {
        Point,
        Directional,
        Spot,
        EnvironmentSample,
        Rectangle,
        Disc,
        Cylinder
    }
}
