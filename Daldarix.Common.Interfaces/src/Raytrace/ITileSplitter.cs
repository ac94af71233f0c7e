/*
 * Splits a resolution into tiles by tiling strategy; resolutionMultiplier is 1.0f when omitted.
 */
using System.Collections.Generic;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.System;

namespace Daldarix.Common.Interfaces.Raytrace
{
    public interface ITileSplitter
    {
        List<Tile> SplitTiles(System.TilingStrategy strategy, Int2 resolution, float resolutionMultiplier = 1.0f);
    }
}
