using Daldarix.MetadataInjector.Models;

namespace Daldarix.MetadataInjector.Engine.Strategies
{
    /// <summary>
    /// Input to an IMetadataCondition check.
    /// </summary>
    public class ConditionData
    {
        /// <summary>
        /// Gets or sets the NEW node type (like 'vtsd'  or UUID)
        /// </summary>
        public uint NewNodeType { get; set; }

        /// <summary>
        /// Gets or sets the size of the new node.
        /// </summary>
        /// <value>The size of the new node.</value>
        public uint NewNodeSize { get; set; }

        /// <summary>
        /// Gets or sets the new node data.
        /// </summary>
        /// <value>The new node data.</value>
        public byte[] NewNodeData { get; set; }

        /// <summary>
        /// Atom where the new node would go; the check walks up from here.
        /// </summary>
        public RawAtom ParentAtom { get; set; }

        /// <summary>
        /// Atom type a strategy compares against.
        /// </summary>
        public uint ConditionType { get; set; }
    }
}
