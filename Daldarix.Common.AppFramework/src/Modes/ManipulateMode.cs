/*
 * Holds the current manipulation mode, which starts as PolarCamera, and raises ModeChanged only
 * when the value actually changes. Callers can step forward or back through a fixed five-entry
 * cycle. They can also force a default when the current mode falls outside an allowed set of
 * flags.
 */
using System;
using System.Collections.Generic;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.ObjectPanarchy.Panarchy.Misc;

namespace Daldarix.Common.AppFramework.Modes
{
    public class ManipulateMode : IManipulateMode
    {
        private ManipulateModes manipulateMode = ManipulateModes.PolarCamera;
        /// <summary>
        /// This order drives NextMode and PreviousMode. None is part of the cycle, so stepping
        /// forward from Move wraps to None.
        /// </summary>
        private static readonly List<ManipulateModes> manipulateModeCycle = new List<ManipulateModes>
        {
            ManipulateModes.None,
            ManipulateModes.PolarCamera,
            ManipulateModes.FlyCamera,
            ManipulateModes.ShiftCamera,
            ManipulateModes.Move
        };

        #region IManipulateMode Members

        public event EventHandler<EventArgs> ModeChanged
        {
            add 
            {
                // Subscribers are held weakly; the removal delegate detaches the wrapper once the
                // target is gone; remove detaches the wrapper of the handler.
                internalModeChanged += EventHandlerUtils.MakeWeak(value, eh => { internalModeChanged -= eh; });
            }
            remove { internalModeChanged -= internalModeChanged.FindWeak(value); }
        }

        private event EventHandler<EventArgs> internalModeChanged;       
                
        public ManipulateModes CurrentMode
        {
            get
            {
                return manipulateMode;
            }
            set
            {
                // Assigning the current value again raises no event.
                if (value != manipulateMode)
                {
                    manipulateMode = value;
                    OnManipulateModeChanged();
                }
            }
        }

        public void RestrictManipulateMode(ManipulateModes defaultMode, ManipulateModes allowedModes)
        {
            // This is a flags test. The current mode is kept if it shares any bit with
            // allowedModes; otherwise defaultMode is assigned, which raises ModeChanged if it
            // differs.
            if ((CurrentMode & allowedModes) == ManipulateModes.None)
            {
                CurrentMode = defaultMode;
            }
        }
        #endregion

        private void OnManipulateModeChanged()
        {
            internalModeChanged?.Invoke(this, EventArgs.Empty);
        }

        public void NextMode()
        {
            // A mode not in the cycle gives index -1, so NextMode lands on the first entry, None.
            int currentIndex = manipulateModeCycle.IndexOf(CurrentMode);
            currentIndex = (currentIndex + 1) % manipulateModeCycle.Count;
            CurrentMode = manipulateModeCycle[currentIndex];
        }

        public void PreviousMode()
        {
            // For a mode not in the cycle this is -2, which, like index 0, wraps to the last
            // entry, Move.
            int currentIndex = manipulateModeCycle.IndexOf(CurrentMode) - 1;
            if (currentIndex < 0) currentIndex = manipulateModeCycle.Count - 1;
            CurrentMode = manipulateModeCycle[currentIndex];
        }
    }
}
