/*
 * Holds a Month value for binding and raises PropertyChanged only when it is set to a different
 * value.
 */
using System.ComponentModel;
using System.Reflection;

using Daldarix.Common.Base.General;

namespace Daldarix.Presentation.BasicControls.ViewModels
{
    [Obfuscation(Exclude = true)]
    public class DateTimeMonthViewModel : INotifyPropertyChanged
    {
        private Month month;

        public DateTimeMonthViewModel(int month)
        {
            // The integer is cast without a range check, so values outside the enum's members are
            // kept as they are.
            this.month = (Month) month;
        }

        public DateTimeMonthViewModel(Month month)
        {
            this.month = month;
        }

        public Month Month
        {
            get { return month; }
            set
            {
                // An equal assignment returns early, so no change notification is raised.
                if (month == value)
                    return;

                month = value;
                PropertyChanged.RaiseThisPropertyChanged(this, "Month");
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}
