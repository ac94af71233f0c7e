using System;
using Daldarix.Common.Base.Types.Interfaces;

namespace Daldarix.Common.Base.Collections
{
    /// <summary>
    /// Selects the nearest available value at or below the desired one.
    /// </summary>
    public class FlooringValueSelector<T> : IValueSelector<T> where T : IComparable
    {
        public T SelectValue(T desiredValue, T allowableValueLessThanOrEqualToDesired, T allowableValueGreaterThanOrEqualToDesired)
        {
            return allowableValueLessThanOrEqualToDesired;
        }
    }
}
