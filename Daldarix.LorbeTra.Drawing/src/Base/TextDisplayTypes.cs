using System.Reflection;
using Daldarix.Common.Base.Types;

namespace Daldarix.LorbeTra.Drawing.Base
{
    /// <summary>
    /// Represents how text is displayed in a particular pass/context and is used in combination with a per-context <see cref="IFonter"/>
    /// </summary>
    [Obfuscation(Exclude=true)]
    public enum TextDisplayTypes { Point2D, Rectangle2D, World, None }
}
