using System;
using System.IO;

namespace Daldarix.Common.DataModel.RenderJob
{
    /// <summary> 
    /// An item of output from a particular shader render.   
    /// </summary>
    public interface IOutputItemDm
    {
        /// <summary>
        /// Fileinfo of the output object, mainly for if it exists
        /// </summary>
        FileInfo FileInfo { get; }

        /// <summary>
        /// Path of the output object
        /// </summary>
        string Path { get; }

        /// <summary>
        /// The checksum of this item
        /// </summary>
        string Checksum { get; }

        /// <summary>
        /// Whether the file still matches its checksum
        /// </summary>
        bool IsChecksumValid { get; }

        /// <summary>
        /// Identity of the item
        /// </summary>
        Guid Guid { get; }
    }
}
