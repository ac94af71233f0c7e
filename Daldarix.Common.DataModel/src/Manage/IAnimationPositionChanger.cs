using System.Reflection;

namespace Daldarix.Common.DataModel.Manage
{
    /// <summary>
    /// Position changes applied to the animation data through the animation changer.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IAnimationPositionChanger : IPositionChanger
    {
    }
}
