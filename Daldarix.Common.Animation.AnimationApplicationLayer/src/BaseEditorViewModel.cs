/*
 * Base for editor view models that edit several data models of type T at once. A value is written
 * to every model through the shared UI changer, and a null value means there is nothing to apply.
 * When reading, a shared value is reported only if all models agree, and null otherwise, so an
 * editor can show a mixed state.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Daldarix.Common.Base.General;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.LorbeTra.Manipulate.Interfaces;

namespace Daldarix.Common.Animation.AnimationApplicationLayer.ViewModels
{
    [Obfuscation(Exclude = true)]
    public abstract class BaseEditorViewModel<T> : BindableObject where T : IBaseDataModel
    {
        private readonly IUiChanger _uiChanger;

        protected abstract void InitializeProperties();

        protected abstract void ResetAllProperties();

        protected IUiChanger UiChanger { get { return _uiChanger; } }

        protected BaseEditorViewModel(IUiChanger uiChanger)
        {
            _uiChanger = uiChanger;
        }

        protected void UpdateDataModelProperty<U>(IEnumerable<T> dataModels, string propertyName, U? newValue) where U : struct
        {
            // A null value leaves every model untouched.
            if (newValue == null)
            {
                return;
            }

            foreach (var dataModel in dataModels)
            {
                _uiChanger.ChangeProperty(dataModel, propertyName, newValue.Value);
            }
        }

        protected U? GetInitialPropertyValue<U>(IEnumerable<T> dataModels, U tmpValue, System.Func<T, U> selectFunc) where U : struct
        {
            // Example: selected values 2, 2, 3 with tmpValue 2 fail the check and give null. An
            // empty sequence passes All, so tmpValue is returned.
            if (!dataModels.Select(selectFunc).All(x => x.Equals(tmpValue)))
                return null;

            return tmpValue;
        }
    }
}
