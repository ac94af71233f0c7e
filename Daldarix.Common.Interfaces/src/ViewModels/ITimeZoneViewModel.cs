/*
 * Time zone picker: an observable list of AdjustedTimeZone entries, the selection and its
 * read-only id, a command to pick the current zone, and methods that rebuild the list for a date
 * or select a zone by id.
 */
using System;
using Daldarix.Common.Base.Types;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace Daldarix.Common.Interfaces.ViewModels
{
    [global::System.Reflection.Obfuscation(Exclude = true)]
    public interface ITimeZoneViewModel
    {
        ObservableCollection<AdjustedTimeZone> TimeZonesSource { get; }
        AdjustedTimeZone SelectedAdjustedTimeZone { get; set; }
        string SelectedTimeZoneId { get; }
        ICommand SetTimeZoneToCurrentCommand { get; }
        void UpdateTimeZonesSource(DateTime date);
        void SetTimeZoneById(string id);
    }
}
