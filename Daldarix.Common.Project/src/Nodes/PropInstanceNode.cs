namespace Daldarix.Common.Project.Nodes
{
    using System;
    using System.Reflection;

    /// <summary>
    /// The basic model instance type.
    /// </summary>
    [Serializable, Obfuscation(Exclude = true)]
    public class PropInstanceNode : ModelInstanceNode
    {
        #region Constructor(s)

        /// <summary>
        /// Initializes a new instance of the <see cref="PropInstanceNode" /> class.
        /// </summary>
        public PropInstanceNode()
        {
            // Props by default don't cast shadows.
            this.ModelDrawState.CastShadows = false;
        }
        
        #endregion // Constructor(s)
    }
}
