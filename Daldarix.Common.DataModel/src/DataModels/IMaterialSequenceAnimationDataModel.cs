/*
 * An animation whose sequence data looks up inventory material data models by time.
 */
using System.Reflection;

namespace Daldarix.Common.DataModel.DataModels
{
    [Obfuscation(Exclude = true)]
    public interface IMaterialSequenceAnimationDataModel : IAnimationDataModel
    {
        ISequenceAnimationData<IInventoryMaterialDataModel> SequenceAnimationData { get; }
    }
}
