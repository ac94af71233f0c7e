/*
 * Extends IChanger with Reset and a property change whose undo recording is chosen per call by
 * enableUndo.
 */
using System.Reflection;
using Daldarix.Common.DataModel.DataModels;

namespace Daldarix.Common.DataModel.Manage
{
    [Obfuscation(Exclude = true)]
    public interface IAnimationChanger : IChanger
    {
        void Reset();

        void ChangeProperty<TYPE>(IBaseDataModel dataModel, string propertyName, TYPE newValue, bool enableUndo);
    }
}
