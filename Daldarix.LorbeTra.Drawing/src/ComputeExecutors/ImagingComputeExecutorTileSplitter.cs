/*
 * Creates an ATileSplitter whose base constructor receives zero and two false flags.
 */
using Daldarix.Common.Interfaces.Raytrace;

namespace Daldarix.LorbeTra.Drawing.ComputeExecutors;

/// <summary>
/// Has no members of its own; every setting comes from the base constructor arguments.
/// </summary>
public class ImagingComputeExecutorTileSplitter : ATileSplitter
{
    public ImagingComputeExecutorTileSplitter() : base( 0, false, false )
    {
    }
}
