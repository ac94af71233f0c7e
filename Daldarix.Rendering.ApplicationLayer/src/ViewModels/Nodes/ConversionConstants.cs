/*
 * Holds float bounds for wheel damping, path tolerance, wheel ride height and wheel friction.
 */
namespace Daldarix.Rendering.ApplicationLayer.ViewModels.Nodes
{
    public static class ConversionConstants
    {
        // wheel damping
        public const float WheelDampingMinValue = 0.25f;
        /// <summary>
        /// Damping spans 0.25 to 100, a 400-fold range.
        /// </summary>
        public const float WheelDampingMaxValue = 100.0f;

        // Path Tolerance
        public const float PathToleranceMinValue = 1f;
        public const float PathToleranceMaxValue = 15f;

        // Wheel ride height
        public const float FrontWheelsRideHeightMax = 0.9f;
        /// <summary>
        /// Ride height has only maxima here, and front and rear share 0.9.
        /// </summary>
        public const float RearWheelsRideHeightMax = 0.9f;

        // wheel Friction
        public const float WheelFrictionMinValue = 0f;
        /// <summary>
        /// Friction may go down to zero at the low end.
        /// </summary>
        public const float WheelFrictionMaxValue = 4f;

    }
}
