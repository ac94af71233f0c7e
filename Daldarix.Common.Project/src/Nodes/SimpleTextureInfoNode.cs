/*
 * Carries an image string, a modulated parameter name and the GUID of an inventory texture node as
 * a serializable node.
 */
namespace Daldarix.Common.Project.Nodes
{
    using System;

    /// <summary>
    /// Simple/lightweight texture information used temporarily.
    /// </summary>
    [Serializable]
    [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true)]
    public class SimpleTextureInfoNode : BaseNode
    {
        public string Image { get; set; }
        public Guid RefInventoryTextureGuid { get; set; }
        public string ModulatedParameter { get; set; }
    }
}
