/*
 * Extends IChanger with three generic ChangeProperty overloads that set a named property on a data
 * model to a new value. The overloads differ in whether they also take a nullable ChangeType
 * override, a generic parameter name, or both.
 */
#region

using System.Reflection;
using Daldarix.Common.Base;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.DataModels;
// ReSharper restore RedundantUsingDirective

#endregion

namespace Daldarix.LorbeTra.Manipulate.Interfaces
{
    [Obfuscation(Exclude = true)]
    public interface IUiChanger : Common.DataModel.Manage.IChanger
    {
        void ChangeProperty<T>(IBaseDataModel dataModel, string propertyName, T newValue, ChangeType? overrideChangeType, string genericParameterName);
        void ChangeProperty<T>(IBaseDataModel dataModel, string propertyName, T newValue, string genericParameterName);
        void ChangeProperty<T>(IBaseDataModel dataModel, string propertyName, T newValue, ChangeType? overrideChangeType);
    }
}
