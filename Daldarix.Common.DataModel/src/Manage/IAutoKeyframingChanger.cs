using System.Reflection;

namespace Daldarix.Common.DataModel.Manage
{
    /// <summary>
    /// A changer that records keyframes for animated properties as they are changed.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IAutoKeyframingChanger : IChanger
    {
    }
}
