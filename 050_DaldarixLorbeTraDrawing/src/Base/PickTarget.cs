using System.Reflection;

namespace Daldarix.LorbeTra.Drawing.Base
{
    /// <summary>
    /// Colors used in pick target (the colors equate to entity type) <para />
    /// </summary>
    [Obfuscation(Exclude=true)]
    public enum PickTarget { None = 0, DrawingData = 1, ModelInstance = 2, Material = 5, PartInstance = 9, AnimationPathControlPoint = 11, PartGroup = 12, PartFace = 13 }
}
