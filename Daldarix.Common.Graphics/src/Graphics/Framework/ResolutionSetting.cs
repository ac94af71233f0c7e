/*
 * Holds one adjustable resolution picked from a list of allowed sizes. Each value assigned to
 * CurrentResolution, and the current value after options are removed, passes through
 * EnsureValidResolution, which snaps it to an allowed option. A change raises ResolutionChanged,
 * and also PropertyChanged when it comes through the property.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Daldarix.Common.Base.General;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Framework;
using System.Reflection;

namespace Daldarix.Common.Graphics.Framework
{
    [Obfuscation(Exclude = true)]
    public class ResolutionSetting : IResolutionSetting, INotifyPropertyChanged
    {
        Int2 currentResolution = new Int2(1, 1);
        readonly List<Int2> resolutionOptions = new List<Int2>();

        public Int2 CurrentResolution
        {
            get { return currentResolution; }
            set
            {
                // Snapping runs before the comparison, so an unlisted value that snaps to the
                // current one raises no events.
                var newvalue = EnsureValidResolution(value);
                if (currentResolution == newvalue)
                    return;
                currentResolution = newvalue;
                RaiseResolutionChanged();
                PropertyChanged.RaiseThisPropertyChanged(this, "CurrentResolution");
            }
        }

        /// <summary>
        /// Starts at the first option; with no options it stays 1x1 until a value is assigned.
        /// </summary>
        public ResolutionSetting(IEnumerable<Int2> defaultOptions)
        {
            resolutionOptions.AddRange(defaultOptions);
            if (resolutionOptions.Count > 0)
                currentResolution = resolutionOptions[0];
        }

        /// <summary>
        /// Drops each option larger than res in either dimension, then re-snaps the current value,
        /// raising only ResolutionChanged.
        /// </summary>
        public void RemoveOptionsGreaterThan(Int2 res)
        {
            resolutionOptions.RemoveAll(entry => entry.x > res.x || entry.y > res.y);

            var newres = EnsureValidResolution(currentResolution);
            if (newres != currentResolution)
            {
                currentResolution = newres;
                RaiseResolutionChanged();
            }
        }

        /// <summary>
        /// Listed values pass unchanged. Otherwise, starting from the first option, an option is
        /// taken when it fits the test in both dimensions and is at least as large as the current
        /// pick in one. With 512, 1024 and 2048, a test of 1500x1500 gives 1024, while 100x100 fits
        /// nothing and returns 512, the first option. An empty list gives 8x8.
        /// </summary>
        Int2 EnsureValidResolution(Int2 testresolution)
        {
            if (!resolutionOptions.Contains(testresolution))
            {
                if (resolutionOptions.Count > 0)
                {
                    Int2 setres = resolutionOptions[0];

                    foreach (var res in resolutionOptions)
                    {
                        if (res.x >= setres.x || res.y >= setres.y)
                        {
                            if (res.x <= testresolution.x && res.y <= testresolution.y)
                            {
                                setres = res;
                            }
                        }
                    }
                    return setres;
                }

                return new Int2(8, 8);
            }

            return testresolution;
        }

        private void RaiseResolutionChanged()
        {
            if (ResolutionChanged != null)
                ResolutionChanged(this, EventArgs.Empty);
        }

        public event EventHandler<EventArgs> ResolutionChanged;

        /// <summary>
        /// Returns the live list; edits through it do not re-snap CurrentResolution.
        /// </summary>
        public List<Int2> ResolutionOptions { get { return resolutionOptions; } }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
