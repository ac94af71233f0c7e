/*
 * A smart combo box item for a place, holding a latitude/longitude and an IANA-style time zone id,
 * with change notification.
 */
using Daldarix.Common.Base.Types;
using System.ComponentModel;
using Daldarix.Common.Interfaces.Controls;

namespace Daldarix.Common.Interfaces.ViewModels
{
    public interface ILocationInfoViewModel : ISmartComboBoxItem, INotifyPropertyChanged
    {
        LatitudeLongitude Location { get; set; }
        string TimeZoneId { get; set; } //ex "America/Los_Angeles"
    }
}
