namespace Daldarix.Common.Project.Base
{
    /// <summary>
    /// Helper class for JointType enumeration.
    /// </summary>
    public static class JointTypesHelpers
    {
        #region Registry functions

        /// <summary>
        /// Determines whether the specified joint type is a wheel.
        /// </summary>
        /// <param name="jointType">Type of the joint.</param>
        /// <returns>
        /// 	<c>true</c> if the specified joint type is a wheel; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsWheel(this JointTypes jointType)
        {
            // True only for the four wheel joints; any other value, None included, is false.
            return (jointType == JointTypes.FrontLeftWheel) || (jointType == JointTypes.FrontRightWheel) || (jointType == JointTypes.RearLeftWheel) || (jointType == JointTypes.RearRightWheel);
        }

        /// <summary>
        /// Determines whether the specified joint type is a caliper.
        /// </summary>
        /// <param name="jointType">Type of the joint.</param>
        /// <returns>
        /// 	<c>true</c> if the specified joint type is a caliper; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsCaliper(this JointTypes jointType)
        {
            // True only for the four caliper joints; wheels and None are false.
            return (jointType == JointTypes.FrontLeftCaliper) || (jointType == JointTypes.FrontRightCaliper) || (jointType == JointTypes.RearLeftCaliper) || (jointType == JointTypes.RearRightCaliper);
        }
        #endregion
    }
}
