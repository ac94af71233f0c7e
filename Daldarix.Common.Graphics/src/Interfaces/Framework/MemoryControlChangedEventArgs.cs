using System;

namespace Daldarix.Common.Interfaces.Framework
{
    /// <summary>
    /// Event Args that encapsulate events that are triggered when MemoryControlType has changed.
    /// </summary>
    public class MemoryControlChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the old.
        /// </summary>
        public MemoryControlType PreviousControlType { get; set; }

        /// <summary>
        /// Gets or sets the new.
        /// </summary>
        public MemoryControlType NewControlType { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="MemoryControlChangedEventArgs"/> class.
        /// </summary>
        /// <param name="sourcetype">The old.</param>
        /// <param name="desttype">The dest.</param>
        public MemoryControlChangedEventArgs(MemoryControlType sourcetype, MemoryControlType desttype)
        {
            // Both values are kept so a handler can tell the direction of the change, not just the
            // new state.
            PreviousControlType = sourcetype;
            // Nothing prevents the previous and new types from being equal.
            NewControlType = desttype;
        }
    }
}
