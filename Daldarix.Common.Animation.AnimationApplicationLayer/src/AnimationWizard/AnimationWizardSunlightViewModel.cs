using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Daldarix.Presentation.BasicControls.ViewModels;
using Daldarix.Common.Base.Animation;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Base.General;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.Common.Interfaces.ViewModels;
using Daldarix.Common.DataModel.ViewModels;
using Daldarix.Presentation.BasicControls;
using Daldarix.ObjectPanarchy.Panarchy;

namespace Daldarix.Common.Animation.AnimationApplicationLayer.ViewModels.AnimationWizard
{
    /// <summary>
    /// Animation wizard sunlight panel view model.
    /// </summary>
    public class AnimationWizardSunlightViewModel : BindableObject
    {
        private static readonly ILog Logger = LogManager.GetLogger();

        private readonly IDocumentBaseContext _documentContext;
        private readonly IAnimationDataProvider _animationDataProvider;
        private readonly IAnimationCurrents _animationCurrents;

        private const float EPSILON = 0.01f;

        /// <summary>
        /// Create a new instance of the <see cref="AnimationWizardSunlightViewModel"/> class.
        /// </summary>
        public AnimationWizardSunlightViewModel(IDocumentBaseContext documentContext, IAnimationDataProvider animationDataProvider)
        {
            _documentContext = documentContext;
            _animationDataProvider = animationDataProvider;
            // First() throws if the document has no view context, so construction needs at least
            // one.
            _animationCurrents = _documentContext
                .FindAllDescendentsInclusive<IViewBaseContext>()
                .First()
                .Get<IAnimationCurrents>();

            // Must run before InitializeProperties, because the date setters call
            // UpdateSunlightTimes, which reads the data model.
            InitializeSunlightDataModel();

            // Both time view models and the time zone must exist before InitializeProperties,
            // since the DateStart setter and UpdateSunlightTimes use them.
            LocationTimeStart = new TimeSpanViewModel(DateTime.Now.TimeOfDay);
            LocationTimeEnd = new TimeSpanViewModel(DateTime.Now.TimeOfDay);
            TimeZone = new TimeZoneViewModel();

            ((TimeZoneViewModel)TimeZone).PropertyChanged += TimeZoneViewModel_PropertyChanged;

            InitializeProperties();
        }

        /// <summary>
        /// Default initialization for the properties of the wizard.
        /// </summary>
        private void InitializeProperties()
        {
            DateStart = DateTime.Now;
            DateEnd = DateTime.Now;
            // IsAllYear is set after IsSunriseToSunset, so its DateStart assignment (January 1st)
            // recalculates sunrise and sunset with the mode already on.
            IsSunriseToSunset = true;
            IsAllYear = true;

            if (DataModel != null)
            {
                // Setting the time zone raises SelectedTimeZoneId, which recalculates the times
                // through TimeZoneViewModel_PropertyChanged.
                TimeZone.SetTimeZoneById(DataModel.PhysicalSkyData.TimeZoneId);
            }
        }

        private bool _isFixedTime;
        /// <summary>
        /// Gets or sets the animation is fixed time property.
        /// If it is set to true, the start time is set to now and also used as end time.
        /// </summary>
        public bool IsFixedTime
        {
            get { return _isFixedTime; }
            set
            {
                _isFixedTime = value;
                
                if (IsFixedTime)
                {
                    // Only the start time is moved. In fixed mode DetermineLocationEndDateTime
                    // also uses the start time, so the end time is left alone.
                    SetTimeToNow();
                }
                else
                {
                    // Leaving fixed mode restores the calculated sunrise and sunset when that mode
                    // is on.
                    UpdateSunlightTimes();
                }
            }
        }

        private DateTime? _dateStart;
        /// <summary>
        /// Gets or sets the date start.
        /// </summary>
        public DateTime? DateStart
        {
            get { return _dateStart; }
            set
            {
                _dateStart = value;
                // Sunrise and sunset depend on the date, so each new start date recalculates them.
                UpdateSunlightTimes();
                // The time zone list is rebuilt for this date because UTC offsets change over the
                // year, for example with daylight saving.
                TimeZone.UpdateTimeZonesSource(_dateStart ?? DateTime.Now);
            }
        }

        /// <summary>
        /// Gets the time start.
        /// </summary>
        public TimeSpanViewModel LocationTimeStart { get; }

        /// <summary>
        /// Gets the time end.
        /// </summary>
        public TimeSpanViewModel LocationTimeEnd { get; }

        /// <summary>
        /// Gets or sets the date end.
        /// </summary>
        public DateTime? DateEnd { get; set; }

        private bool _isAllYear = true;
        /// <summary>
        /// Gets or sets whether the whole year is used; when set, start and end date span the current year.
        /// </summary>
        public bool IsAllYear
        {
            get { return _isAllYear; }
            set
            {
                _isAllYear = value;
                // Clearing the flag keeps the dates as they are. Only setting it replaces them.
                if (_isAllYear)
                {
                    // This goes through the DateStart setter, so the sunlight times and time zone
                    // list follow the new date.
                    DateStart = new DateTime(DateTime.Now.Year, 1, 1);
                    DateEnd = new DateTime(DateTime.Now.Year, 12, 31);

                    RaisePropertyChanged("DateStart");
                    RaisePropertyChanged("DateEnd");
                }

                RaiseThisPropertyChanged("IsAllYear");
            }
        }

        private bool _isSunriseToSunset = true;
        /// <summary>
        /// Gets or sets the animation of "Sunrise to Sunset" property.
        /// If it is set to true, start and end time are updated with calculated data.
        /// </summary>
        public bool IsSunriseToSunset
        {
            get { return _isSunriseToSunset; }
            set
            {
                _isSunriseToSunset = value;
                UpdateSunlightTimes();
                RaiseThisPropertyChanged("IsSunriseToSunset");
            }
        }

        /// <summary>
        /// Gets the time zone view model.
        /// </summary>
        public ITimeZoneViewModel TimeZone { get; }

        /// <summary>
        /// Gets the location coordinates.
        /// </summary>
        public string LocationCoordinates => DataModel == null ?
            "" :
            new LatitudeLongitude(Base.Maths.MathHelpers.RadiansToDegrees(DataModel.PhysicalSkyData.Latitude), Base.Maths.MathHelpers.RadiansToDegrees(DataModel.PhysicalSkyData.Longitude)).ToString("DMS");

        private RelayCommand _setTimeToNowCommand;
        /// <summary>
        /// Gets the set time to now command.
        /// </summary>
        public ICommand SetTimeToNowCommand => _setTimeToNowCommand ?? (
            _setTimeToNowCommand = new RelayCommand(param => SetTimeToNow()));

        /// <summary>
        /// Method for set time to now.
        /// </summary>
        private void SetTimeToNow() => LocationTimeStart.TimeSpan = DateTime.Now.TimeOfDay;

        /// <summary>
        /// Get locationEndDateTime, considering that end time can be greater than start time.
        /// </summary>
        /// <returns>DateTime Value.</returns>
        public DateTime DetermineLocationEndDateTime()
        {
            if (IsFixedTime)
            {
                // A fixed time has a single moment, so the end date is combined with the start
                // time.
                return (DateEnd ?? DateTime.Now).Add(LocationTimeStart.TimeSpan);
            }

            var dateStart = DateStart ?? DateTime.Now;

            // An end time earlier than the start time means the span crosses midnight. For
            // example, a start of 22:00 and an end of 02:00 ends at 02:00 on the next day.
            if (LocationTimeEnd.TimeSpan < LocationTimeStart.TimeSpan)
            {
                dateStart = dateStart.AddDays(1);
            }

            return dateStart.Add(LocationTimeEnd.TimeSpan);
        }

        /// <summary>
        /// Method for update the sunlight times.
        /// </summary>
        private void UpdateSunlightTimes()
        {
            // Without a physical sky background, or in fixed or manual mode, the user's times are
            // kept unchanged.
            if (_sunlightDataModel != null &&
                !IsFixedTime &&
                _isSunriseToSunset)
            {
                // Only the date part is used, so the time of day cannot affect the offset lookup.
                var date = (DateStart ?? _sunlightDataModel.PhysicalSkyData.Time).Date;

                // The offset is taken for that date, so daylight saving on that day shifts sunrise
                // and sunset.
                var utcOffset = TimeZoneHelpers.FindSystemTimeZoneById(TimeZone.SelectedTimeZoneId).GetUtcOffset(date);

                var sunriseSunset = SunAngleCalculator.GetSunriseSunset(_sunlightDataModel.PhysicalSkyData.Longitude, _sunlightDataModel.PhysicalSkyData.Latitude, utcOffset, date);
                LocationTimeStart.TimeSpan = sunriseSunset.Sunrise;
                LocationTimeEnd.TimeSpan = sunriseSunset.Sunset;
            }

            // These are raised even when nothing was recalculated, so bindings refresh after any
            // mode change.
            RaisePropertyChanged("LocationTimeStart");
            RaisePropertyChanged("LocationTimeEnd");
        }

        private IBackgroundDataModel _sunlightDataModel;
        /// <summary>
        /// Gets the sunlight data model.
        /// </summary>
        public IBackgroundDataModel DataModel => _sunlightDataModel;

        /// <summary>
        /// Method for setting the current background to be used.
        /// </summary>
        private void InitializeSunlightDataModel()
        {
            // The current background is preferred. Otherwise the first physical sky background in
            // the project is used, and if there is none the model stays null and no times are
            // calculated.
            if (_animationCurrents.CurrentBackground.EnablePhysicalSky)
            {
                _sunlightDataModel = _animationCurrents.CurrentBackground;
            }
            else
            {
                _sunlightDataModel = _animationDataProvider.Project.Traverse()
                    .OfType<IBackgroundDataModel>()
                    .FirstOrDefault(dm => dm.EnablePhysicalSky);
            }
        }

        /// <summary>
        /// Finds the existing sunlight animations.
        /// </summary>
        private IEnumerable<IAnimationViewModel> FindExistingSunlightAnimations()
        {
            // Only animations owned by the sunlight properties are returned.
            return _documentContext
                .Get<IAnimationTimelineViewModel>()
                .Animations
                .Where(a => a.OwnerType == Base.Types.AnimationOwnerType.PhysicalSky);
        }

        private void TimeZoneViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other time zone property changes do not affect the sun times and are ignored.
            if (e.PropertyName == nameof(ITimeZoneViewModel.SelectedTimeZoneId))
            {
                UpdateSunlightTimes();
            }
        }
    }
}
