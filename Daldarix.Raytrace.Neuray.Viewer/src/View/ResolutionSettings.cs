/*
 * Holds the viewer's output resolution and small-mode resolution for binding, raising a change
 * notification only when a value actually changes. The small-mode value is seeded from user
 * settings and written back only by Save; the resolution is never persisted here.
 */
using System.Reflection;
using Daldarix.Common.Base.General;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Interfaces.System;
using Daldarix.Raytrace.Neuray.Viewer.Interfaces;

namespace Daldarix.Raytrace.Neuray.Viewer.View
{
    [Obfuscation(Exclude = true)]
    public class ResolutionSettings : BindableObject, IResolutionSettings
    {
        readonly IUserSettings userSettings;
        Int2 resolution;
        int smallModeResolution;

        public ResolutionSettings(IUserSettings userSettings)
        {
            this.userSettings = userSettings;
            // Copied once at construction, so later edits to the user setting are not seen.
            smallModeResolution = userSettings.SmallModeResolution;
        }

        public Int2 Resolution
        {
            get
            {
                return resolution;
            }
            set
            {
                // Equal assignments raise no notification.
                if(resolution != value)
                {
                    resolution = value;
                    RaiseThisPropertyChanged("Resolution");
                }
            }
        }

        public int SmallModeResolution
        {
            get 
            {
                return smallModeResolution;
            }
            set 
            {
                if (smallModeResolution != value)
                {
                    smallModeResolution = value;
                    RaiseThisPropertyChanged("SmallModeResolution");
                }
            }
        }

        /// <summary>
        /// Writes only the small-mode value back, then persists the user settings.
        /// </summary>
        public void Save()
        {
            userSettings.SmallModeResolution = smallModeResolution;
            userSettings.Save();
        }
    }
}
