/*
 * Holds a status message and a progress value for binding, and raises a property-changed
 * notification through the base class only when a setter receives a value different from the
 * stored one.
 */
using Daldarix.Presentation.BasicControls;
using System.Reflection;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels
{
    [Obfuscation(Exclude = true)]
    public class ProductMigrationViewModel : BaseViewModel
    {
        public string CurrentStatusMessage
        {
            get => currentStatusMessage;
            set
            {
                if (currentStatusMessage == value) return;
                currentStatusMessage = value;
                RaiseThisPropertyChanged(nameof(CurrentStatusMessage));
            }
        }
        private string currentStatusMessage = string.Empty;

        public float CurrentProgress
        {
            get => currentProgress;
            set
            {
                // Float comparison is exact, so any change, however small, raises a notification,
                // while assigning the same value stays silent.
                if (currentProgress == value) return;
                currentProgress = value;
                RaiseThisPropertyChanged(nameof(CurrentProgress));
            }
        }
        private float currentProgress = 0.0f;
    }
}
