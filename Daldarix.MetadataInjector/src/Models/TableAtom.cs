/*
 * Base for versioned atoms that hold a 32-bit entry count followed by fixed-layout rows.
 * Subclasses parse rows through ParseEntryData and AddEntry, wrapping the calls in BeginInit and
 * EndInit. Rows sit in an observable collection exposed read-only. Any later change to the list or
 * to a row's Data sets IsDirty, while parsing itself does not.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Text;
using Daldarix.MetadataInjector.ExtensionMethods;
using Daldarix.MetadataInjector.Exceptions;

namespace Daldarix.MetadataInjector.Models
{
    public abstract class TableAtom<T> : VersionedAtom
    {
        private bool _isInitializing;
        private readonly ObservableCollection<TableItem<T>> _entries;
        private readonly ReadOnlyObservableCollection<TableItem<T>> _readOnlyEntries;
        protected abstract void ParseEntryData(byte[] data);

        protected TableAtom(RawAtom parent, string name) : base(parent, name)
        {
            _entries = new ObservableCollection<TableItem<T>>();
            // Adding or removing rows raises CollectionChanged, which marks the atom dirty unless
            // it is initializing.
            _entries.CollectionChanged += MarkAsDirty;
            _readOnlyEntries = new ReadOnlyObservableCollection<TableItem<T>>(_entries);
        }

        protected void BeginInit()
        {
            _isInitializing = true;
        }

        protected void EndInit()
        {
            _isInitializing = false;
        }

        public uint NumberOfEntries { get; set; }

        public ReadOnlyCollection<TableItem<T>> Entries => _readOnlyEntries;

        /// <summary>
        /// Entries is read-only, so rows must be added and removed here. This keeps the
        /// PropertyChanged handler attached while a row is in the list.
        /// </summary>
        public void AddEntry(TableItem<T> item)
        {
            item.PropertyChanged += MarkAsDirty;
            _entries.Add(item);
        }

        public void RemoveEntry(TableItem<T> item)
        {
            item.PropertyChanged -= MarkAsDirty;
            _entries.Remove(item);
        }

        private void MarkAsDirty(object sender, EventArgs e)
        {
            // The flag set by BeginInit keeps parsing from marking a freshly read atom as dirty.
            if (!_isInitializing)
                IsDirty = true;
        }
        
        protected override void ProcessInternalData(byte[] data)
        {
            var idx = 0;
            NumberOfEntries = data.ReadUInt32(ref idx);
            var newData = data.SubArray(idx);
            // With nothing after the count, no rows are parsed, which is consistent only with a
            // count of zero.
            if (newData.Length != 0)
            {
                ParseEntryData(newData);
            }
            // The declared count must equal the rows parsed. For example, a count of 3 with 16
            // bytes of 8-byte rows gives 2 rows and throws.
            if (Entries.Count != NumberOfEntries)
            {
                throw new MetadataNodeCountException(Name, NumberOfEntries, Entries.Count);
            }
        }

        protected override void AppendInternalDisplayData(StringBuilder sb)
        {
            sb.AppendLine($"{"Number of Entries:",-20}{NumberOfEntries}");
            sb.AppendLine($"{"Entries:"}");
            GenerateEntriesDisplayData(sb);
        }

        protected virtual void GenerateEntriesDisplayData(StringBuilder sb) {}
    }
}
