using System;

namespace Daldarix.Common.Interfaces.DataStore
{
    /// <summary>
    /// An event args class that associates a key with the event raised.
    /// </summary>
    /// <typeparam name="TKeyClass">The type of key class.</typeparam>
    public class DataStoreEventArgs<TKeyClass> : EventArgs
    {
        /// <summary>
        /// Gets or sets the unique key for this context.
        /// </summary>
        public TKeyClass Key { get; set; }
    }
}
