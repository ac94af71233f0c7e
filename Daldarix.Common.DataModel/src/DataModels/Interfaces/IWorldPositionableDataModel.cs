/*
 * Base for models placed in the world, with read-only flags for whether each can be moved, rotated
 * or scaled, is being simulated, or is locked.
 */
namespace Daldarix.Common.DataModel.DataModels.Interfaces
{
    using System.Reflection;
    using Daldarix.Common.Interfaces;

    [Obfuscation(Exclude = true)]
    public interface IWorldPositionableDataModel : IBaseDataModel, ICloneableWithGuids
    {
        bool IsMovable { get; }
        
        bool IsRotatable { get; }
        
        bool IsScalable { get; }
        
        bool IsBeingSimulated { get; }
        
        bool IsLocked { get; }
    }
}
