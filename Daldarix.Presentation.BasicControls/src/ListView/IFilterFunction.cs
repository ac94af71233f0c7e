using System;

namespace Daldarix.Presentation.BasicControls.ListView
{
    /// <summary>
    /// Provides a method to get the filter function for the DataRows in a ZOrderList
    /// </summary>
    public interface IFilterFunction
    {
        /// <summary>
        /// Gets the filter function. This is the method that is called on every DataRow to determine if the DataRow should be visible in the ZorderList. If the method returns true the DataRow will be visible in the list. The filter function can be null.
        /// </summary>
        Predicate<object> FilterFunction { get; }
    }
}
