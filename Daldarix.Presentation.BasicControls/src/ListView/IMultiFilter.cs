using System;
using System.Collections.Generic;

namespace Daldarix.Presentation.BasicControls.ListView
{
    /// <summary>
    /// Provides a property to get a collection of filter functions for the DataRows in a ZOrderList
    /// </summary>
    public interface IMultiFilter
    {
        /// <summary>
        /// Gets a list of the filter functions. This is a collection of methods that are called on every DataRow to determine if the DataRow should be visible in the ZorderList. If all methods return true the DataRow will be visible in the list. The filter function can be null.
        /// </summary>
        IList<Predicate<object>> Filters { get; }
    }
}
