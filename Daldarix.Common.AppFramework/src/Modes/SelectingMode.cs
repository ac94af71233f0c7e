/*
 * Exposes the selection mode, which is stored in IUserSettings.SelectionMode rather than in this
 * object. ModeChanged is raised both when the mode is set through CurrentMode and when the
 * settings report a change to that property. NextMode and PreviousMode step through a three-entry
 * cycle. RestrictSelectingMode falls back to a default when the current mode shares no flag with
 * the allowed set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.System;
using Daldarix.ObjectPanarchy.Panarchy.Misc;

namespace Daldarix.Common.AppFramework.Modes
{

    public class SelectingMode : ISelectingMode
    {
        private readonly IUserSettings _userSettings;

        public SelectingMode(IUserSettings userSettings)
        {
            _userSettings = userSettings;
            _userSettings.PropertyChanged += UserSettingsPropertyChanged;
        }

        private void UserSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changes to any other settings property are ignored.
            if (e.PropertyName == nameof(IUserSettings.SelectionMode))
                OnSelectingModeChanged();
        }

        #region ISelectingMode Members

        public event EventHandler<EventArgs> ModeChanged
        {
            add
            {
                // As in ManipulateMode, each handler is wrapped by MakeWeak, and the removal
                // delegate lets a wrapper detach itself from the event.
                internalModeChanged += EventHandlerUtils.MakeWeak(value, (eh) => { internalModeChanged -= eh; });
            }
            remove { internalModeChanged -= internalModeChanged.FindWeak(value); }
        }

        private event EventHandler<EventArgs> internalModeChanged;

        public SelectingModes CurrentMode
        {
            get
            {
                // With no settings object, the mode reads as None and the setter does nothing.
                return _userSettings?.SelectionMode ?? SelectingModes.None;
            }
            set
            {
                if (_userSettings != null && _userSettings.SelectionMode != value)
                {
                    _userSettings.SelectionMode = value;
                    // Raised directly after the write. A PropertyChanged for SelectionMode coming
                    // from the settings object also reaches OnSelectingModeChanged through
                    // UserSettingsPropertyChanged.
                    OnSelectingModeChanged();
                }
            }
        }

        public void RestrictSelectingMode(SelectingModes defaultMode, SelectingModes allowedModes)
        {
            if ((CurrentMode & allowedModes) == SelectingModes.None)
            {
                CurrentMode = defaultMode;
            }
        }
        #endregion

        private void OnSelectingModeChanged()
        {
            internalModeChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// None is not in this cycle, so from None, NextMode goes to Translation and PreviousMode
        /// goes to Scale.
        /// </summary>
        private static readonly List<SelectingModes> selectingModeCycle = new List<SelectingModes> {
            SelectingModes.Translation,
            SelectingModes.Rotation,       
            SelectingModes.Scale,
        };

        public void NextMode()
        {
            int currentIndex = selectingModeCycle.IndexOf(CurrentMode);
            // From Scale at index 2, (2 + 1) % 3 = 0, which wraps to Translation.
            currentIndex = (currentIndex + 1) % selectingModeCycle.Count;
            CurrentMode = selectingModeCycle[currentIndex];
        }

        public void PreviousMode()
        {
            int currentIndex = selectingModeCycle.IndexOf(CurrentMode);
            currentIndex = currentIndex - 1;
            if (currentIndex < 0) currentIndex = selectingModeCycle.Count - 1;
            CurrentMode = selectingModeCycle[currentIndex];
        }
    }
}
