/*
 * Wraps a data model of type T as a selectable list item whose Name and ToString both come from
 * the model's Name, and whose selection flag sends a change notification each time it is set.
 */
using Daldarix.Common.Base.Types.Interfaces;
using Daldarix.Common.DataModel.DataModels;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels
{
    public class ProjectCleanerData<T> : BaseViewModel, ISelectable where T : IBaseDataModel
    {
        private readonly T data;
        private bool isSelected;

        public ProjectCleanerData(T data)
        {
            this.data = data;
            // default to every project as being selected
            this.IsSelected = true;
        }

        public string Name => this.data.Name;

        public bool IsSelected
        {
            get => this.isSelected;
            set
            {
                this.isSelected = value;
                // The notification fires even when the new value equals the old one, because there
                // is no equality check before raising it.
                this.RaiseThisPropertyChanged("IsSelected");
            }
        }

        public override string ToString()
        {
            return this.data.Name;
        }

        /// <summary>
        /// Gives code in the same assembly the wrapped model itself, for example to act on the
        /// items that are still selected.
        /// </summary>
        internal T Data => this.data;
    }
}
