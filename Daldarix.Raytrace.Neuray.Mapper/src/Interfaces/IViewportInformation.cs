using System.ComponentModel;
using System.Reflection;

namespace Daldarix.Raytrace.Neuray.Mapper.Interfaces
{
    using Daldarix.Common.Base.Types;

    /// <summary>
    /// Interface for viewport information.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IViewportInformation : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets the current size of the viewport.
        /// </summary>
        Int2 CurrentSize { get; }

        /// <summary>
        /// Gets the current pixel dimensions.
        /// </summary>
        Int2 CurrentPixelDimensions { get; }

        /// <summary>
        /// Gets or sets the tile bound min.
        /// </summary>
        Int2 TileBoundMin { get; set; }

        /// <summary>
        /// Gets or sets the tile bound max.
        /// </summary>
        Int2 TileBoundMax { get; set; }

        /// <summary>
        /// Sets the tile bounds.
        /// </summary>
        /// <param name="min">The min bound.</param>
        /// <param name="max">The max bound.</param>
        void SetTileBounds(Int2 min, Int2 max);
    }
}
