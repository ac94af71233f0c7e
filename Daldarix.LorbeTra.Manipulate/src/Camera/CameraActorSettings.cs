/*
 * Holds the tuning values that the camera actors read: two incline limits stored in the
 * application settings, and fixed rates and bounds that turn mouse motion into camera changes.
 */
using Daldarix.LorbeTra.Manipulate.Properties;

namespace Daldarix.LorbeTra.Manipulate.Camera
{
    /// <summary>
    /// Constants used by the camera actors to set functions etc.
    /// </summary>
    public static class CameraActorSettings
    {
        /// <summary>
        /// The maximum incline of the camera, kept in the application settings.
        /// </summary>
        public static float MaximumPolarIncline
        {
            get
            {
                return Settings.Default.MaximumPolarIncline;
            }
            set
            {
                Settings.Default.MaximumPolarIncline = value;
                // Saving right after the assignment makes every change persist at once, so a
                // caller does not need to save separately.
                Settings.Default.Save();
            }
        }

        /// <summary>
        /// The minimum incline of the camera, kept in the application settings.
        /// </summary>
        public static float MinimumPolarIncline
        {
            get
            {
                return Settings.Default.MinimumPolarIncline;
            }
            set
            {
                Settings.Default.MinimumPolarIncline = value;
                Settings.Default.Save();
            }
        }

        /// <summary>
        /// Linear rates multiply the raw mouse motion. For example, a dolly reads DistanceRate, so
        /// 20 units of X motion give a distance factor of 1 - 20 * .005 = 0.9.
        /// </summary>
        public static readonly float FovRate   = .002f;
        public static readonly float FovRate2  = 0.0f;
        public static readonly float DistanceRate = .005f;
        public static readonly float AzimuthRate = .003f;
        public static readonly float InclineRate = .003f;
        public static readonly float TwistRate = .0005f;
        public static readonly float TranslateRate = .0005f;
        public static readonly float MotionRate = .01f;


        /// <summary>
        /// The *2 rates weight the signed square of the motion. When one is zero, as most are here,
        /// the square term adds nothing and the response is purely linear.
        /// </summary>
        public static readonly float DistanceRate2 = 0f;
        public static readonly float AzimuthRate2 = 0f;
        public static readonly float InclineRate2 = 0f;
        public static readonly float TwistRate2 = 0f;
        public static readonly float TranslateRate2 = 0f;
        public static readonly float MotionRate2 = 0.00005f;

        public static readonly float MaximumFOV = 178f;
        public static readonly float MinimumFOV = .1f;

        public static readonly float MaximumDistance = 200000;
        public static readonly float MinimumDistance = 0.01f;
    }
}
