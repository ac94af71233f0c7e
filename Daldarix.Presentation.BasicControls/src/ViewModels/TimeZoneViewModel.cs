/*
 * Keeps a list of time zones adjusted to a given day and tracks the selected one both as an object
 * and as an id string. Construction seeds the id from the local zone and fills the list for today.
 * UpdateTimeZonesSource refills only when the day of year changes, then reselects by the stored id
 * so the selection points into the refreshed list. Setting SelectedAdjustedTimeZone copies its id
 * into SelectedTimeZoneId, whose setter ignores null, so a failed lookup clears the object but
 * keeps the last id.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Daldarix.Common.Base.General;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.ViewModels;
using Daldarix.Common.Base.Diagnostics;

namespace Daldarix.Presentation.BasicControls.ViewModels
{

    public class TimeZoneViewModel : BindableObject, ITimeZoneViewModel
    {
        public ObservableCollection<AdjustedTimeZone> TimeZonesSource { get; } = new ObservableCollection<AdjustedTimeZone>();

        public TimeZoneViewModel()
        {
            InitializeProperties();
        }

        private void InitializeProperties()
        {
            if (string.IsNullOrEmpty(SelectedTimeZoneId))
                SelectedTimeZoneId = TimeZoneInfo.Local.Id;

            // The day field starts at 0 and DayOfYear is 1 to 366, so this first call always fills
            // the list.
            UpdateTimeZonesSource(DateTime.Now);
        }
        
        /// <summary>
        /// Day of year (1 to 366) of the last refill; 0 means the list has never been filled.
        /// </summary>
        private int _updatedTimeZonesSourceDay = 0;
        

        public void UpdateTimeZonesSource(DateTime date)
        {
            // If the time zones are already updated to the given day, return.
            if (date.DayOfYear == _updatedTimeZonesSourceDay) return;

            TimeZoneHelpers.AdjustTimeZones(TimeZonesSource, date);
            // Reselect the time zone from the updated source.
            SetTimeZoneById(SelectedTimeZoneId);
            // Recorded only after the refill and reselection have run.
            _updatedTimeZonesSourceDay = date.DayOfYear;
        }


        private AdjustedTimeZone _selectedAdjustedTimeZone;

        public AdjustedTimeZone SelectedAdjustedTimeZone
        {
            get => _selectedAdjustedTimeZone;
            set
            {
                _selectedAdjustedTimeZone = value;
                // A null selection yields a null id, which the id setter ignores, so the previous
                // id stays.
                SelectedTimeZoneId = SelectedAdjustedTimeZone?.Id;
                RaiseThisPropertyChanged();
            }
        }

        private string _selectedTimeZoneId;
        private static readonly ILog Logger = LogManager.GetLogger();
        private RelayCommand _setTimeZoneToCurrentCommand;

        public string SelectedTimeZoneId
        {
            get => _selectedTimeZoneId;
            set
            {
                // Null or unchanged ids return early, so no change notification is raised for
                // them.
                if (value == null || value == _selectedTimeZoneId) return;
                _selectedTimeZoneId = value;
                RaiseThisPropertyChanged();
            }
        }

        /// <summary>
        /// Selects the time zone from TimeZonesSource that has the specified id.
        /// </summary>
        public void SetTimeZoneById(string id)
        {
            SelectedAdjustedTimeZone = TimeZonesSource.FirstOrDefault(tz => tz.Id == id);
        }

        /// <summary>
        /// Selects the time zone of TimeZoneInfo.Local.
        /// </summary>
        public void SetTimeZoneToCurrent()
        {
            SetTimeZoneById(TimeZoneInfo.Local.Id);
        }


        public ICommand SetTimeZoneToCurrentCommand
        {
            get
            {
                // Created on first read and reused afterwards; the command parameter is ignored.
                return _setTimeZoneToCurrentCommand ?? (_setTimeZoneToCurrentCommand = new RelayCommand(param =>
                    {
                        this.SetTimeZoneToCurrent();
                    }
                ));
            }
        }
    }
}
