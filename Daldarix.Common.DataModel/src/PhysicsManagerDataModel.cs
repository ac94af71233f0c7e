/*
 * Data model for physics settings: an earthquake-effect switch that raises a change notice when
 * set, plus gravity and step-size values that have defaults.
 */
using System;
using System.Reflection;
using Daldarix.Common.Base.General;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.Interfaces;
using Matrix34 = Daldarix.Common.Base.Types.Matrix34;

namespace Daldarix.Common.DataModel
{
    [Serializable]
    [Obfuscation(Exclude = true)]
    public class PhysicsManagerDataModel : BaseDataModel, IPhysicsManagerDataModel
    {
        private bool activeEarthquake;

        public bool EnableEarthquakeEffect
        {
            get { return activeEarthquake; }
            set
            {
                activeEarthquake = value;
                // The notice uses the literal property name, so renaming the property means
                // updating this string as well.
                RaiseThisPropertyChanged("EnableEarthquakeEffect");
            }
        }

        /// <summary>
        /// The defaults are a gravity of -9.81 and a step of 1/60, about 0.0167. Neither setter
        /// below raises a change notice.
        /// </summary>
        private float gravity = -9.81f;
        private float stepSize = 1.0f / 60f;

        public float Gravity
        {
            get { return gravity; }
            set
            {
                gravity = value;
            }
        }

        public float StepSize
        {
            get { return stepSize; }
            set
            {
                stepSize = value;
            }
        }

    }
}
