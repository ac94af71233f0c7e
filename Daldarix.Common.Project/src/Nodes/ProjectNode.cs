namespace Daldarix.Common.Project.Nodes
{
    using System;
    using System.Reflection;

    /// <summary>
    /// The basic project node.
    /// </summary>
    [Serializable, Obfuscation(Exclude = true)]
    public class ProjectNode : BaseNode
    {
        #region Constructor(s)

        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectNode" /> class.
        /// </summary>
        public ProjectNode()
        {
            // The document id is taken from the node's own Guid when the node is built. If Guid is
            // assigned later, this value does not follow it.
            this.DocumentGuid = this.Guid;
        }

        #endregion Constructor(s)

        #region Public Properties

        /// <summary>
        /// Gets or sets the document unique identifier.
        /// </summary>
        public Guid DocumentGuid { get; set; }

        /// <summary>
        /// Gets or sets the last exported hypershot file.
        /// </summary>
        /// <value>
        /// The last exported hypershot file.
        /// </value>
        public string LastExportedHypershotFile { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [enable caustic sampling].
        /// </summary>
        /// <value>
        /// <c>true</c> if [enable caustic sampling]; otherwise, <c>false</c>.
        /// </value>
        public bool EnableCausticSampling { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [enable architectural sampling].
        /// </summary>
        /// <value>
        /// <c>true</c> if [enable architectural sampling]; otherwise, <c>false</c>.
        /// </value>
        public bool EnableArchitecturalSampling { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [enable refract backplate].
        /// </summary>
        /// <value>
        /// <c>true</c> if [enable refract backplate]; otherwise, <c>false</c>.
        /// </value>
        public bool EnableRefractBackplate { get; set; }
        #endregion // Public Properties
    }
}
