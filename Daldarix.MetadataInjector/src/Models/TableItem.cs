/*
 * Wraps one table row value and raises PropertyChanged when Data is replaced. TableAtom uses this
 * event to mark itself dirty.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Daldarix.MetadataInjector.Models
{
    public class TableItem<T> : INotifyPropertyChanged
    {
        private T _data;

        public T Data
        {
            get => _data;
            set
            {
                // Assigning an equal value raises no event. Changes made inside a reference-type
                // row object do not go through this setter.
                if (Equals(value, _data)) return;
                _data = value;
                OnPropertyChanged(nameof(Data));
            }
        }

        public TableItem(T data)
        {
            Data = data;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public override string ToString()
        {
            // Throws if Data is null.
            return Data.ToString();
        }
    }
}
