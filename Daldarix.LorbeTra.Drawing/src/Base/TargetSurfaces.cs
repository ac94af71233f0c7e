using System.Reflection;

namespace Daldarix.LorbeTra.Drawing.Base
{
    /// <summary>
    /// Describes what surface a pass is rendered to.
    /// </summary>
    [Obfuscation(Exclude=true)]
    public enum TargetSurfaces { UseBackbuffer, TargetBackbuffer, UseProvided, UseProvidedCube, UseTemporary, UseTemporaryForBitmap, None, TargetCustom }
}
