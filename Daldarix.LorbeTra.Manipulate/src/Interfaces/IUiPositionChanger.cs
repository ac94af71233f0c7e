#region

using System.Reflection;
using Daldarix.Common.DataModel.Manage;
// ReSharper restore RedundantUsingDirective

#endregion

namespace Daldarix.LorbeTra.Manipulate.Interfaces
{
    /// <summary>
    /// Position changes made through the undoable UI changer.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IUiPositionChanger : IPositionChanger
    {
    }
}
