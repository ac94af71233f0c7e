using System.Collections.Generic;

namespace Daldarix.Common.Base.Net
{
    /// <summary>
    /// Interface to be implemented by user class to add factories of the object type
    /// </summary>
    public interface IFactorySet<T>
    {
        /// <summary>
        /// Factories that this type makes available for creating instances of T.
        /// </summary>
        IEnumerable<IFactory<T>> Factories
        {
            // Read-only; callers cannot replace the set.
            get;
        }
    }

    /// <summary>
    /// Interface for factories
    /// </summary>
    public interface IFactory<T>
    {
        /// <summary>
        /// The method used to generate an instance of the object type T
        /// </summary>
        T Generate();
    }
}
