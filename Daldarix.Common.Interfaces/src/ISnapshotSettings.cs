/*
 * Snapshot output settings: file name, extension and an Int2 resolution.
 */
using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Interfaces
{
    public interface ISnapshotSettings
    {
        string Filename { get; set; }
        Int2 Resolution { get; set; }
        string Extension { get; set; }
    }
}
