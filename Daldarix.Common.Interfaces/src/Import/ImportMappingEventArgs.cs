using System;
using System.Reflection;

namespace Daldarix.Common.Interfaces.Import
{
    /// <summary>
    /// The ImportMappingEventArgs provides context for import mapping events.
    /// </summary>
    public class ImportMappingEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the import mapping group.
        /// </summary>
        public IImportMappingGroup ImportMappingGroup { get; set; }

        /// <summary>
        /// Gets or sets the type of action.
        /// </summary>
        public ActionType Action { get; set; }

        /// <summary>
        /// The ImportMappingEventArgs constructor 
        /// </summary>
        /// <param name="group">An ImportMappingGroup</param>
        /// <param name="action">An enumeration representing the action performed by the user.</param>
        public ImportMappingEventArgs(IImportMappingGroup group, ActionType action)
        {
            // Both values are stored exactly as passed, with no null check on the group. The
            // properties stay settable, so a handler can replace either value after the event is
            // raised.
            ImportMappingGroup = group;
            Action = action;
        }

        /// <summary>
        /// A group's name and its GUID are reported by separate actions (Renamed, NewGuid), so a
        /// handler that keys on one of them can ignore changes to the other.
        /// </summary>
        [Obfuscation(Exclude = true)]
        public enum ActionType
        {
            /// <summary>
            /// The group has been added.
            /// </summary>
            Added,

            /// <summary>
            /// The group has been removed.
            /// </summary>
            Removed,

            /// <summary>
            /// The group has been modified.
            /// </summary>
            Modified,

            /// <summary>
            /// The group has had its name changed.
            /// </summary>
            Renamed,

            /// <summary>
			/// The group has had its GUID changed.
			/// </summary>
			NewGuid
        }
    }
}
