using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Project.Nodes
{
    using System;
    using System.Reflection;

    /// <summary>
    /// The basic patterned model instance type.
    /// </summary>
    [Serializable, Obfuscation(Exclude = true)]
    public class PatternedModelInstanceNode : ModelInstanceNode
    {
        /// <summary>
        /// Gets or sets the un transformed position.
        /// </summary>
        /// <value>
        /// The un transformed position.
        /// </value>
        public Matrix34 UntransformedPosition { get; set; } = Matrix34.Identity;
        
        /// <summary>
        /// Gets or sets the source model unique identifier.
        /// </summary>
        /// <value>
        /// The source model unique identifier.
        /// </value>
        public Guid SourceModelGuid { get; set; }
    }
}
