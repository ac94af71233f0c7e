/*
 * Declares picking at a WPF screen point. Pick returns a base data model chosen according to a
 * SelectingModes value. The other three methods return model or part instance data models
 * directly.
 */
#region

using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Interfaces.Framework;
// ReSharper restore RedundantUsingDirective

#endregion

// ReSharper restore StringLiteralTypo

namespace Daldarix.LorbeTra.Manipulate.Interfaces
{
    public interface IDrawControlPicker
    {
        IBaseDataModel Pick(System.Windows.Point position, SelectingModes selectingMode);

        IModelInstanceDataModel PickModel(System.Windows.Point position);
        IPartInstanceDataModel PickPart(System.Windows.Point position);
        IPartInstanceDataModel PickPartGroup(System.Windows.Point position);
    }
}
