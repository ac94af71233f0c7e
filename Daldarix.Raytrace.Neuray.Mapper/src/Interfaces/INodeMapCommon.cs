namespace Daldarix.Raytrace.Neuray.Mapper.Interfaces
{
    using System.Reflection;
    using Daldarix.Common.Interfaces.Neuray;

    /// <summary>
    /// Members common to every mapper, updater and map data: destruction of what it declared.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface INodeMapCommon
    {
        /// <summary>
        /// Deletes what was declared for the mapped node.
        /// </summary>
        void Destroy(ITransactionApi trans);
    }
}
