using System.Reflection;

namespace Daldarix.Common.DataModel.DataModels
{
    /// <summary>
    /// A point of a model's physics path.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IPhysicsPointDataModel : IPositionableDataModel
    {
    }
}
