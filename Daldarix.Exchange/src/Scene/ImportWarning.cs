// ReSharper disable once CheckNamespace
namespace Daldarix.Exchange.Scene
{
    using System;
    using System.Diagnostics.Contracts;
    using System.Runtime.Serialization;

    /// <summary>
    /// Describes a warning that is generated as a result of importing a scene.
    /// </summary>
    /// <remarks>
    /// This is partially coupled to the errors localization so that we can preserve warnings across a WPF client and headless console import.
    /// Warnings can be split into a strongly typed warning cause and a custom string.
    /// </remarks>
    [DataContract]
    public class ImportWarning
    {
        /// <summary>
        /// Describes the cause of an import warning.
        /// </summary>
        [DataContract]
        public enum WarningCause
        {
            /// <summary>
            /// A text, texture or other file could not be found relative to the scene that was imported.
            /// </summary>
            [EnumMember]
            MissingFile,

            /// <summary>
            /// A custom message from the Exchange plugin reader.
            /// </summary>
            [EnumMember]
            Custom
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImportWarning"/> class.
        /// </summary>
        /// <param name="cause">
        /// The type of warning.
        /// </param>
        /// <param name="localizedMessage">
        /// The localized warning.
        /// </param>
        public ImportWarning(WarningCause cause, string localizedMessage)
        {
            // Null is rejected so serialized warnings always carry a message; an empty string is
            // allowed.
            if (localizedMessage == null)
            {
                throw new ArgumentNullException("localizedMessage");
            }

            // Private setters let data contract serialization restore values while keeping the
            // object read-only to callers.
            this.Cause = cause;
            this.LocalizedMessage = localizedMessage;
        }

        /// <summary>
        /// Gets the cause of the warning.
        /// </summary>
        [DataMember]
        public WarningCause Cause { get; private set; }

        /// <summary>
        /// Gets the localized warning.
        /// </summary>
        [DataMember]
        public string LocalizedMessage { get; private set; }
    }
}
