using System;

namespace Daldarix.Common.Base.Types.Interfaces
{
    /// <summary>
    /// General interface to return an "appropriate" value selected from amongst a list of available values.
    /// It is up to each realization to handle campling and out-of-range values as appropriate.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public interface IValueSelector<T> where T : IComparable
    {
        /// <summary>
        /// The two bounds bracket desiredValue, and the result is compared by IComparable; clamping
        /// and out-of-range inputs are left to each implementation.
        /// </summary>
        T SelectValue(T desiredValue, T allowableValueLessThanOrEqualToDesired, T allowableValueGreaterThanOrEqualToDesired);
    }
}
