/*
 * Carries one function declaration string as a serializable node, with nothing else added to
 * BaseNode.
 */
namespace Daldarix.Common.Project.Nodes
{
    using System;

    /// <summary>
    /// Function information used temporarily.
    /// </summary>
    [Serializable]
    [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true)]
    public class FunctionNode : BaseNode
    {
        public string FunctionDecl { get; set; }
    }
}
