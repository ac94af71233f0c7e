/*
 * Exposes one TimeSpan as separately bindable hours, minutes, seconds and totals. Every setter
 * except TimeSpan's own builds a whole new TimeSpan and assigns it through the TimeSpan property,
 * which alone stores the value and raises notifications for every derived property.
 */
using Daldarix.Common.Base.General;
using System.ComponentModel;
using System.Reflection;
using System;

namespace Daldarix.Presentation.BasicControls.ViewModels
{
    [Obfuscation(Exclude = true)]
    public class TimeSpanViewModel : INotifyPropertyChanged
    {
        private TimeSpan timeSpan;

        public TimeSpanViewModel(TimeSpan timeSpan) => this.timeSpan = timeSpan;

        public TimeSpanViewModel(int hours, int minutes, int seconds) => this.timeSpan = new TimeSpan(hours, minutes, seconds);

        public int Hours
        {
            get => this.timeSpan.Hours;
            set
            {
                if (value == this.timeSpan.Hours)
                    return;
                // Built from hours, minutes and seconds only, so days and milliseconds are dropped
                // and hours over 23 roll into days: 30 with 15 minutes gives 1 day 6 h 15 min,
                // after which Hours reads 6.
                this.TimeSpan = new TimeSpan(value, this.timeSpan.Minutes, this.timeSpan.Seconds);
            }
        }

        public int Minutes
        {
            get => this.timeSpan.Minutes;
            set
            {
                if (value == this.timeSpan.Minutes)
                    return;
                // TotalHours folds days into the hour count so they survive: 1 day 2 h becomes new
                // TimeSpan(26, value, seconds). Milliseconds are dropped.
                this.TimeSpan = new TimeSpan(this.TotalHours, value, this.timeSpan.Seconds);
            }
        }

        public int Seconds
        {
            get => this.timeSpan.Seconds;
            set
            {
                if (value == this.timeSpan.Seconds)
                    return;
                // The only component setter that keeps days and milliseconds; the TimeSpan
                // constructor carries seconds beyond 59 into minutes and up.
                this.TimeSpan = new TimeSpan(this.timeSpan.Days, this.timeSpan.Hours, this.timeSpan.Minutes, value, this.timeSpan.Milliseconds);
            }
        }

        public double TotalMinutes
        {
            get => this.timeSpan.TotalMinutes;
            set => this.TimeSpan = TimeSpan.FromMinutes(value);
        }

        public int TotalHours
        {
            // Floor rather than truncation, so a negative span of −1.5 h reads −2.
            get => (int)Math.Floor(this.timeSpan.TotalHours);
            set => this.TimeSpan = new TimeSpan(value, this.timeSpan.Minutes, this.timeSpan.Seconds);
        }

        public double TotalSeconds
        {
            get => this.timeSpan.TotalSeconds;
            set => this.TimeSpan = TimeSpan.FromSeconds(value);
        }

        public double Milliseconds => (double)this.timeSpan.Milliseconds;

        public TimeSpan TimeSpan
        {
            get => this.timeSpan;
            set
            {
                if (this.timeSpan == value)
                    return;
                this.timeSpan = value;
                this.PropertyChanged.RaisePropertyChanged((INotifyPropertyChanged)this, "TimeSpan");
                this.PropertyChanged.RaisePropertyChanged((INotifyPropertyChanged)this, "TotalMinutes");
                this.PropertyChanged.RaisePropertyChanged((INotifyPropertyChanged)this, "TotalHours");
                this.PropertyChanged.RaisePropertyChanged((INotifyPropertyChanged)this, "Hours");
                this.PropertyChanged.RaisePropertyChanged((INotifyPropertyChanged)this, "Minutes");
                this.PropertyChanged.RaisePropertyChanged((INotifyPropertyChanged)this, "Seconds");
                this.PropertyChanged.RaisePropertyChanged((INotifyPropertyChanged)this, "Milliseconds");
                // TimeComponent has no setter, so it is announced here whenever the span changes.
                this.PropertyChanged.RaisePropertyChanged((INotifyPropertyChanged)this, "TimeComponent");
            }
        }

        public DateTime TimeComponent
        {
            get
            {
                // Starts from the default DateTime, midnight of its minimum date, and adds only
                // the hour, minute and second parts, so days and milliseconds are left out.
                return new DateTime().AddHours(Hours).AddMinutes(Minutes).AddSeconds(Seconds);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
