using System.Reflection;

namespace Daldarix.Common.DataModel.DataModels
{
    /// <summary>
    /// A model instance placed in a scene as a prop.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IPropInstanceDataModel : IModelInstanceDataModel
    {
    }
}
