using System;

namespace Daldarix.LorbeTra.Drawing.Events
{
    /// <summary>
    /// A subpanel triggers this event if it can't find anymore free resources after attempting to free.  This will allow a top level application to handle it by continuing to try up to a point or notify the user that the videocard doesn't have enough memory.
    /// </summary>
    public class OutOfVideoMemoryEventArgs : EventArgs
    {
         /// <summary>
        /// If true, this was the last attempt to try and return a resource before LorbeTra constraints start triggering failures.
        /// </summary>
        public bool LastAttemptBeforeVramConstraints { get; set; }

        /// <summary>
        /// If true, all attempts to retrieve the resource have failed and the graphics card is completely out of memory.
        /// </summary>
        public bool CompletelyOutOfVram { get; set; }

        /// <summary>
        /// By default its true, set it to false to not trigger panels to try and free VRAM.
        /// </summary>
        public bool AllowAttemptToFlushVram { get; set; } = true;

        /// <summary>
        /// AllowAttemptToFlushVram is left at its default of true; handlers set it to false to stop
        /// panels from trying to free VRAM.
        /// </summary>
        public OutOfVideoMemoryEventArgs(bool lastAttemptBeforeConstraints, bool completelyDoneFor)
        {
            LastAttemptBeforeVramConstraints = lastAttemptBeforeConstraints;
            CompletelyOutOfVram = completelyDoneFor;
        }
    }
}
