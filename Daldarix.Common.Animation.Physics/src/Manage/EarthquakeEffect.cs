using Daldarix.Common.Animation.Physics.Interfaces;

namespace Daldarix.Common.Animation.Physics.Manage
{
    /// <summary>
    /// A shake that runs from Apply to Stop; ShakeProgressValue goes from 0 to 1 through each
    /// shake cycle and starts over.
    /// </summary>
    public class EarthquakeEffect : IEarthquakeEffect
    {
        /// <summary>
        /// Seconds of one back and forth.
        /// </summary>
        private const float c_ShakeCycleTime = 0.5f;

        public bool IsActive { get; private set; }

        public float ShakeProgressValue { get; set; }

        public void Apply()
        {
            IsActive = true;
            ShakeProgressValue = 0.0f;
        }

        public void Stop()
        {
            IsActive = false;
            ShakeProgressValue = 0.0f;
        }

        public void Update(float deltaTime)
        {
            if (!IsActive)
            {
                return;
            }
            ShakeProgressValue = (ShakeProgressValue + deltaTime / c_ShakeCycleTime) % 1.0f;
        }
    }
}
