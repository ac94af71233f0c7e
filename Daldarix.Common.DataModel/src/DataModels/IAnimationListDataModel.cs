/*
 * Adds no members to IBaseDataModel; implementing it is all it asks.
 */
using System.Reflection;

namespace Daldarix.Common.DataModel.DataModels
{
    [Obfuscation(Exclude = true)]
    public interface IAnimationListDataModel : IBaseDataModel
    {
    }
}
