using Daldarix.Common.DataModel.Base;

namespace Daldarix.Common.DataModel.RenderJob
{
    /// <summary>
    /// Item collection representing a particular shader render's output.
    /// </summary>
    public interface IRenderOutputDm : IObservableEnumerable<IOutputItemDm>
    {
        /// <summary>
        /// The checksum of the collection
        /// </summary>
        string Checksum { get; }
    }
}
